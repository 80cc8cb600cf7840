// Stand-in for the shared logic library: a service error response (one or more coded errors).
using System.Collections.Generic;
using System.Linq;

namespace SharedLogicUtils.DataTypes
{
    public class ErrorResponse
    {
        public class Error
        {
            public int code;
            public string message;

            public override string ToString() => $"{code}: {message}";
        }

        public List<Error> errors = new List<Error>();

        public ErrorResponse()
        {
        }

        public ErrorResponse(int code, string message)
        {
            errors.Add(new Error { code = code, message = message });
        }

        public Error FirstError => errors.FirstOrDefault();

        public string errorMessage => FirstError?.message;

        public override string ToString() => string.Join("; ", errors);
    }
}

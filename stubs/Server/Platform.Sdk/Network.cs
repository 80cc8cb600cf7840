// Stand-in for the platform SDK network layer: connection states and the service error the client reports.
using System;

namespace Platform.Sdk
{
    public enum NetworkStatus
    {
        Online,
        PoorConnection,
        OfflineExpected,
        OfflineUnexpected
    }

    public class ServiceErrorException : Exception
    {
        public int StatusCode { get; }

        public ServiceErrorException(int statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }
    }
}

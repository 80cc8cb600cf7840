// Stand-in for the platform SDK models: the platform's error reply and request status.
namespace Platform.Sdk.Models
{
    public class ErrorResponse
    {
        public int code;
        public string message;
    }

    public enum Status
    {
        DONE,
        INTERNAL_ERROR
    }
}

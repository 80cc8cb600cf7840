// Stand-in for the platform SDK account migration models: status, granted items and the reply delegates.
using System.Net.Http;

namespace Platform.Sdk.Models.Migration
{
    public delegate void ResponseHandler<T>(Client sdk, T response);

    public delegate void ErrorHandler(Client sdk, HttpResponseMessage response, ErrorResponse errorResponse);

    public enum TCGOMigrationStatus
    {
        MIGRATION_NOT_STARTED,
        MIGRATION_COMPLETE
    }

    public class TCGOMigrationGrantedItem
    {
        public string itemId;
        public int quantity;
    }

    public class TCGOMigrationGrantedCurrency
    {
        public string currencyName;
        public long quantity;
    }
}

// Stand-in for the shared logic library: replies of the account-migration service.
using System.Collections.Generic;
using Platform.Sdk.Models.Migration;

namespace SharedLogicUtils.DataTypes.Migration
{
    public class TCGOMigrationStatusResponse
    {
        public TCGOMigrationStatus status;
    }

    public class TCGOMigrationResponse
    {
        public string migrationVersion;
        public int itemsNotMigrated;
        public List<TCGOMigrationGrantedItem> itemsMigrated = new List<TCGOMigrationGrantedItem>();
        public List<TCGOMigrationGrantedCurrency> currencyGranted = new List<TCGOMigrationGrantedCurrency>();
    }
}

namespace SharedLogicUtils.source.DataTypes.Overworld.Shop
{
    // Only named by a using alias of the client.
    public class PackConfig
    {
    }
}

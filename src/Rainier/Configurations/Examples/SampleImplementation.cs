/*
 * Shows two ways to await a SampleConfig value from the global ConfigManager: by document name
 * string and by document type enum. Both read the key "data" and log two of the value's fields.
 */
using UnityEngine;

namespace Rainier.Configurations.Examples
{
    public static class SampleImplementation
    {
        public static async System.Threading.Tasks.Task SampleRetrievalAsync()
        {
            var data = await global::ConfigManager.GetDataFromConfigAsync<SampleConfig>("sample-document", "data", "0");
            Debug.Log($"got data: {data.stringValue}, {data.intValue}");
        }

        public static async System.Threading.Tasks.Task SampleRetrievalTypeAsync()
        {
            var data = await global::ConfigManager.GetDataFromConfigAsync<SampleConfig>(global::ConfigManager.ConfigDocumentType.sample_document, "data", "");
            Debug.Log($"got data: {data.stringValue}, {data.intValue}");
        }
    }
}

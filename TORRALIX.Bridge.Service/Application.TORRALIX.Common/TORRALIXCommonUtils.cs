/*
 * Reports whether the shared data-settings JSON file in the common application data folder sets
 * collect_data to true.
 */
using System;
using System.IO;
using System.Text.Json.Nodes;

namespace Application.TORRALIX.Common
{
    public static class TORRALIXCommonUtils
    {
        public static bool IsDataCollectionFlagTrue()
        {
            var dataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var filePath = Path.Combine(dataDir, "TORRALIX", "torralix-data-settings.v1.json");
            if (!File.Exists(filePath))
            {
                return false;
            }

            try
            {
                var content = File.ReadAllText(filePath);
                var jsonNode = JsonNode.Parse(content);
                if (jsonNode is JsonObject jsonObj)
                {
                    // A missing key or a non-object root yields false; a non-boolean value makes
                    // GetValue<bool> throw, which the catch below turns into false.
                    return jsonObj["collect_data"]?.GetValue<bool>() == true;   
                }
            }
            catch (Exception)
            {

            }
            // An unreadable file or invalid JSON also ends here as false.
            return false;
        }
    }
}

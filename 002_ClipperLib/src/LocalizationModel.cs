/*
 * Maps each locale key to its own table of text keys and strings. GetValue calls GetLocalization
 * to find the locale's table, then looks the text key up inside that table.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class LocalizationModel
{
    [JsonProperty("timestamp")] 
    public long Timestamp;
    [JsonProperty("localization", NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<string, Dictionary<string, string>> Localization = new Dictionary<string, Dictionary<string, string>>();

    public Dictionary<string, string> GetLocalization(string key)
    {
        Dictionary<string, string> item = null;
        if (Localization != null)
        {
            Localization.TryGetValue(key, out item);
        }

        return item;
    }
    
    /// <summary>
    /// The text key itself is the result when the locale has no table. Once a table is found,
    /// TryGetValue sets the result from that table.
    /// </summary>
    public string GetValue(string locale, string key)
    {
        string item = key;
        
        Dictionary<string, string> items = GetLocalization(locale);
        if (items != null)
        {
            items.TryGetValue(key, out item);
        }

        return item;
    }

    public static string FileName = "Localization.save";
}

/*
 * Holds a timestamped map of PaidItemModel entries under the "paid_items" key. GetItem returns
 * null when the key or the map is missing, and FileName names the local save file.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class PaidItemsModel
{
    [JsonProperty("timestamp")] 
    public long Timestamp;
    [JsonProperty("paid_items", NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<string, PaidItemModel> Items = new Dictionary<string, PaidItemModel>();

    public PaidItemModel GetItem(string key)
    {
        PaidItemModel item = null;
        if (Items != null)
        {
            Items.TryGetValue(key, out item);
        }

        return item;
    }

    public static string FileName = "PaidItems.save";
}

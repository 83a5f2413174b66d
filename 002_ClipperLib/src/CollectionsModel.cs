/*
 * Has the same shape as the category table but reads the "collections" key and reuses
 * CategoryModel entries. GetItem returns null when the key or the map is missing, and FileName
 * names its local save file.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class CollectionsModel
{
    [JsonProperty("timestamp")] 
    public long Timestamp;
    [JsonProperty("collections", NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<string, CategoryModel> Collections = new Dictionary<string, CategoryModel>();

    public CategoryModel GetItem(string key)
    {
        CategoryModel item = null;
        if (Collections != null)
        {
            Collections.TryGetValue(key, out item);
        }

        return item;
    }

    public static string FileName = "Collections.save";
}

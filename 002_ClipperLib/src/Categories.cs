/*
 * Holds a timestamped map of category entries read from JSON or from a binary save file. Each
 * entry carries display strings, a priority stored as a string, and a list of item keys. GetItem
 * looks an entry up by key and returns null when either the entry or the map is missing.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class CategoriesModel
{
    [JsonProperty("timestamp")] 
    public long Timestamp;
    [JsonProperty("categories", NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<string, CategoryModel> Categories = new Dictionary<string, CategoryModel>();

    public CategoryModel GetItem(string key)
    {
        CategoryModel item = null;
        if (Categories != null)
        {
            Categories.TryGetValue(key, out item);
        }

        return item;
    }

    public static string FileName = "Categories.save";
}

[Serializable]
public class CategoryModel
{
    [JsonProperty("image")]
    public string Image;
    [JsonProperty("prior")]
    public string Prior;
    [JsonProperty("icon")]
    public string Icon;
    [JsonProperty("color")]
    public string Color;
    [JsonProperty("localization")]
    public string Localization;
    [JsonProperty("items", NullValueHandling = NullValueHandling.Ignore)]
    public List<string> Items = new List<string>();
    
    public int Priority
    {
        get
        {
            int priority = 0;
            // TryParse leaves 0 when parsing fails, so "7" yields 7, while null or "high" yields
            // 0.
            int.TryParse(Prior, out priority);
            return priority;
        }
    }
}

using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class ImagesModel
{
    [JsonProperty("timestamp")] 
    public long Timestamp;
    [JsonProperty("images", NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<string, ImageModel> Images = new Dictionary<string, ImageModel>();

    public ImageModel GetImage(string key)
    {
        ImageModel item = null;
        if (Images != null)
        {
            Images.TryGetValue(key, out item);
        }

        return item;
    }

    public static string FileName = "Images.save";
}

[Serializable]
public class ImageModel
{
    [JsonProperty("preview")]
    public string Image;
    [JsonProperty("ios")]
    public string Ios;
    [JsonProperty("android")]
    public string Android;
    [JsonProperty("web")]
    public string Web;
    [JsonProperty("premium", NullValueHandling = NullValueHandling.Ignore)]
    public bool Premium;
    [JsonProperty("timestamp")]
    public long Timestamp;

#if UNITY_IPHONE
    public string Asset => Ios;
#else
    public string Asset => Android;
#endif
}

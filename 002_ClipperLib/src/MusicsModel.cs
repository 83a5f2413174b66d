/*
 * Holds a timestamped map of music entries read from the "musics" key, each naming an image, a
 * sound and a localization string. GetItem looks an entry up by key and returns null when the
 * entry is absent or deserialization left the map null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class MusicsModel
{
    [JsonProperty("timestamp")] 
    public long Timestamp;
    [JsonProperty("musics", NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<string, MusicModel> Items = new Dictionary<string, MusicModel>();

    public MusicModel GetItem(string key)
    {
        MusicModel item = null;
        if (Items != null)
        {
            Items.TryGetValue(key, out item);
        }

        return item;
    }

    public static string FileName = "Musics.save";

    [Serializable]
    public class MusicModel
    {
        [JsonProperty("image")]
        public string Image;
        [JsonProperty("sound")]
        public string Sound;
        [JsonProperty("localization")]
        public string Localization;
    }
}

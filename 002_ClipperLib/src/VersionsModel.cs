/*
 * Version numbers for each downloadable data set, stored in the file named by FileName; each
 * starts at 1 until a loaded file replaces it.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class VersionsModel
{
    [JsonProperty("categories")]
    public long Categories = 1;

    [JsonProperty("collections")]
    public long Collections = 1;

    [JsonProperty("images")]
    public long Images = 1;

    [JsonProperty("localization")]
    public long Localization = 1;

    [JsonProperty("musics")]
    public long Musics = 1;

    [JsonProperty("paid_items")]
    public long PaidItems = 1;

    [JsonProperty("our_games")]
    public long OurGames = 1;

    [JsonProperty("servers")]
    public long Servers = 1;
    
    [JsonProperty("events")]
    public long Events = 1;

    public static string FileName = "Versions.save";
}

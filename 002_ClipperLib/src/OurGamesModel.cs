/*
 * Holds timestamped data for a set of games: a top-level pair of android and ios links plus a map
 * of games, each with an image, a name and its own links. One LinksModel type serves both levels.
 * Because null JSON values are ignored, a null "our_games" keeps the empty dictionary, while
 * either links field may still be null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class OurGamesModel
{
    [JsonProperty("timestamp")] 
    public long Timestamp;
    [JsonProperty("links", NullValueHandling = NullValueHandling.Ignore)]
    public LinksModel Links;
    [JsonProperty("our_games", NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<string, OurGameModel> Items = new Dictionary<string, OurGameModel>();

    public static string FileName = "OurGames.save";
    
    [Serializable]
    public class OurGameModel
    {
        [JsonProperty("image")]
        public string Image;
        [JsonProperty("name")]
        public string Name;
        [JsonProperty("links", NullValueHandling = NullValueHandling.Ignore)]
        public LinksModel Links;
    }

    [Serializable]
    public class LinksModel
    {
        [JsonProperty("android")]
        public string Android;
        [JsonProperty("ios")]
        public string Ios;
    }
}

/*
 * Saved player state stored in the file named by FileName: first start time, subscriptions,
 * unlocked music, completed pictures, per-picture coloring progress, magic item counts and
 * tutorial state. AssetImage reads and writes the progress part, keyed by picture key, with a mask
 * keyed by region index.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class UserDataModel
{
    [Serializable]
    public class SubscriptionModel
    {
        [JsonProperty("timestamp")]
        public DateTime Timestamp;

        [JsonProperty("time")]
        public double Time;
    }

    [Serializable]
    public class ProgressImagesModel
    {
        [Serializable]
        public class SavedImageModel
        {
            /// <summary>
            /// UTC ticks of the most recent recorded fill.
            /// </summary>
            [JsonProperty("timestamp")]
            public long Timestamp;

            [JsonProperty("completed")]
            public bool Completed;

            /// <summary>
            /// Seconds of play summed across sessions, one timing window per recorded fill.
            /// </summary>
            [JsonProperty("time")]
            public float Time;

            /// <summary>
            /// Region index to the tap point (x, y, z) that filled it; replay uses only x and y.
            /// </summary>
            [JsonProperty("mask")]
            public Dictionary<int, float[]> Mask = new Dictionary<int, float[]>();
        }
        
        /// <summary>
        /// Keyed by picture key; one entry per picture that has been colored.
        /// </summary>
        [JsonProperty("images")]
        public Dictionary<string, SavedImageModel> Images = new Dictionary<string, SavedImageModel>();
    }

    [JsonProperty("first_start", NullValueHandling = NullValueHandling.Ignore)]
    public DateTime FirstStart;

    [JsonProperty("subscriptions", NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<string, SubscriptionModel> Subscriptions;

    [JsonProperty("unlocked_musics", NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<string, DateTime> UnlockedMusics;

    [JsonProperty("completed_images", NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<string, DateTime> CompletedImages;

    [JsonProperty("progress_images", NullValueHandling = NullValueHandling.Ignore)]
    public ProgressImagesModel ProgressImages;

    /// <summary>
    /// Item counts keyed by item kind; the constructor seeds the starting amounts.
    /// </summary>
    [JsonProperty("magic_items", NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<GameEnums.Symboltems, uint> MagicItems;

    [JsonProperty("tutorial_complete")]
    public int TutorialComplete = 0;

    /// <summary>
    /// A fresh player starts with three MagicWard and three AllIn items; loaded JSON replaces these only
    /// for keys present in the file.
    /// </summary>
    public UserDataModel()
    {
        FirstStart = DateTime.UtcNow;
        Subscriptions = new Dictionary<string, SubscriptionModel>();
        UnlockedMusics = new Dictionary<string, DateTime>();
        CompletedImages = new Dictionary<string, DateTime>();
        MagicItems = new Dictionary<GameEnums.Symboltems, uint>()
        {
            { GameEnums.Symboltems.MagicWard, 3 },
            { GameEnums.Symboltems.AllIn, 3 },
        };
    }

    public static string FileName = "UserData.save";
}

/*
 * Holds a timestamped map of string-keyed events, each with an id, a day count and a nested
 * per-platform count object. FileName names the file the map is saved to.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class EventsModel
{
    [JsonProperty("timestamp")] 
    public long Timestamp;
    
    [JsonProperty("events")]
    public Dictionary<string, EventModel> Events = new Dictionary<string, EventModel>();
    
    [Serializable]
    public class EventModel
    {
        [JsonProperty("eventId")]
        public string EventId;
        
        [JsonProperty("days")]
        public long Days;
        
        [JsonProperty("count")]
        public CountModel count;

        /// <summary>
        /// Reads only the android figure. When the JSON had no count object, it returns
        /// long.MaxValue instead of 0.
        /// </summary>
        public long Count
        {
            get
            {
                if (count != null)
                {
                    return count.Android;
                }

                return long.MaxValue;
            }
        }

        [Serializable]
        public class CountModel
        {
            [JsonProperty("android")]
            public long Android;
            
            [JsonProperty("ios")]
            public long Ios;
        }
    }

    public static string FileName = "Events.save";
}

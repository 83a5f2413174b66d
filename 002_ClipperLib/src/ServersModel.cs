/*
 * Saved list of server entries with a timestamp, stored in the file named by FileName; Servers
 * starts empty rather than null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class ServersModel
{
    [JsonProperty("timestamp")]
    public long Timestamp;

    [JsonProperty("servers", NullValueHandling = NullValueHandling.Ignore)]
    public List<string> Servers = new List<string>();

    public static string FileName = "Servers.save";
}

/*
 * JSON shape of one purchasable item: numeric type and count stored as bytes, price as text, and
 * optional per-platform store ids and localization that are omitted when null.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class PaidItemModel
{
    [Serializable]
    public class PaidItemStoreIdModel
    {
        [JsonProperty("android")]
        public string Android;

        [JsonProperty("ios")]
        public string Ios;
    }

    [JsonProperty("type")]
    public byte Type;

    [JsonProperty("count")]
    public byte Count;

    [JsonProperty("price")]
    public string Price;

    [JsonProperty("store_id", NullValueHandling = NullValueHandling.Ignore)]
    public PaidItemStoreIdModel StoreId;

    [JsonProperty("localization", NullValueHandling = NullValueHandling.Ignore)]
    public string Localization;
}

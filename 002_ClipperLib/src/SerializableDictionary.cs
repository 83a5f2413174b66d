using System;
using System.Collections.Generic;

/// <summary>
/// A dictionary the settings asset can hold; GameConfig.json fills it as a JSON object, enum keys
/// by member name.
/// </summary>
[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
}

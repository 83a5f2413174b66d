using System;
using Newtonsoft.Json;

/// <summary>
/// Reads game models from JSON with Newtonsoft; RuntimeGameConfig falls back to it when a save file
/// is JSON rather than binary.
/// </summary>
public class JsonParser
{
    private static readonly JsonParser _instance = new JsonParser();

    public static JsonParser Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// A text that is not valid JSON is logged and gives default(T), so a loading coroutine still completes.
    /// </summary>
    public T ParseObject<T>(string json, bool catchErrors)
    {
        try
        {
            return string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }
        catch (Exception e)
        {
            DebugManager.LogError(e);
            return default(T);
        }
    }
}

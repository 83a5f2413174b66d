/*
 * Static helpers that run UnityWebRequest GET calls as coroutines. Each waits for the response and
 * logs errors through DebugManager. It always calls its callback after the request is disposed.
 * The callback gets the body text, the raw bytes or a JSON-deserialized object, or an empty string
 * or null on failure.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public static class NetworkManager
{
    /// <summary>
    /// Failure gives string.Empty rather than null, so a caller cannot tell an error from an empty
    /// body.
    /// </summary>
    public static IEnumerator GetRequestCoroutine(string url, Action<string> callback)
    {
        string result =  string.Empty;
        using (UnityWebRequest www = UnityWebRequest.Get(url))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                DebugManager.Log(www.error);
            }
            else
            {
                result = www.downloadHandler.text;
            }
        }

        callback(result);
    }

    public static IEnumerator GetFileRequestCoroutine(string url, Action<byte[]> callback)
    {
        byte[] result = null;

        using(UnityWebRequest www = UnityWebRequest.Get(url))
        {
            // UnityWebRequest timeouts are in seconds, so this allows 100 seconds.
            www.timeout = 100;
            yield return www.SendWebRequest();

            var contentType = www.GetResponseHeader("Content-Type");

            if (www.isNetworkError || www.isHttpError)
            {
                DebugManager.LogError(www.error);
            }
            else if (contentType == null || !contentType.Contains("charset"))
            {
                result = www.downloadHandler.data;
            }
            else
            {
                DebugManager.LogError("GetFileRequestCoroutine -> url = " + url + "\r\n Content-Type = charset");
            }
        }

        callback(result);
    }
    
    /// <summary>
    /// Deserialization errors are caught and logged, so a malformed body gives null just as a
    /// network error does. DatabaseManager relies on that null to move on to the next server.
    /// </summary>
    public static IEnumerator GetRequestCoroutine<T>(string url, Action<T> callback, int timeout = -1) where T : class
    {
        T result = null;
        using (UnityWebRequest www = UnityWebRequest.Get(url))
        {
            if (timeout > 0)
            {
                www.timeout = timeout;
            }

            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                DebugManager.LogError(www.error);
            }
            else
            {
                try
                {
                    result = JsonConvert.DeserializeObject<T>(www.downloadHandler.text);
                } 
                catch (Exception e)
                {
                    DebugManager.LogError(e.Message);
                }
            }
        }

        callback(result);
    }
}

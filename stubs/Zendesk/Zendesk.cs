// Stand-in for the Zendesk Unity SDK (ZendeskSDK): configuration, custom fields and the screens it would
// open are logged. Nobody has written to support here: the request list comes back empty and the
// device has no updates (hasUpdates false, updateCount 0), answered at once.
using System.Collections;
using System.Linq;
using UnityEngine;

namespace ZendeskSDK
{
    public class ErrorResponse
    {
        public string Description;
    }

    public static class ZDKConfig
    {
        public static void Initialize(GameObject gameObject, string zendeskUrl, string applicationId, string oauthClientId)
        {
            Debug.Log("[Zendesk] Initialize " + zendeskUrl + " app " + applicationId + " client " + oauthClientId);
        }

        public static void AuthenticateAnonymousIdentity()
        {
            Debug.Log("[Zendesk] AuthenticateAnonymousIdentity");
        }

        public static void SetCustomFields(Hashtable customFields)
        {
            string list = customFields == null ? "" : string.Join(", ", customFields.Cast<DictionaryEntry>().Select(e => e.Key + "=" + e.Value));
            Debug.Log("[Zendesk] SetCustomFields {" + list + "}");
        }

        public static void CallbackResponse(string results)
        {
            Debug.Log("[Zendesk] CallbackResponse " + results);
        }
    }

    public static class ZDKRequests
    {
        public static void ShowRequestList()
        {
            Debug.Log("[Zendesk] ShowRequestList (no requests)");
        }
    }

    public static class ZDKHelpCenter
    {
        public static void ShowHelpCenter(string articleOrSectionId)
        {
            Debug.Log("[Zendesk] ShowHelpCenter " + articleOrSectionId);
        }
    }

    public static class ZDKRequestProvider
    {
        public static void GetAllRequests(System.Action<ArrayList, ErrorResponse> callback)
        {
            Debug.Log("[Zendesk] GetAllRequests -> 0 requests");
            callback?.Invoke(new ArrayList(), null);
        }

        public static void GetUpdatesForDevice(System.Action<Hashtable, ErrorResponse> callback)
        {
            Debug.Log("[Zendesk] GetUpdatesForDevice -> no updates");
            var results = new Hashtable
            {
                ["hasUpdates"] = false,
                ["updateCount"] = 0L
            };
            callback?.Invoke(results, null);
        }
    }
}

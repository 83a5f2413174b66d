// Stand-in for the NativeShare plugin (global namespace): Share logs what would be shared (text,
// file, url, subject, type); no share sheet opens.
public static class NativeShare
{
    public static void Share(string body, string filePath = null, string url = null, string subject = "",
        string mimeType = "text/html", bool chooser = false, string chooserText = "Select sharing app")
    {
        UnityEngine.Debug.Log("[NativeShare] Share subject=\"" + subject + "\" body=\"" + body + "\" file=" + (filePath ?? "")
                              + " url=" + (url ?? "") + " type=" + mimeType + (chooser ? " chooser=\"" + chooserText + "\"" : ""));
    }
}

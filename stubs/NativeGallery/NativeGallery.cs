// Stand-in for the NativeGallery plugin (global namespace): permission is granted; SaveImageToGallery
// writes the bytes to <persistent path>/Gallery/<album>/<file name> ("{0}" in the name becomes the
// first free number).
using System.IO;
using UnityEngine;

public static class NativeGallery
{
    public enum Permission
    {
        Denied = 0,
        Granted = 1,
        ShouldAsk = 2
    }

    public static Permission CheckPermission()
    {
        return Permission.Granted;
    }

    public static Permission RequestPermission()
    {
        return Permission.Granted;
    }

    public static Permission SaveImageToGallery(byte[] mediaBytes, string album, string filenameFormatted)
    {
        string folder = Path.Combine(Application.persistentDataPath, "Gallery", album ?? "");
        Directory.CreateDirectory(folder);
        string name = filenameFormatted;
        if (name.Contains("{0}"))
        {
            int index = 1;
            while (File.Exists(Path.Combine(folder, string.Format(filenameFormatted, index))))
            {
                index++;
            }
            name = string.Format(filenameFormatted, index);
        }
        string path = Path.Combine(folder, name);
        File.WriteAllBytes(path, mediaBytes ?? new byte[0]);
        Debug.Log("[NativeGallery] Saved " + (mediaBytes?.Length ?? 0) + " bytes to " + path);
        return Permission.Granted;
    }
}

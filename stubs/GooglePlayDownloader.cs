// Stand-in for Google Play's expansion-file downloader plugin (Android only). The device's shared storage is a folder
// "obb" under Application.persistentDataPath; the download service can't be had here, so FetchOBB only says it would start.
using System.IO;
using System.Linq;
using UnityEngine;

public static class GooglePlayDownloader
{
    /// <summary>The folder that holds the expansion files, or null when the storage can't be used.</summary>
    public static string GetExpansionFilePath()
    {
        if (string.IsNullOrEmpty(Application.persistentDataPath))
        {
            return null;
        }
        var path = Path.Combine(Application.persistentDataPath, "obb");
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>The main expansion file in that folder, or null when it isn't there yet.</summary>
    public static string GetMainOBBPath(string expansionFilePath)
    {
        return Directory.GetFiles(expansionFilePath, "main.*.obb").FirstOrDefault();
    }

    public static void FetchOBB()
    {
        Debug.Log("GooglePlayDownloader: the expansion file download starts");
    }
}

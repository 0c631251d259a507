using System;
using System.IO;
using System.Text;
using UnityEngine;

public static class FileUtil {
    /// <summary>
    /// The full path of a file under the persistent data folder; "" gives the folder itself.
    /// </summary>
    public static string GetPersistantFilePath(string uri) {
        return Application.persistentDataPath + "/" + uri;
    }

    /// <summary>
    /// The file:// URL of a file under the persistent data folder, for WWW and UnityWebRequest.
    /// </summary>
    public static string GetPersistantFileURL(string uri) {
        return "file://" + GetPersistantFilePath(uri);
    }

    /// <summary>
    /// Creates missing folders; answers false when the file cannot be written, for example when
    /// the disk is full.
    /// </summary>
    public static bool SaveFile(string fullPath, byte[] bytes) {
        try {
            CheckCreateDir(fullPath);
            File.WriteAllBytes(fullPath, bytes);
            return true;
        } catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) {
            Debug.LogError("SaveFile failed: " + fullPath + " " + e.Message);
            return false;
        }
    }

    public static bool SaveTextFile(string fullPath, string text) {
        return SaveFile(fullPath, Encoding.UTF8.GetBytes(text));
    }

    /// <summary>
    /// uri is relative to the persistent data folder; null when the file does not exist.
    /// </summary>
    public static string ReadTextFile(string uri) {
        string path = GetPersistantFilePath(uri);
        if (!File.Exists(path)) {
            return null;
        }
        return File.ReadAllText(path);
    }

    /// <summary>
    /// Creates the folder that will hold the file at filePath.
    /// </summary>
    public static void CheckCreateDir(string filePath) {
        string dir = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(dir)) {
            Directory.CreateDirectory(dir);
        }
    }
}

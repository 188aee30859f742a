/*
 * Makes a temporary game folder that holds the stand-in legoland.exe built beside the tests.
 */
using System;
using System.IO;

internal static class GameFolder {
    internal static string Create() {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "legoland.exe"),
            Path.Combine(folder, "legoland.exe"));
        return folder;
    }
}

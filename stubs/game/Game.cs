/*
 * A stand-in for the game, which these machines lack; it is no rebuild of it. Started as
 * legoland.exe, it reports that it started, in which folder, and the settings the launcher left
 * there, on standard output and as one line appended to legoland.log, then ends.
 */
using System;
using System.IO;

internal static class Game {
    static void Main() {
        string folder = Directory.GetCurrentDirectory();
        string settings = Path.Combine(folder, "launcher.ini");
        string report = "legoland started in " + folder + "; "
            + (File.Exists(settings)
                ? "settings: " + string.Join(", ", File.ReadAllLines(settings))
                : "no settings: the original game");
        Console.WriteLine(report);
        File.AppendAllText(Path.Combine(folder, "legoland.log"), report + Environment.NewLine);
    }
}

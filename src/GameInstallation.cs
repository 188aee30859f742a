/*
 * Stands for one game installation folder, the one that holds legoland.exe. The launcher's
 * settings live in a small Key=Value file beside the game; a folder without that file is the
 * original game, so restoring removes the file and leaves the rest of the folder alone.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

internal sealed class GameInstallation {
    const string GameFile = "legoland.exe";
    const string SettingsFile = "launcher.ini";

    internal readonly string Folder;

    internal GameInstallation(string folder) {
        Folder = folder;
    }

    internal bool Exists { get { return File.Exists(Path.Combine(Folder, GameFile)); } }

    string SettingsPath { get { return Path.Combine(Folder, SettingsFile); } }

    /// <summary>
    /// The folder of the launcher's own executable, when the game lies beside it.
    /// </summary>
    internal static string FindInstallation() {
        GameInstallation game = new GameInstallation(AppDomain.CurrentDomain.BaseDirectory);
        return game.Exists ? game.Folder : null;
    }

    internal GameSettings ReadSettings() {
        if (!File.Exists(SettingsPath))
            return new GameSettings { Mode = GraphicsMode.Original, FreePlay = false };
        Dictionary<string, string> values = new Dictionary<string, string>();
        foreach (string line in File.ReadAllLines(SettingsPath)) {
            int separator = line.IndexOf('=');
            if (separator > 0)
                values[line.Substring(0, separator)] = line.Substring(separator + 1);
        }
        return new GameSettings {
            Mode = (GraphicsMode)Enum.Parse(typeof(GraphicsMode), values["Mode"]),
            FreePlay = bool.Parse(values["FreePlay"]),
            Width = int.Parse(values["Width"]),
            OutputWidth = int.Parse(values["OutputWidth"]),
            Borderless = bool.Parse(values["Borderless"])
        };
    }

    internal bool NeedsUpdate(GameSettings settings) {
        string written = File.Exists(SettingsPath) ? File.ReadAllText(SettingsPath) : null;
        return written != SettingsText(settings);
    }

    internal void Apply(GameSettings settings) {
        string text = SettingsText(settings);
        if (text == null)
            File.Delete(SettingsPath);
        else
            File.WriteAllText(SettingsPath, text);
    }

    internal void Launch() {
        Process.Start(new ProcessStartInfo(Path.Combine(Folder, GameFile)) {
            WorkingDirectory = Folder, UseShellExecute = false
        }).Dispose();
    }

    /// <summary>
    /// What Apply leaves in the settings file, or null for the original game, which has none.
    /// </summary>
    static string SettingsText(GameSettings settings) {
        if (settings.Mode == GraphicsMode.Original && !settings.FreePlay)
            return null;
        return string.Format(
            "Mode={0}\r\nFreePlay={1}\r\nWidth={2}\r\nOutputWidth={3}\r\nBorderless={4}\r\n",
            settings.Mode, settings.FreePlay, settings.Width, settings.OutputWidth,
            settings.Borderless);
    }
}

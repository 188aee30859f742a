/*
 * Tests the rules the jobs rest on: each mode's height and the fitted width, what an installation
 * reads back after Apply, and the exit codes of the elevated --configure helper.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit builds a new instance for each test, so each test gets its own temporary game folder, and
/// Dispose deletes it recursively along with any launcher.ini or log written there. The assembly
/// attribute runs tests one at a time, so the in-process --configure runs and the window tests
/// never overlap.
/// </summary>
public sealed class RulesTests : IDisposable {
    readonly string folder = GameFolder.Create();

    public void Dispose() {
        Directory.Delete(folder, true);
    }

    [Fact]
    public void HeightFollowsEachModesAspect() {
        // For 640 wide, Scaled640 expects 480 and WidePark expects 384, ratios of 4:3 and 5:3. The
        // HD modes expect their usual heights at their usual widths.
        Assert.Equal(480, GameSettings.Height(GraphicsMode.Scaled640, 640));
        Assert.Equal(384, GameSettings.Height(GraphicsMode.WidePark, 640));
        Assert.Equal(720, GameSettings.Height(GraphicsMode.Hd720, 1280));
        Assert.Equal(1080, GameSettings.Height(GraphicsMode.Hd1080, 1920));
    }

    [Fact]
    public void FitWidthKeepsCutsOrScalesTheWidth() {
        // All four calls share the last two arguments except one. Hd720 at 1280 keeps 1280, but
        // lowering the third argument to 1000 gives 1000. Hd1080 at 1920 comes back as 1786, and a
        // last argument of 0 gives 1, not 0.
        Assert.Equal(1280, GameSettings.FitWidth(GraphicsMode.Hd720, 1280, 1908, 1005));
        Assert.Equal(1000, GameSettings.FitWidth(GraphicsMode.Hd720, 1280, 1000, 1005));
        Assert.Equal(1786, GameSettings.FitWidth(GraphicsMode.Hd1080, 1920, 1908, 1005));
        Assert.Equal(1, GameSettings.FitWidth(GraphicsMode.Hd1080, 1920, 1908, 0));
    }

    [Fact]
    public void ReadSettingsGivesBackWhatApplyWrote() {
        GameInstallation game = new GameInstallation(folder);
        GameSettings settings = new GameSettings {
            Mode = GraphicsMode.WidePark, FreePlay = false, Width = 1600, OutputWidth = 1500,
            Borderless = true
        };
        // The fresh folder has no launcher.ini, so NeedsUpdate compares null with the non-null
        // text for WidePark.
        Assert.True(game.NeedsUpdate(settings));
        game.Apply(settings);
        GameSettings read = game.ReadSettings();
        // Boxing the five values into arrays checks every field in one assertion.
        Assert.Equal(new object[] { GraphicsMode.WidePark, false, 1600, 1500, true },
            new object[] { read.Mode, read.FreePlay, read.Width, read.OutputWidth,
                read.Borderless });
        // The file now holds exactly SettingsText(settings), so it matches until a field such as
        // Width changes.
        Assert.False(game.NeedsUpdate(settings));
        settings.Width = 1280;
        Assert.True(game.NeedsUpdate(settings));
    }

    [Fact]
    public void ConfigureHelperAppliesSettings() {
        // The fifth value comes back as OutputWidth, and exit code 0 marks success.
        Assert.Equal(0, Configure("Hd720", "True", "1280", "False", "1200"));
        GameSettings read = new GameInstallation(folder).ReadSettings();
        Assert.Equal(GraphicsMode.Hd720, read.Mode);
        Assert.Equal(1200, read.OutputWidth);
    }

    [Fact]
    public void ConfigureHelperRejectsWrongArguments() {
        // The exit code 2 cases are an extra value, a path naming game.exe rather than
        // legoland.exe, mode "9", width 4000, and output width 1281 over width 1280. An unparsable
        // "yes" gives 1.
        Assert.Equal(2, Configure("Hd720", "True", "1280", "False", "0", "extra"));
        Assert.Equal(2, Run("--configure", Path.Combine(folder, "game.exe"), "Hd720", "True",
            "1280", "False"));
        Assert.Equal(2, Configure("9", "True", "1280", "False"));
        Assert.Equal(2, Configure("Hd720", "True", "4000", "False"));
        Assert.Equal(2, Configure("Hd720", "True", "1280", "False", "1281"));
        Assert.Equal(1, Configure("Hd720", "yes", "1280", "False"));
        Assert.True(new GameInstallation(folder).NeedsUpdate(new GameSettings()));
    }

    int Configure(params string[] values) {
        // The array is "--configure", then the legoland.exe path in the temporary folder, then the
        // values from index 2 on.
        string[] arguments = new string[values.Length + 2];
        arguments[0] = "--configure";
        arguments[1] = Path.Combine(folder, "legoland.exe");
        values.CopyTo(arguments, 2);
        return Run(arguments);
    }

    static int Run(params string[] arguments) {
        // Wrapping the array in an object[] passes it as Main's single string[] parameter rather
        // than spreading it as the argument list. The cast expects Main to return int.
        return (int)typeof(Launcher).Assembly.EntryPoint.Invoke(null, new object[] { arguments });
    }
}

/*
 * Tests the launcher window's jobs under a display (Xvfb): it shows a detected installation's
 * settings, and its buttons apply, restore and start the stand-in game in a game folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public sealed class WindowTests : IDisposable {
    readonly string folder = GameFolder.Create();
    readonly LauncherWindow window;

    public WindowTests() {
        // What Application.Run gives the program, so that awaits come back to the window.
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        window = new LauncherWindow();
        // PerformClick only acts on a button that can be selected, which needs a shown window.
        window.Show();
    }

    public void Dispose() {
        window.Dispose();
        Directory.Delete(folder, true);
    }

    [Fact]
    public void ShowsTheDetectedInstallationsSettings() {
        // GameFolder copies legoland.exe from beside the tests, so FindInstallation returns that
        // shared folder. The finally block applies Original without FreePlay, whose SettingsText
        // is null, so the file there is deleted again.
        GameInstallation beside = new GameInstallation(GameInstallation.FindInstallation());
        beside.Apply(new GameSettings { Mode = GraphicsMode.Hd720, FreePlay = false,
            Width = 1440, Borderless = true });
        try {
            using (LauncherWindow opened = new LauncherWindow()) {
                Assert.Equal(beside.Folder, Find<TextBox>(opened).Text);
                // The assertions fix Hd720 at list index 1.
                Assert.Equal(1, Find<ComboBox>(opened).SelectedIndex);
                Assert.Equal(1440, Find<NumericUpDown>(opened).Value);
                Assert.True(Box(opened, "Celá obrazovka bez rámu").Checked);
                Assert.False(Box(opened, "Všetky odomknuté atrakcie v jednom parku").Checked);
            }
        } finally {
            beside.Apply(new GameSettings { Mode = GraphicsMode.Original, FreePlay = false });
        }
    }

    [Fact]
    public void ModeRowFollowsTheSelectedMode() {
        // The size box sits in its own FlowLayoutPanel row, whose visibility tracks the chosen
        // mode.
        FlowLayoutPanel sizeRow = Find<NumericUpDown>(window).Parent as FlowLayoutPanel;
        Find<ComboBox>(window).SelectedIndex = 2;
        Assert.Equal(1920, Find<NumericUpDown>(window).Value);
        Assert.True(sizeRow.Visible);
        Find<ComboBox>(window).SelectedIndex = 0;
        Assert.False(sizeRow.Visible);
    }

    [Fact]
    public void ApplyWritesTheChosenSettings() {
        Find<TextBox>(window).Text = folder;
        Find<ComboBox>(window).SelectedIndex = 1;
        Find<NumericUpDown>(window).Value = 960;
        Click("Použiť nastavenia");
        GameSettings read = new GameInstallation(folder).ReadSettings();
        Assert.Equal(GraphicsMode.Hd720, read.Mode);
        Assert.Equal(960, read.Width);
        Assert.Equal("Nastavenia sú použité v inštalácii hry.", Status());
    }

    [Fact]
    public void RestoreRemovesTheSettingsAndKeepsTheRest() {
        // save.dat stands for the player's files. Restore must delete only launcher.ini, so the
        // sorted names are the executable and save.dat.
        File.WriteAllText(Path.Combine(folder, "save.dat"), "progress");
        Find<TextBox>(window).Text = folder;
        Click("Použiť nastavenia");
        Click("Obnoviť pôvodné");
        Assert.Equal(new[] { "legoland.exe", "save.dat" },
            Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name));
    }

    [Fact]
    public void PlayStartsTheGameInItsFolder() {
        Find<TextBox>(window).Text = folder;
        // The test expects Play to write the default Scaled640 settings before starting the game.
        Click("Spustiť hru");
        Assert.Equal("Hra bola spustená.", Status());
        string log = Path.Combine(folder, "legoland.log");
        // The game runs as a separate process, so the log is polled for up to 200 × 100 ms, or 20
        // seconds.
        for (int wait = 0; wait < 200 && !File.Exists(log); wait++)
            Thread.Sleep(100);
        Assert.Contains("Mode=Scaled640", File.ReadAllText(log));
    }

    [Fact]
    public void ActionsNeedAFolder() {
        // With no folder, only the status message is expected and the temporary folder gets no
        // launcher.ini.
        Find<TextBox>(window).Text = "";
        Click("Použiť nastavenia");
        Assert.Equal("Vyber priečinok s nainštalovanou hrou.", Status());
        Assert.False(File.Exists(Path.Combine(folder, "launcher.ini")));
    }

    void Click(string text) {
        Button button = All<Button>(window).Single(control => control.Text == text);
        button.PerformClick();
        // The buttons stay disabled until the worker thread's run has ended.
        for (int wait = 0; wait < 1000 && !button.Enabled; wait++) {
            // DoEvents pumps messages so the continuation posted to the
            // WindowsFormsSynchronizationContext runs on this thread. The wait is at most 1000 ×
            // 10 ms.
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    string Status() {
        // The status label is taken to be the last Label in traversal order.
        return All<Label>(window).Last().Text;
    }

    static CheckBox Box(Control parent, string text) {
        return All<CheckBox>(parent).Single(box => box.Text == text);
    }

    static T Find<T>(Control parent) where T : Control {
        // Single throws unless exactly one control of the type exists, so each tested form must
        // hold just one.
        return All<T>(parent).Single();
    }

    static IEnumerable<T> All<T>(Control parent) where T : Control {
        // The search is depth first and yields controls in Controls order, which Status relies on.
        foreach (Control child in parent.Controls) {
            if (child is T)
                yield return (T)child;
            // Only the layout panels are searched, not the parts a NumericUpDown is made of.
            if (child is Panel)
                foreach (T nested in All<T>(child))
                    yield return nested;
        }
    }
}

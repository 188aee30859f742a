/*
 * Implements the launcher window, which edits GameSettings for one installation folder. On opening
 * it detects the folder and copies the installation's current settings into the controls.
 * RefreshMode keeps the size row and the preview text in step with the selected mode, the
 * borderless box and the screen the window is on. ChangeSettings applies the settings and can
 * launch the game on a worker thread; if writing is refused, it reruns this program elevated with
 * --configure. The busy flag blocks a second run and closing the window. The loadingSettings flag
 * stops code-driven combo changes from overwriting the width.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

internal sealed class LauncherWindow : Form {
    /// <summary>
    /// Kept in the same order as the three combo items added in the constructor, because
    /// SelectedIndex is used as an index into this array.
    /// </summary>
    static readonly GraphicsMode[] resolutions = {
        GraphicsMode.Scaled640, GraphicsMode.Hd720, GraphicsMode.Hd1080
    };

    readonly ComboBox graphics;
    readonly NumericUpDown width;
    readonly Label height;
    readonly FlowLayoutPanel sizeRow;
    readonly CheckBox borderless;
    readonly CheckBox freePlay;
    readonly Label status;
    readonly TextBox source;
    readonly Button browse, play, apply, revert;
    /// <summary>
    /// busy stays true for the whole apply-or-launch run. loadingSettings is true only inside
    /// SetControls.
    /// </summary>
    bool busy, loadingSettings;

    GraphicsMode SelectedMode {
        // Math.Max maps a missing selection (-1) to the first mode, so an index out of range never
        // occurs.
        get { return resolutions[Math.Max(0, graphics.SelectedIndex)]; }
    }

    internal LauncherWindow() {
        graphics = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList,
            Dock = DockStyle.Fill };
        // The range 640–3840 is the same width range that Launcher accepts from the elevated
        // helper's arguments.
        width = new NumericUpDown { Minimum = 640, Maximum = 3840,
            Increment = 160, Width = 106 };
        height = new Label { AutoSize = true, Padding = new Padding(9, 6, 0, 0) };
        sizeRow = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true,
            WrapContents = false };
        borderless = new CheckBox { Text = "Celá obrazovka bez rámu",
            AutoSize = true };
        freePlay = new CheckBox { Text = "Všetky odomknuté atrakcie v jednom parku",
            AutoSize = true };
        status = new Label { AutoSize = true, MaximumSize = new Size(478, 0) };
        source = new TextBox { ReadOnly = true, Dock = DockStyle.Fill };
        browse = new Button { Text = "Vybrať…", AutoSize = true };
        play = new Button { Text = "Spustiť hru", AutoSize = true };
        apply = new Button { Text = "Použiť nastavenia", AutoSize = true };
        revert = new Button { Text = "Obnoviť pôvodné", AutoSize = true };

        Text = "LEGOland CZ – spúšťač";
        Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        ClientSize = new Size(544, 388);
        MinimizeBox = true;
        MaximizeBox = false;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterScreen;
        AutoScaleMode = AutoScaleMode.Dpi;
        Font = new Font("Segoe UI", 10);

        TableLayoutPanel root = new TableLayoutPanel { Dock = DockStyle.Fill,
            ColumnCount = 1, AutoScroll = true, Padding = new Padding(20) };
        root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        Controls.Add(root);

        Label title = new Label { Text = "LEGOland CZ", AutoSize = true,
            Font = new Font(Font.FontFamily, 20, FontStyle.Bold),
            Margin = new Padding(0, 0, 0, 16) };
        root.Controls.Add(title);
        root.Controls.Add(new Label { Text = "Priečinok nainštalovanej hry",
            AutoSize = true });
        TableLayoutPanel sourceRow = new TableLayoutPanel { Dock = DockStyle.Fill,
            ColumnCount = 2, AutoSize = true, Margin = new Padding(0, 0, 0, 14) };
        sourceRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        sourceRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        sourceRow.Controls.Add(source, 0, 0);
        sourceRow.Controls.Add(browse, 1, 0);
        root.Controls.Add(sourceRow);

        root.Controls.Add(new Label { Text = "Rozlíšenie hry", AutoSize = true });
        graphics.Items.AddRange(new object[] {
            "Pôvodné (640 × 480) · celá obrazovka",
            "720p (1280 × 720)",
            "1080p (1920 × 1080)"
        });
        root.Controls.Add(graphics);
        graphics.Margin = new Padding(3, 3, 3, 10);
        Label sizeLabel = new Label { Text = "Veľkosť okna", AutoSize = true,
            Padding = new Padding(0, 6, 8, 0) };
        sizeRow.Controls.Add(sizeLabel);
        sizeRow.Controls.Add(width);
        sizeRow.Controls.Add(height);
        root.Controls.Add(sizeRow);
        root.Controls.Add(borderless);
        freePlay.Margin = new Padding(3, 14, 3, 14);
        root.Controls.Add(freePlay);
        FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Top,
            AutoSize = true, WrapContents = true };
        buttons.Controls.Add(play);
        buttons.Controls.Add(apply);
        buttons.Controls.Add(revert);
        root.Controls.Add(buttons);
        status.Margin = new Padding(3, 12, 3, 0);
        root.Controls.Add(status);

        browse.Click += Browse;
        // Picking 720p or 1080p sets the width to 1280 or 1920. This is skipped while SetControls
        // runs, so a loaded width is kept.
        graphics.SelectedIndexChanged += delegate {
            if (!loadingSettings && SelectedMode != GraphicsMode.Scaled640)
                width.Value = SelectedMode == GraphicsMode.Hd1080 ? 1920 : 1280;
            RefreshMode();
        };
        width.ValueChanged += delegate { RefreshMode(); };
        borderless.CheckedChanged += delegate { RefreshMode(); };
        // Moving the window to another monitor changes Screen.FromControl, so the preview is
        // worked out again.
        LocationChanged += delegate { RefreshMode(); };
        play.Click += delegate { ChangeSettings(true, false); };
        apply.Click += delegate { ChangeSettings(false, false); };
        revert.Click += delegate { ChangeSettings(false, true); };
        // Closing is refused while busy, so the window cannot go away during a write or an
        // elevation prompt.
        FormClosing += delegate(object sender, FormClosingEventArgs args) {
            if (busy) args.Cancel = true;
        };
        AcceptButton = play;

        // If detecting or reading the installation fails, the default controls stay in place and
        // the message is shown, rather than the window failing to open.
        try {
            source.Text = GameInstallation.FindInstallation() ?? "";
            LoadSettings();
        } catch (Exception failure) {
            status.Text = failure.Message;
        }
    }

    void Browse(object sender, EventArgs args) {
        using (FolderBrowserDialog dialog = new FolderBrowserDialog {
            Description = "Vyber priečinok obsahujúci legoland.exe",
            ShowNewFolderButton = false
        }) {
            if (Directory.Exists(source.Text))
                dialog.SelectedPath = source.Text;
            if (dialog.ShowDialog(this) == DialogResult.OK) {
                source.Text = dialog.SelectedPath;
                LoadSettings();
            }
        }
    }

    void LoadSettings() {
        // Controls are reset to defaults first, so any early return or exception leaves defaults
        // rather than the previous folder's values.
        SetControls(new GameSettings());
        try {
            if (string.IsNullOrWhiteSpace(source.Text)
                || !new GameInstallation(source.Text).Exists) {
                status.Text = "Vyber priečinok s nainštalovaným LEGOlandom CZ.";
                return;
            }
            GameSettings settings = new GameInstallation(source.Text).ReadSettings();
            // An installation read as Original without free play is treated as unchanged. The
            // controls then keep the defaults (Scaled640, free play on, width 1280), because
            // Original is not in the list.
            if (settings.Mode != GraphicsMode.Original || settings.FreePlay)
                SetControls(settings);
            status.Text = "Zmeny sa použijú priamo v inštalácii hry.";
        } catch (Exception failure) {
            status.Text = failure.Message;
        }
    }

    void SetControls(GameSettings settings) {
        loadingSettings = true;
        try {
            // For the full-screen mode, the width and borderless controls keep their current
            // values instead of taking the loaded ones.
            if (!settings.FillsScreen) {
                width.Value = settings.Width;
                borderless.Checked = settings.Borderless;
            }
            freePlay.Checked = settings.FreePlay;
            // A mode missing from the list, such as Original, selects the first entry.
            int index = Array.IndexOf(resolutions, settings.Mode);
            graphics.SelectedIndex = index >= 0 ? index : 0;
        } finally {
            // The flag is cleared even if a width outside 640–3840 makes NumericUpDown.Value
            // throw.
            loadingSettings = false;
        }
        RefreshMode();
    }

    void RefreshMode() {
        GraphicsMode mode = SelectedMode;
        bool fullScreen = mode == GraphicsMode.Scaled640;
        sizeRow.Visible = !fullScreen;
        borderless.Visible = !fullScreen;
        if (fullScreen)
            return;
        // A borderless window takes the display size, so the width is locked while the box is
        // checked.
        width.Enabled = !busy && !borderless.Checked;
        borderless.Enabled = !busy;
        Screen screen = Screen.FromControl(this);
        int fittedWidth = FittedWidth(mode);
        // With borderless on, the display size is shown. If the width fits the screen, only the
        // height is shown, e.g. 720p at 1280 gives "× 720 px". Otherwise the shrunk size is shown
        // with "v okne".
        height.Text = borderless.Checked
            ? "Displej " + screen.Bounds.Width + " × " + screen.Bounds.Height
            : fittedWidth == (int)width.Value
                ? "× " + GameSettings.Height(mode, fittedWidth) + " px"
                : fittedWidth + " × " + GameSettings.Height(mode, fittedWidth) + " px v okne";
    }

    int FittedWidth(GraphicsMode mode) {
        Rectangle area = Screen.FromControl(this).WorkingArea;
        Size frame = SystemInformation.FrameBorderSize;
        // Estimates the window frame as the border plus 2 px on each side, plus the caption height
        // on top. Example: a 1920×1040 working area with a 4 px border and a 23 px caption leaves
        // 1908×1005. At 1080p, 1920 is cut to 1920·1005/1080 = 1786.
        int horizontalFrame = (frame.Width + 2) * 2;
        int verticalFrame = (frame.Height + 2) * 2 + SystemInformation.CaptionHeight;
        return GameSettings.FitWidth(mode, (int)width.Value,
            area.Width - horizontalFrame, area.Height - verticalFrame);
    }

    /// <summary>
    /// async void because it is a click handler. Exceptions are caught inside, since nothing awaits
    /// it.
    /// </summary>
    async void ChangeSettings(bool start, bool restore) {
        if (busy)
            return;
        if (string.IsNullOrWhiteSpace(source.Text)) {
            status.Text = "Vyber priečinok s nainštalovanou hrou.";
            return;
        }
        // Revert forces Original with free play off. Width and borderless are still taken from the
        // controls.
        GameSettings settings = new GameSettings {
            Mode = restore ? GraphicsMode.Original : SelectedMode,
            FreePlay = !restore && freePlay.Checked,
            Width = (int)width.Value,
            Borderless = borderless.Checked
        };
        // The fitted width is measured here on the UI thread, because it reads the screen and
        // controls. The full-screen mode and revert leave OutputWidth at 0.
        if (!restore && !settings.FillsScreen)
            settings.OutputWidth = FittedWidth(settings.Mode);
        GameInstallation game = new GameInstallation(source.Text);
        SetBusy(true);
        status.Text = "Overujem inštaláciu…";
        try {
            // When NeedsUpdate is false the write is skipped, so Play on an already matching
            // installation only launches.
            await Task.Run(delegate {
                if (game.NeedsUpdate(settings)) {
                    try {
                        game.Apply(settings);
                    } catch (UnauthorizedAccessException) {
                        // Runs on the worker thread, so waiting for the elevated helper does not
                        // freeze the window.
                        ApplyAsAdministrator(game, settings);
                    }
                }
                if (start)
                    game.Launch();
            });
            // After applying, the controls are set again from the values that were written,
            // including the mode's width.
            if (!restore)
                SetControls(settings);
            status.Text = restore
                ? "Pôvodný stav inštalácie obnovený. Uložený postup ostal zachovaný."
                : start ? "Hra bola spustená." : "Nastavenia sú použité v inštalácii hry.";
        } catch (Exception failure) {
            status.Text = failure.Message;
        } finally {
            SetBusy(false);
        }
    }

    void ApplyAsAdministrator(GameInstallation game, GameSettings settings) {
        // Mode is written as its enum name and the booleans as True/False, which Enum.Parse and
        // bool.Parse read back. The path is quoted because it may contain spaces.
        string arguments = string.Format("--configure \"{0}\" {1} {2} {3} {4} {5}",
            Path.Combine(game.Folder, "legoland.exe"), settings.Mode,
            settings.FreePlay, settings.Width, settings.Borderless,
            settings.OutputWidth);
        try {
            // The runas verb with shell execute asks Windows for administrator rights before the
            // helper starts.
            using (Process process = Process.Start(
                new ProcessStartInfo(Application.ExecutablePath, arguments) {
                    Verb = "runas", UseShellExecute = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                })) {
                process.WaitForExit();
                // Success needs exit code 0 and a new NeedsUpdate check showing the installation
                // now matches.
                if (process.ExitCode != 0 || game.NeedsUpdate(settings))
                    throw new IOException(
                        "Zápis do priečinka hry sa nepodaril. "
                        + "Skontroluj, či je hra zatvorená.");
            }
        } catch (Win32Exception failure) {
            // Only this native error code becomes the cancelled-confirmation message; any other
            // Win32 failure is rethrown.
            if (failure.NativeErrorCode != 1223)
                throw;
            throw new InvalidOperationException(
                "Zápis potrebuje oprávnenie správcu. Potvrdenie bolo zrušené.");
        }
    }

    void SetBusy(bool value) {
        busy = value;
        // Width and borderless are left out here, because RefreshMode enables them from busy and
        // the borderless state.
        graphics.Enabled = freePlay.Enabled = browse.Enabled =
            play.Enabled = apply.Enabled = revert.Enabled = !value;
        RefreshMode();
    }
}

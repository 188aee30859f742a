/*
 * Serves as the program's entry point. With no arguments it opens the launcher window. With
 * arguments it runs without a window as the elevated helper: it checks for six or seven arguments,
 * builds a GameSettings from them and applies it to the folder that holds legoland.exe. It returns
 * 0 when the settings were applied, 2 when the arguments are rejected and 1 when parsing or
 * applying throws.
 */
using System;
using System.IO;
using System.Windows.Forms;

internal static class Launcher {
    [STAThread]
    static int Main(string[] arguments) {
        if (arguments.Length > 0) {
            try {
                // Expects the order ApplyAsAdministrator builds: --configure, path to
                // legoland.exe, mode, free play, width, borderless, and an optional output width.
                if ((arguments.Length != 6 && arguments.Length != 7)
                    || arguments[0] != "--configure"
                    || !Path.GetFileName(arguments[1])
                        .Equals("legoland.exe", StringComparison.OrdinalIgnoreCase))
                    return 2;
                GameSettings settings = new GameSettings {
                    Mode = (GraphicsMode)Enum.Parse(
                        typeof(GraphicsMode), arguments[2], true),
                    FreePlay = bool.Parse(arguments[3]),
                    Width = int.Parse(arguments[4]),
                    Borderless = bool.Parse(arguments[5]),
                    OutputWidth = arguments.Length == 7 ? int.Parse(arguments[6]) : 0
                };
                // Enum.Parse also accepts plain numbers, so IsDefined rejects numeric modes
                // outside the enum. The output width must lie between 0 and Width, and 0 means
                // Width is used.
                if (!Enum.IsDefined(typeof(GraphicsMode), settings.Mode)
                    || settings.Width < 640 || settings.Width > 3840
                    || settings.OutputWidth < 0 || settings.OutputWidth > settings.Width)
                    return 2;
                new GameInstallation(Path.GetDirectoryName(Path.GetFullPath(arguments[1])))
                    .Apply(settings);
                return 0;
            } catch (Exception failure) {
                Console.Error.WriteLine(failure);
                return 1;
            }
        }
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new LauncherWindow());
        return 0;
    }
}

/*
 * GameSettings holds what the launcher writes: mode, free play, window width, an optional fitted
 * output width and borderless. Height gives each mode's aspect ratio, and FitWidth shrinks a width
 * until the window fits the available area.
 */
using System;
using System.Security.Cryptography;

internal sealed class GameSettings {
    public GraphicsMode Mode = GraphicsMode.Scaled640;
    public bool FreePlay = true;
    public int Width = 1280;
    public int OutputWidth;
    public bool Borderless;
    internal bool UpgradeRendering;
    public static int Height(GraphicsMode mode, int width) {
        if (mode == GraphicsMode.Hd720 || mode == GraphicsMode.Hd1080)
            return width * 9 / 16;
        // Other modes use 4:3 and WidePark uses 5:3, with integer division, e.g. 640 gives 480 and
        // 384.
        return width * 3 / (mode == GraphicsMode.WidePark ? 5 : 4);
    }
    internal int EffectiveWidth { get { return OutputWidth > 0 ? OutputWidth : Width; } }
    internal bool FillsScreen { get { return Mode == GraphicsMode.Scaled640; } }
    public static int FitWidth(GraphicsMode mode, int width, int availableWidth, int availableHeight) {
        int fitted = Math.Min(width, availableWidth);
        int height = Height(mode, width);
        // When the height is too tall, the width is scaled by the ratio of available height to
        // that height. The result is at least 1.
        if (height > availableHeight)
            fitted = Math.Min(fitted, width * availableHeight / height);
        return Math.Max(1, fitted);
    }
}

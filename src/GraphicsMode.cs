/*
 * Lists the graphics modes the launcher can write. Original is the unchanged game and comes first,
 * so its value is 0.
 */
internal enum GraphicsMode {
    Original,
    Scaled640,
    Hd720,
    Hd1080,
    WidePark
}

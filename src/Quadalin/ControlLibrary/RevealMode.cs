namespace Quadalin.ControlLibrary
{
    using Quadalin.Attributes;

    /// <summary>
    /// How the dock shows itself: always on top, hidden off screen until the mouse touches it,
    /// hidden while the foreground window overlaps it, or kept below other windows.
    /// </summary>
    [Author("Quadalin Developers", Version = 1.0)]
    public enum RevealMode
    {
        AlwaysOnTop,
        HideOffScreen,
        Intellihide,
        DesktopReveal
    }
}

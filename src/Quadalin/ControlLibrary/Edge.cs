namespace Quadalin.ControlLibrary
{
    using Quadalin.Attributes;

    /// <summary>
    /// The screen edge the dock sits on; a roaming dock stays where it was put. Roaming comes
    /// first, so an unset Edge is Roaming; settings keep the names, not the numbers.
    /// </summary>
    [Author("Quadalin Developers", Version = 1.0)]
    public enum Edge
    {
        Roaming,
        Left,
        Top,
        Right,
        Bottom
    }
}

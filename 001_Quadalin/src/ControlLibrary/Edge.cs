namespace Quadalin.ControlLibrary
{
    using Quadalin.Attributes;

    /// <summary>
    /// The screen edge the dock sits on; a roaming dock stays where it was put.
    /// </summary>
    [Author("Quadalin Developers", Version = 1.0)]
    public enum Edge
    {
        Left,
        Top,
        Right,
        Bottom,
        Roaming
    }
}

namespace Quadalin.ControlLibrary
{
    using Quadalin.Attributes;

    /// <summary>
    /// A dock item that stands for a CategoryInfo rather than a file.
    /// </summary>
    [Author("Quadalin Developers", Version = 1.0)]
    public class Category : Item
    {
    }
}

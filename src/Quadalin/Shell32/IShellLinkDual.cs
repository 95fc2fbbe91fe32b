namespace Shell32
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Base of IShellLinkDual2, in the same embedded-interop form; its own members are not used
    /// here, so none is declared.
    /// </summary>
    [ComImport]
    [Guid("88A05C00-F000-11CE-8350-444553540000")]
    [TypeIdentifier]
    public interface IShellLinkDual
    {
    }
}

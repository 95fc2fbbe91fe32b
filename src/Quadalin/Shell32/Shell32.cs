namespace Shell32
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Partial view of the Shell folder item's dual interface. The GUID and DispIds must match the
    /// Shell32 type library exactly, and the _VtblGap methods hold the vtable slots of the members
    /// left out (Application, Parent and Path).
    /// </summary>
    [ComImport]
    [Guid("FAC32C80-CBE4-11CE-8350-444553540000")]
    [DefaultMember("Name")]
    [TypeIdentifier]
    public interface FolderItem
    {
        void _VtblGap1_2();

        [DispId(0)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        void _VtblGap2_1();

        /// <summary>
        /// Returns an IDispatch that can be cast to a shell link interface such as IShellLinkDual2.
        /// </summary>
        [DispId(1610743813)]
        object GetLink
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743813)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }
    }

    /// <summary>
    /// Only the members used here are declared, in the dual interface's vtable order, which
    /// early-bound calls use; the _VtblGap methods hold the slots of the others (Description,
    /// WorkingDirectory, Hotkey, Resolve and SetIconLocation).
    /// </summary>
    [ComImport]
    [Guid("317EE249-F12E-11D2-B1E4-00C04F8EEB3E")]
    [TypeIdentifier]
    public interface IShellLinkDual2 : IShellLinkDual
    {
        [DispId(1610743808)]
        string Path
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743808)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743808)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        void _VtblGap1_4();

        [DispId(1610743814)]
        string Arguments
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743814)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743814)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        void _VtblGap2_2();

        /// <summary>
        /// Holds a Win32 show-window value, e.g. normal, minimized or maximized.
        /// </summary>
        [DispId(1610743818)]
        int ShowCommand
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743818)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743818)]
            [param: In]
            set;
        }

        void _VtblGap3_1();

        /// <summary>
        /// Returns the icon index; the icon's file path comes back in pbs.
        /// </summary>
        [DispId(1610743821)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int GetIconLocation([MarshalAs(UnmanagedType.BStr)] out string pbs);
        void _VtblGap4_1();
        [DispId(1610743823)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Save([In][MarshalAs(UnmanagedType.Struct), Optional] object vWhere);
    }
}

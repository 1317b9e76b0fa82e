/*
 * Declares a dispatch-only COM interface so managed code can drive an external application object:
 * members are reached through IDispatch by the DispId on each one, and property values travel as
 * object, that is as VARIANTs. Callers cast a COM object to this interface to use it.
 */
namespace WelviNor {
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ComImport with this Guid makes the runtime treat the interface as an existing COM interface
    /// rather than define a new one; InterfaceIsIDispatch routes every call through IDispatch, so
    /// the DispIds must match the server's.
    /// </summary>
    [ComImport]
    [Guid("20D4E8E2-0EC4-11D3-82C4-00104B468DE2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [DefaultMember("Application")]
    public interface IAspenModeler {
        /// <summary>
        /// DispId 0 is the dispatch default member, matching DefaultMember("Application").
        /// </summary>
        [DispId(0)]
        object Application { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] set; }
        [DispId(0x10005)]
        object Visible { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10005)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10005)] set; }
        [DispId(0x1000B)]
        object Simulation { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x1000B)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x1000B)] set; }
        [DispId(0x10011)]
        object processId { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10011)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10011)] set; }
        [DispId(0x10014)]
        object ActiveDocument { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10014)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10014)] set; }
        [DispId(0x10015)]
        object WorkingFolder { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10015)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10015)] set; }

        /// <summary>
        /// InternalCall marks these members as carried out by the runtime's COM interop rather than
        /// by managed code.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x10801)]
        void Quit();
        /// <summary>
        /// UnmanagedType.Struct marshals the argument and result as VARIANTs, so saveChanges can
        /// carry any VARIANT-compatible value.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x10805)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object CloseDocument([MarshalAs(UnmanagedType.Struct)] object saveChanges);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x10806)]
        void SaveDocument();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x10807)]
        void SaveDocumentAs([MarshalAs(UnmanagedType.Struct)] object vPathName, [MarshalAs(UnmanagedType.Struct)] object vReplace);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x1080D)]
        void ClearApplicationData();
    }
}

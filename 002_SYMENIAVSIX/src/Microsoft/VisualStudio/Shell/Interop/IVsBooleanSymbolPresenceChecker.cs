using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Shell.Interop
{
    /// <summary>
    /// COM interop declaration; the GUID and method order must match the native vtable because the
    /// interface derives from IUnknown.
    /// </summary>
    [ComImport]
    [Guid("416C706C-933E-4ACB-8D30-F02C28DD4874")]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVsBooleanSymbolPresenceChecker
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool HasChangedSince([In][Out][MarshalAs(UnmanagedType.IUnknown)] ref object versionObject);

        [MethodImpl(MethodImplOptions.InternalCall)]
        bool IsSymbolPresent([In][MarshalAs(UnmanagedType.LPWStr)] string symbol);
    }
}

using EnvDTE;
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VSLangProj140
{
    /// <summary>
    /// Embedded COM interop type; the GUID and DispIds must match the registered type library.
    /// </summary>
    [Guid("1C0A9223-DF8F-4D3D-A5FC-4D4B506706E7")]
    [TypeIdentifier]
    [ComImport]
    [DefaultMember("Item")]
    public interface AnalyzerReferences : IEnumerable
    {
        [DispId(1)]
        DTE DTE { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        
        [DispId(2)]
        object Parent { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(2)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        
        [DispId(3)]
        Project ContainingProject { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(3)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Add([In][MarshalAs(UnmanagedType.BStr)] string bstrPath);
        
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Remove([In][MarshalAs(UnmanagedType.BStr)] string bstrPath);
        
        /// <summary>
        /// DispId 1610743813 is the DISPID assigned to Count and must stay as declared.
        /// </summary>
        [DispId(1610743813)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743813)] get; }
        
        /// <summary>
        /// DispId 0 makes Item the default member, so automation indexers route through it.
        /// </summary>
        [DispId(0)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Item([In][MarshalAs(UnmanagedType.Struct)] object index);
        
        /// <summary>
        /// DispId -4 is DISPID_NEWENUM; the custom marshaler turns the .NET enumerator into an
        /// IEnumVARIANT for COM callers.
        /// </summary>
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        IEnumerator GetEnumerator();
    }
}

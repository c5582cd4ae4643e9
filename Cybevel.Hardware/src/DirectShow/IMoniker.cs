using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DirectShow
{
    /// <summary>
    /// COM interop declaration of IMoniker; the vtable is declared up to BindToStorage, in the
    /// native order (IPersist, IPersistStream, then IMoniker).
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("0000000F-0000-0000-C000-000000000046")]
    public interface IMoniker
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetClassID(out Guid pClassID);

        [MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        int IsDirty();

        [MethodImpl(MethodImplOptions.InternalCall)]
        void Load([In, MarshalAs(UnmanagedType.IUnknown)] object pStm);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void Save([In, MarshalAs(UnmanagedType.IUnknown)] object pStm, [In] int fClearDirty);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetSizeMax(out ulong pcbSize);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void BindToObject([In, MarshalAs(UnmanagedType.IUnknown)] object pbc, [In, MarshalAs(UnmanagedType.Interface)] IMoniker pmkToLeft, [In] ref Guid riidResult, [MarshalAs(UnmanagedType.IUnknown)] out object ppvResult);

        /// <summary>
        /// Binds to the storage of the object the moniker names, such as its property bag.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void RemoteBindToStorage([In, MarshalAs(UnmanagedType.IUnknown)] object pbc, [In, MarshalAs(UnmanagedType.Interface)] IMoniker pmkToLeft, [In] ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppvObj);
    }
}

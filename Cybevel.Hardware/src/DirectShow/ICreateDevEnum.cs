/*
 * COM interop declaration of the DirectShow system device enumerator. CreateClassEnumerator takes
 * a device category GUID and flags and returns an IEnumMoniker over that category's devices.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DirectShow
{
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("29840822-5B84-11D0-BD3B-00A0C911CE86")]
    public interface ICreateDevEnum
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void CreateClassEnumerator([In] ref Guid clsidDeviceClass, [MarshalAs(UnmanagedType.Interface)] out IEnumMoniker ppenumMoniker, [In] uint dwFlags);
    }

}

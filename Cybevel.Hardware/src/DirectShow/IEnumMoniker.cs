/*
 * COM interop view of the standard moniker enumerator. COM binds methods by declaration order, so
 * RemoteNext sits in the first slot after IUnknown.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DirectShow
{
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("00000102-0000-0000-C000-000000000046")]
    public interface IEnumMoniker
    {
        /// <summary>
        /// Hands back a single moniker in rgelt, with the number fetched reported through
        /// pceltFetched.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void RemoteNext([In] uint celt, [MarshalAs(UnmanagedType.Interface)] out IMoniker rgelt, out uint pceltFetched);
    }
}

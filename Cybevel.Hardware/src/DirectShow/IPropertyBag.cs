using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DirectShow
{
    /// <summary>
    /// COM interop declaration of IPropertyBag; only the first vtable slot (Read) is declared.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("55272A00-42CB-11CE-8135-00AA004BB851")]
    public interface IPropertyBag
    {
        /// <summary>
        /// Reads the named property into pVar.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void RemoteRead([In, MarshalAs(UnmanagedType.LPWStr)] string pszPropName, [MarshalAs(UnmanagedType.Struct)] out object pVar, [In, MarshalAs(UnmanagedType.IUnknown)] object pErrorLog, [In] uint varType, [In, MarshalAs(UnmanagedType.IUnknown)] object pUnkObj);
    }
}

/*
 * Declares the COM interop collection of those application entries: `Add` takes a whole entry
 * object, while `Remove` and `Item` key on the process image file name. Because it extends
 * `IEnumerable`, `foreach` works on it. `GetEnumerator` is bound to dispatch ID -4, the standard
 * COM enumeration member, and the framework's enumerator-to-IEnumVARIANT custom marshaler converts
 * its result.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    [TypeIdentifier]
    [Guid("644EFD52-CCF9-486C-97A2-39F352570B30")]
    [ComImport]
    public interface INetFwAuthorizedApplications : IEnumerable
    {
        [DispId(1)]
        int Count { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] get; }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        void Add([In, MarshalAs(UnmanagedType.Interface)] INetFwAuthorizedApplication app);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        void Remove([In, MarshalAs(UnmanagedType.BStr)] string imageFileName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        INetFwAuthorizedApplication Item([In, MarshalAs(UnmanagedType.BStr)] string imageFileName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        IEnumerator GetEnumerator();
    }
}

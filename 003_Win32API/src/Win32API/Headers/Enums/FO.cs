/*
 * Shell file operation codes, unsigned: move 1, copy 2, delete 3, rename 4; they are declared out
 * of numeric order, so match them by value, not by position.
 */
namespace Win32API.Headers.Shell32.Enumerations
{
    /// <summary>
    /// Each member is a single operation code, not a bit flag: MOVE | COPY yields 3, which is
    /// DELETE.
    /// </summary>
    public enum FO : uint
    {
        //
        // FO_SHFILEOP_DELETE
        // FO_DELETE
        //     https://docs.microsoft.com/en-us/windows/win32/api/shlobj_core/nf-shlobj_core-shfileoperationa
        //

        FO_DELETE   = 0x00000003,

        //
        // FO_SHFILEOP_MOVE
        // FO_MOVE
        //     https://docs.microsoft.com/en-us/windows/win32/api/shlobj_core/nf-shlobj_core-shfileoperationa
        //

        FO_MOVE     = 0x00000001,

        //
        // FO_SHFILEOP_COPY
        // FO_COPY
        //     https://docs.microsoft.com/en-us/windows/win32/api/shlobj_core/nf-shlobj_core-shfileoperationa
        //     

        FO_COPY     = 0x00000002,

        //
        // FO_SHFILEOP_RENAME
        // FO_RENAME
        //     https://docs.microsoft.com/en-us/windows/win32/api/shlobj_core/nf-shlobj_core-shfileoperationa
        //

        FO_RENAME   = 0x00000004,
    }
}

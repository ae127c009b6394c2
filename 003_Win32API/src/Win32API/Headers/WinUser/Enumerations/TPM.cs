/*
 * Bit flags for a popup-menu call, combined with bitwise OR. Each zero member is the default of
 * its group, so TPM_LEFTALIGN | TPM_TOPALIGN | TPM_HORIZONTAL equals 0 and cannot be detected by
 * masking; choose at most one nonzero value per group.
 */
namespace Win32API.Headers.WinUser.Enumerations
{
    public enum TPM : uint
    {
        TPM_RIGHTBUTTON = 0x0002U,

        /* horizontal alignment */
        TPM_LEFTALIGN = 0x0000U,
        TPM_CENTERALIGN = 0x0004U,
        TPM_RIGHTALIGN = 0x0008U,

        /* vertical alignment */
        TPM_TOPALIGN = 0x0000U,
        TPM_VCENTERALIGN = 0x0010U,
        TPM_BOTTOMALIGN = 0x0020U,

        /* return orientation */
        TPM_HORIZONTAL = 0x0000U,
        TPM_VERTICAL = 0x0040U,

        TPM_NONOTIFY = 0x0080U,
        TPM_RETURNCMD = 0x0100U,
        TPM_RECURSE = 0x0001U,

        TPM_HORPOSANIMATION = 0x0400U,
        TPM_HORNEGANIMATION = 0x0800U,
        TPM_VERPOSANIMATION = 0x1000U,
        TPM_VERNEGANIMATION = 0x2000U,
        TPM_NOANIMATION = 0x4000U,

        TPM_LAYOUTRTL = 0x8000U,
    }
}

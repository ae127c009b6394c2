/*
 * Stretch modes 1 to 4; MAXSTRETCHBLTMODE shares HALFTONE's value 4.
 */
namespace Win32API.Headers
{
    public enum STRECHMODE
    {
        BLACKONWHITE = 1,
        WHITEONBLACK = 2,
        COLORONCOLOR = 3,
        HALFTONE = 4,
        MAXSTRETCHBLTMODE = 4
    }
}

/*
 * Stand-in for shlwapi.dll's UNC and root path checks that CyClone's cyPath calls (Win32API.Modules.Shlwapi),
 * with Windows' rules on UTF-16 strings. "/" counts as a separator like "\", so "/" is a root.
 * Built by gcc into libshlwapi.so and mapped by SharedLib.dll.config.
 */
#include <stdint.h>

typedef int BOOL;
typedef uint16_t WCHAR;

static int separator(WCHAR c)
{
    return c == '\\' || c == '/';
}

/* Number of characters up to the next separator or the end. */
static int component(const WCHAR *s)
{
    int n = 0;
    while (s[n] && !separator(s[n]))
        n++;
    return n;
}

/* "\\server..." or "\\?\UNC\server..." */
BOOL PathIsUNCW(const WCHAR *path)
{
    if (!path || !separator(path[0]) || !separator(path[1]))
        return 0;
    if (path[2] == '?' && separator(path[3]))
        return (path[4] == 'U' || path[4] == 'u') && (path[5] == 'N' || path[5] == 'n') && (path[6] == 'C' || path[6] == 'c') && separator(path[7]);
    return 1;
}

/* "\\" or "\\server" */
BOOL PathIsUNCServerW(const WCHAR *path)
{
    if (!path || !separator(path[0]) || !separator(path[1]))
        return 0;
    const WCHAR *server = path + 2;
    return !server[component(server)];
}

/* "\\server\share" */
BOOL PathIsUNCServerShareW(const WCHAR *path)
{
    if (!path || !separator(path[0]) || !separator(path[1]))
        return 0;
    const WCHAR *server = path + 2;
    int n = component(server);
    if (n == 0 || !separator(server[n]))
        return 0;
    const WCHAR *share = server + n + 1;
    int m = component(share);
    return m > 0 && !share[m];
}

/* "\", "X:\", "\\server", "\\server\share" and "\\server\share\" */
BOOL PathIsRootW(const WCHAR *path)
{
    if (!path)
        return 0;
    if (separator(path[0]) && !path[1])
        return 1;
    if (path[0] && path[1] == ':' && separator(path[2]) && !path[3])
        return 1;
    if (separator(path[0]) && separator(path[1])) {
        const WCHAR *server = path + 2;
        int n = component(server);
        if (!server[n])
            return 1;
        const WCHAR *share = server + n + 1;
        int m = component(share);
        return !share[m] || (separator(share[m]) && !share[m + 1]);
    }
    return 0;
}

/*
 * Reads the ProductVersion property out of a Windows Installer package through msi.dll.
 * TryGetVersionInfo opens the database, runs a SELECT on the Property table and fetches the first
 * row. It then asks MsiRecordGetString for the value length, reads the value into a buffer of that
 * size and parses it as a Version. Each failing step goes through Win32.ThrowLastWin32Exception,
 * and the catch turns that into a false result unless throwOnError is set. Once the try block
 * starts, the finally block closes the database, view and record handles.
 */
namespace Win32API.Modules
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Text;

    [SuppressUnmanagedCodeSecurity]
    public static class Msi
    {
        /// <summary>
        /// No CharSet is given, so the path marshals as ANSI. Passing IntPtr.Zero for phPersist
        /// selects read-only mode in the MSI API.
        /// </summary>
        [DllImport("msi.dll", SetLastError = true)]
        public static extern UInt32 MsiOpenDatabase(
            String szDatabasePath, IntPtr phPersist, out Int32 phDatabase);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern Int32 MsiDatabaseOpenViewW(Int32 hDatabase,
            [MarshalAs(UnmanagedType.LPWStr)] String szQuery, out Int32 phView);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern Int32 MsiViewExecute(Int32 hView, Int32 hRecord);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern UInt32 MsiViewFetch(Int32 hView, out Int32 hRecord);

        /// <summary>
        /// pcchValueBuf goes in as the buffer size in characters and comes back as the value length
        /// without the terminating null.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern Int32 MsiRecordGetString(Int32 hRecord,
            Int32 iField, [Out] StringBuilder szValueBuf, ref Int32 pcchValueBuf);

        [DllImport("msi.dll", ExactSpelling = true)]
        public static extern Int32 MsiCreateRecord(UInt32 cParams);

        [DllImport("msi.dll", ExactSpelling = true)]
        public static extern UInt32 MsiCloseHandle(Int32 hAny);

        public static bool TryGetVersionInfo(string fileName,
                                             out Version version,
                                             bool throwOnError = false)
        {
            version = null;

            // A missing file returns false even when throwOnError is true, because no exception is
            // raised on that path.
            if (File.Exists(fileName))
            {
                String szQuery = "SELECT * FROM Property WHERE Property = 'ProductVersion'";
                // Handles start at zero so the finally block has a value to pass for any handle
                // that was never opened.
                Int32 hDatabase = 0, hView = 0, hRecord = 0;
                StringBuilder szVersion = new StringBuilder();

                try
                {
                    //  Open database
                    if (MsiOpenDatabase(fileName, IntPtr.Zero,
                                        out hDatabase) != Win32.ERROR_SUCCESS)
                    {
                        Win32.ThrowLastWin32Exception();
                    }
                    //  Create record
                    hRecord = MsiCreateRecord(1);
                    // MsiCreateRecord returns a zero handle on failure, which is why the result is
                    // compared against ERROR_SUCCESS (0).
                    if (hRecord == Win32.ERROR_SUCCESS)
                    {
                        Win32.ThrowLastWin32Exception();
                    }
                    //  Open view
                    if (MsiDatabaseOpenViewW(hDatabase, szQuery,
                                             out hView) != Win32.ERROR_SUCCESS)
                    {
                        Win32.ThrowLastWin32Exception();
                    }
                    //  Execute
                    if (MsiViewExecute(hView, hRecord) != Win32.ERROR_SUCCESS)
                    {
                        Win32.ThrowLastWin32Exception();
                    }
                    //  Fetch
                    MsiCloseHandle(hRecord);
                    // The parameter record is closed and reset before the fetch. The out value
                    // then replaces it, and the finally block doesn't close the old handle a
                    // second time.
                    hRecord = 0;
                    // A package with no ProductVersion row makes the fetch fail, which ends in
                    // false or a rethrow.
                    if (MsiViewFetch(hView, out hRecord) != Win32.ERROR_SUCCESS)
                    {
                        Win32.ThrowLastWin32Exception();
                    }
                    //  Get value length (expects ERROR_MORE_DATA)
                    Int32 cchValue = 0;
                    // With an empty buffer the call returns 234 (ERROR_MORE_DATA) and sets
                    // cchValue to the value length without the terminator. Field 2 is the Value
                    // column of the Property table. For 1.2.3 the length comes back as 5, then
                    // becomes 6 after the increment below.
                    if (MsiRecordGetString(hRecord, 2, new StringBuilder(""),
                                           ref cchValue) != 234)
                    {
                        Win32.ThrowLastWin32Exception();
                    }
                    //  Update length
                    cchValue += 1;
                    //  Reinstantiate string builder
                    szVersion = new StringBuilder(cchValue);
                    //  Get version
                    if (MsiRecordGetString(hRecord, 2, szVersion,
                                           ref cchValue) != Win32.ERROR_SUCCESS)
                    {
                        Win32.ThrowLastWin32Exception();
                    }
                }
                catch
                {
                    // The bare catch takes every exception, including the Win32Exception raised
                    // above. Without throwOnError, version stays null and false is returned.
                    if (throwOnError)
                    {
                        throw;
                    }
                    else
                    {
                        return false;
                    }
                }
                finally
                {
                    //  Close handles
                    MsiCloseHandle(hDatabase);
                    MsiCloseHandle(hView);
                    MsiCloseHandle(hRecord);
                }
                //  Try parse
                return Version.TryParse(szVersion.ToString(), out version);
            }

            return false;
        }
    }
}

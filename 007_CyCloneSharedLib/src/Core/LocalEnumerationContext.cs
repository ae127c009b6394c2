/*
 * Enumerates local or UNC paths through the Win32 FindFirstFile, FindNextFile and FindClose calls,
 * keeping the native search handle in SearchHandle between calls. FindFirstInfo must open the
 * search before FindNextInfo continues it, and Close or Dispose releases the handle.
 */
using System;
using Win32API.Modules;
using Win32API.Headers.Winbase.Structures;
using Win32API.Headers.Productinfo.Flags.Winnt;
using Win32API.Headers.Winerror.Flags;
using Win32API.Headers.Winbase.Flags.Structures;
using System.ComponentModel;
using System.Runtime.InteropServices;


namespace CyClone.Core
{
    #region LocalEnumerationContext
    public class LocalEnumerationContext : EnumContextBase
    {
        public LocalEnumerationContext(String fileName)
            : base(fileName)
        {

        }

        public IntPtr SearchHandle
        {
            get;
            protected set;
        }

        internal override bool FindFirst(ref WIN32_FIND_DATA findData)
        {
            if(IsOpen)
                throw new InvalidOperationException("Enumeration has already been started");
            // The \\?\ prefix hands the name to Win32 without path normalisation, which also lifts
            // the usual path length limit.
            this.SearchHandle = Kernel32.FindFirstFile(@"\\?\"+ SearchPathName, out findData);
            // An invalid handle with ERROR_FILE_NOT_FOUND means no matches and returns false. Any
            // other failure throws with the last Win32 error.
            if (SearchHandle == new IntPtr(-1) && Marshal.GetLastWin32Error() != Win32Exceptions.ERROR_FILE_NOT_FOUND)
                throw new Win32Exception();
            else if (SearchHandle == new IntPtr(-1))
                return false;
            else
                return true;
        }

        internal override bool FindNext(ref WIN32_FIND_DATA findData)
        {
            var success = Kernel32.FindNextFile(SearchHandle, out findData);
            int error = Marshal.GetLastWin32Error();
            // A false result with error 0 or 18 ends the enumeration by returning false, and other
            // codes throw.
            if (!success && error != 0 & error != 18) //18 == no more files
                throw new Win32Exception(error);
            return success;
        }

        public override void Close()
        {
            if (IsOpen)
            {
                if (!Kernel32.FindClose(SearchHandle))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                // Resetting to zero makes IsOpen false, so a repeated Close does nothing and
                // FindFirst may run again.
                this.SearchHandle = IntPtr.Zero;
            }
        }

        public override bool IsOpen
        {
            // Zero means never opened or already closed, and -1 is the invalid handle left by a
            // failed FindFirst.
            get { return SearchHandle != IntPtr.Zero && SearchHandle != new IntPtr(-1); }
        }


        public override IcyFileSystemInfo FindFirstInfo()
        {
            WIN32_FIND_DATA info = new WIN32_FIND_DATA();
            if (this.FindFirst(ref info))
                return this.ParseFindData(info);
            else
                return null;
        }

        public override IcyFileSystemInfo FindNextInfo()
        {
            WIN32_FIND_DATA info = new WIN32_FIND_DATA();
            if (this.FindNext(ref info))
                return this.ParseFindData(info);
            return null;
        }

        protected override void OnDispose(bool disposing)
        {
            if(disposing)
                this.Close();
        }
    }

    #endregion
}

/*
 * Stores a user name and password and, when UseCredentials is set, lets derived classes run code
 * under that account. ImpersonatedIdenity logs on lazily through LogonUser and caches the
 * resulting WindowsIdentity. Changing Username or Password clears that cache, so the next
 * impersonation logs on again. Derived classes call Impersonate, do their work, then hand the
 * returned context to Undo. FileServerSettings is a separate notifying holder of a user name and
 * password with no logon behaviour.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace SharedLib.Configuration
{
    [Serializable]
    public class CredentialsBase : PropertyChangedNotificator
    {
        string mstrUsername;
        string mstrPassword;
        bool useCredentials;



        public string Username
        {
            get { return mstrUsername; }
            set
            {
                mstrUsername = value;
                // Dropping the cached identity forces a fresh logon with the new name.
                idenity = null;
                RaisePropertyChanged("Username");
            }
        }

        public string Password
        {
            get { return mstrPassword; }
            set
            {
                mstrPassword = value;
                idenity = null;
                RaisePropertyChanged("Password");
            }
        }

        public bool UseCredentials
        {
            get
            {
                return useCredentials;
            }
            set
            {
                useCredentials = value;
                RaisePropertyChanged("UseCredentials");
            }
        }

        private WindowsIdentity idenity;
        private WindowsIdentity ImpersonatedIdenity
        {
            get
            {
                if (idenity == null)
                {
                    // Impersonate returns early when UseCredentials is false, so this throw is
                    // only reached if the property is read some other way.
                    if (!UseCredentials) { throw new Exception("No idenity specified for this mapping."); }
                    if (UseCredentials)
                    {

                        IntPtr handle = IntPtr.Zero;
                        // The domain is an empty string. LOGON32_LOGON_NEW_CREDENTIALS keeps the
                        // local identity and applies these credentials to outbound network access.
                        if (Win32API.Modules.AdvApi32.LogonUser(Username, "", Password, Win32API.Headers.Winbase.Defenitions.LOGON_TYPE.LOGON32_LOGON_NEW_CREDENTIALS, Win32API.Headers.Winbase.Defenitions.LOGON_PROVIDER.LOGON32_PROVIDER_WINNT50, out handle))
                        {
                            idenity = new WindowsIdentity(handle);
                        }
                        else
                        {
                            // The Win32 error code from the failed logon is attached as the inner
                            // exception.
                            throw new Exception("Could not create specified WindowsIdentity.", new Win32Exception(Marshal.GetLastWin32Error()));

                        }

                    }
                }
                return idenity;
            }
        }

        protected WindowsImpersonationContext Impersonate()
        {
            // Returns null when credentials are off; Undo accepts that null.
            if (!UseCredentials) { return null; }
            return ImpersonatedIdenity.Impersonate();
        }
        protected void Undo(WindowsImpersonationContext context)
        {
            // Does nothing when credentials are off or context is null, so Impersonate's result
            // can always be passed straight back here.
            if (UseCredentials && context != null)
            {
                context.Undo();
            }
        }
    }

    [Serializable]
    public class FileServerSettings : PropertyChangedNotificator
    {
        private string mstrUsername;
        private string mstrPassword;

        public string Username
        {
            get { return mstrUsername; }
            set { mstrUsername = value;
                RaisePropertyChanged("Username");
            }
        }
        public string Password
        {
            get { return mstrPassword; }
            set { mstrPassword = value;
                RaisePropertyChanged("Password");
            }
        }
    }
}

using System;

namespace IntegrationLib
{
    public enum LoginResult
    {
        Success,
        Error,
        InvalidCredentials,
    }

    [Serializable]
    public class AuthResult
    {
        public AuthResult(LoginResult result, object identity)
        {
            Result = result;
            Identity = identity;
        }

        public LoginResult Result { get; private set; }
        public object Identity { get; private set; }
    }
}

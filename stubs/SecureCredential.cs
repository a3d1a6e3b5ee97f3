// Stand-in for the maker's credential holder: keeps a secret such as an access token in a SecureString.
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Routines.Utils
{
    public sealed class SecureCredential
    {
        private readonly SecureString _secret = new SecureString();

        public SecureCredential(char[] secret)
        {
            foreach (var c in secret)
                _secret.AppendChar(c);
            _secret.MakeReadOnly();
        }

        /// <summary>
        /// The secret as plain text, for the moment it is sent
        /// </summary>
        public string ToInsecureString()
        {
            var pointer = Marshal.SecureStringToGlobalAllocUnicode(_secret);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}

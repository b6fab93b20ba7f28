/*
 * Builds and parses the credential string of HTTP Basic authentication: Encode joins user name and
 * password with a colon and Base64-encodes the UTF-8 bytes, and Decode reverses those steps.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace EvleTo.Authentication
{
    public static class BasicAuthenticationHelper
    {
        public static string Encode(string userName, string password)
        {
            var credentials = userName + ":" + password;
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(credentials));
        }

        public static void Decode(string credentials, out string userName, out string password)
        {
            byte[] credentialsByteArray;

            try
            {
                credentialsByteArray = Convert.FromBase64String(credentials);
            }
            catch
            {
                // Any Base64 failure, including a null input string, comes out as this exception
                // rather than a FormatException.
                throw new ArgumentNullException("Authorization", "Missing information");
            }

            string credentialsString =
              System.Text.Encoding.UTF8.GetString(credentialsByteArray, 0, credentialsByteArray.Length);

            // Only the first colon splits, so a password may contain colons but a user name may
            // not.
            string[] arCredentials =
                credentialsString.Split(new[] { ':' }, 2);

            if (arCredentials.Length != 2)
                throw new ArgumentNullException("Authorization", "Missing information");

            userName = arCredentials[0];
            password = arCredentials[1];
        }
    }
}

using System;
using System.Security.Cryptography;
using System.Text;

namespace Elretra.Pcmover.CloudAuthentication
{
    /// <summary>
    /// A PKCE (RFC 7636) pair: a random verifier, kept for the token request, and the challenge
    /// sent with the sign-in URL. "S256" hashes the verifier; "plain" sends it as it is.
    /// </summary>
    public class CodeChallenge
    {
        public string Verifier { get; }

        public string Challenge { get; }

        public CodeChallenge(string method)
        {
            var bytes = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            Verifier = Base64Url(bytes);
            if (method == "S256")
            {
                using (var sha = SHA256.Create())
                {
                    Challenge = Base64Url(sha.ComputeHash(Encoding.ASCII.GetBytes(Verifier)));
                }
            }
            else
            {
                Challenge = Verifier;
            }
        }

        /// <summary> Base64url without padding: 32 bytes give the 43 characters of a verifier. </summary>
        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}

/*
 * Hashes a password as the 64-byte SHA-512 digest of its UTF-8 bytes; equal strings always give
 * equal arrays.
 */
using System.Text;
using System.Security.Cryptography;

namespace JalroTo.MG.Helpers
{
	public static class PasswordHashCalculator
    {
        public static byte[] CalculatePasswordHash(string pwd)
        {
            using (SHA512 sha = SHA512.Create())
            {
                UTF8Encoding encoding = new UTF8Encoding();
                byte[] pwdBytes = encoding.GetBytes(pwd);
                return sha.ComputeHash(pwdBytes);
            }
        }
    }
}

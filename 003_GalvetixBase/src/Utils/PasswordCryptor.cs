/*
 * Hashes a password with a salt. The UTF-16 bytes of the password followed by the salt go through
 * SHA-512 twice, and the 64-byte digest becomes 128 uppercase hex characters. GetSalt draws 20
 * bytes from a cryptographic random generator and returns them as a 28-character Base64 string.
 * The same salt must be supplied again to reproduce the hash.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Galvetix.Base.Exceptions;

namespace Galvetix.Base.Utils
{
    public static class PasswordCryptor
    {
        public static string GetEncryptedPassword(string plainTextPassword, string salt)
        {
            var sha512 = new SHA512Managed();
            var encryptedPassword = string.Empty;

            var passwordByte = Encoding.Unicode.GetBytes(plainTextPassword + salt);
            var encryptedSalt = sha512.ComputeHash(sha512.ComputeHash(passwordByte));

            foreach (var singleByte in encryptedSalt)
            {
                // Each byte becomes two hex digits, so 10 gives "0A".
                encryptedPassword += string.Format("{0,2:X2}", singleByte);
            }

            return encryptedPassword;
        }

        public static string GetSalt()
        {
            byte[] byteSalt = new byte[20];
            var rngCryptoServiceProvider = new RNGCryptoServiceProvider();
            rngCryptoServiceProvider.GetBytes(byteSalt);
            string salt = Convert.ToBase64String(byteSalt);
            return salt;
        }
    }
}

/*
 * Checks and changes a single password kept in a file as a 32-byte PBKDF2-SHA256 hash followed by
 * its 32-byte salt. ChangePassword makes a fresh random salt, hashes the new password and
 * overwrites the file. Authenticate reads both parts back, rehashes the given password with the
 * stored salt and compares the results. ComparePasswords hashes two passwords with one throwaway
 * salt and compares them byte by byte. All paths use ComputeHash, and temporary arrays are cleared
 * afterwards.
 */
using Cybevel.Core.Logging;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Cybevel.Core.Security
{
    public class FilePasswordService : IPasswordService
    {
        private const int SALT_LENGTH = 32;
        private const int ITERATIONS = 10000;
        private const int HASH_LENGTH = 32;

        private readonly string path;
        private readonly ILoggingService loggingService;

        public FilePasswordService(string path, ILoggingService loggingService)
        {
            this.path = path;
            this.loggingService = loggingService;
        }

        public bool Authenticate(SecureString password)
        {

            byte[] passwordHash;
            byte[] storedHash = new byte[HASH_LENGTH];
            byte[] salt = new byte[SALT_LENGTH];

            byte[] allFileBytes = File.ReadAllBytes(path);
            // The hash is read first and the salt second, matching the order ChangePassword
            // writes. A file shorter than 64 bytes makes BlockCopy throw.
            Buffer.BlockCopy(allFileBytes, 0, storedHash, 0, HASH_LENGTH);
            Buffer.BlockCopy(allFileBytes, HASH_LENGTH, salt, 0, SALT_LENGTH);

            passwordHash = ComputeHash(password, salt);

            bool authenticated = passwordHash.SequenceEqual(storedHash);

            // Clear memory by overwriting with null bytes
            Array.Clear(passwordHash, 0, passwordHash.Length);
            Array.Clear(storedHash, 0, storedHash.Length);
            Array.Clear(salt, 0, salt.Length);
            Array.Clear(allFileBytes, 0, allFileBytes.Length);

            return authenticated;

        }

        public void ChangePassword(SecureString newPassword)
        {
            // A new salt on every change means the same password produces different file contents
            // each time.
            byte[] salt = new byte[SALT_LENGTH];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(salt);
            }

            var passwordHash = ComputeHash(newPassword, salt);

            // The hash comes before the salt because Authenticate reads them in that order.
            var allBytes = passwordHash.Concat(salt).ToArray();
            // Write the hash and salt to the file
            File.WriteAllBytes(path, allBytes);

            // Clear memory by overwriting with null bytes
            Array.Clear(passwordHash, 0, passwordHash.Length);
            Array.Clear(salt, 0, salt.Length);
        }

        private byte[] ComputeHash(SecureString password, byte[] salt)
        {
            var passwordPtr = Marshal.SecureStringToBSTR(password);
            // This value is the BSTR's byte count, so a 4-character password yields 8 bytes.
            int passwordLength = Marshal.ReadInt32(passwordPtr, -4);
            byte[] passwordBytes = new byte[passwordLength];
            var pinnedPasswordArray = GCHandle.Alloc(passwordBytes, GCHandleType.Pinned);

            // The raw UTF-16LE bytes of the password, not a text encoding chosen here, become the
            // PBKDF2 input.
            for (int i = 0; i < passwordLength; i++)
            {
                passwordBytes[i] = Marshal.ReadByte(passwordPtr, i);
            }

            byte[] result;
            using (var pbkdf2 = new Rfc2898DeriveBytes(passwordBytes, salt, ITERATIONS, HashAlgorithmName.SHA256))
            {
                result = pbkdf2.GetBytes(HASH_LENGTH);
            }

            Array.Clear(passwordBytes, 0, passwordBytes.Length);
            pinnedPasswordArray.Free();

            Marshal.ZeroFreeBSTR(passwordPtr);

            return result;
        }


        /// <summary>
        /// Returns true when both passwords are the same and false when not.
        /// </summary>
        /// <param name="password1"></param>
        /// <param name="password2"></param>
        /// <returns>true when both passwords are the same and false when not</returns>
        public bool ComparePasswords(SecureString password1, SecureString password2)
        {

            // The salt is shared by only the two hashes in this call and is never stored, so equal
            // passwords give equal hashes here.
            byte[] salt = new byte[SALT_LENGTH];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(salt);
            }

            byte[] hash1 = ComputeHash(password1, salt);
            byte[] hash2 = ComputeHash(password2, salt);    

            if(hash1.Length != hash2.Length)
            {
                return false;
            }

            // The loop returns false at the first differing byte and returns true only when all
            // HASH_LENGTH bytes match.
            for (int i = 0; i < hash1.Length; i++)
            {
                if (hash1[i] != hash2[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}

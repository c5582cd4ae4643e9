/*
 * Stores one username and password in a file encrypted with DPAPI, and reads them back. The
 * plaintext layout is the password's byte count, the password bytes, the username's byte count and
 * the UTF-16 username bytes, each count being a 4-byte int. This is protected in LocalMachine
 * scope with 37 fresh random entropy bytes, and the file holds the ciphertext followed by that
 * entropy. GetCredentialAsync splits off the trailing ENTROPY_LENGTH bytes, decrypts the rest and
 * parses the same layout. Buffers are pinned and cleared after use.
 */
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Cybevel.Core.Security
{
    public class FileCredentialService
    {

        private readonly string path;
        private const int ENTROPY_LENGTH = 37;
        public FileCredentialService(string path)
        {
            this.path = path;
        }

        public async Task ChangeCredentialAsync(NetworkCredential newCredential)
        {
            var passwordPtr = Marshal.SecureStringToBSTR(newCredential.SecurePassword);
            // The BSTR length prefix at offset -4 is the byte count without the terminator, so
            // password "abc" gives 6.
            int passwordLength = Marshal.ReadInt32(passwordPtr, -4);
            // For example, user "bob" and password "abc" give 6 + 4 + 6 + 4 = 20 bytes.
            var byteResult = new byte[newCredential.UserName.Length * sizeof(char) + sizeof(int) + passwordLength + sizeof(int)];

            GCHandle credentialHandle = GCHandle.Alloc(byteResult, GCHandleType.Pinned);

            Buffer.BlockCopy(BitConverter.GetBytes(passwordLength), 0, byteResult, 0, sizeof(int));
            for (int i = 0; i < passwordLength; i++)
            {
                byteResult[sizeof(int) + i] = Marshal.ReadByte(passwordPtr, i);
            }
            Buffer.BlockCopy(BitConverter.GetBytes(newCredential.UserName.Length * sizeof(char)), 0, byteResult, sizeof(int) + passwordLength, sizeof(int));
            Buffer.BlockCopy(Encoding.Unicode.GetBytes(newCredential.UserName), 0, byteResult, passwordLength + (sizeof(int) * 2), (newCredential.UserName.Length * sizeof(char)));

            var entropy = new byte[ENTROPY_LENGTH];
            GCHandle entropyHandle = GCHandle.Alloc(entropy, GCHandleType.Pinned);

            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(entropy);
            }

            // With LocalMachine scope, any account on this machine can decrypt the data when given
            // the same entropy, and that entropy is saved next to the ciphertext.
            byte[] encryptedBytes = ProtectedData.Protect(byteResult, entropy, DataProtectionScope.LocalMachine);

            GCHandle encryptedHandle = GCHandle.Alloc(encryptedBytes, GCHandleType.Pinned);

            Array.Clear(byteResult, 0, byteResult.Length);
            credentialHandle.Free();
            // Write the encrypted bytes to the file
            using (FileStream stream = File.Open(path, FileMode.Create))
            {
                await stream.WriteAsync(encryptedBytes, 0, encryptedBytes.Length);
                // The entropy must come after the ciphertext and be exactly ENTROPY_LENGTH bytes,
                // because GetCredentialAsync reads it from the end of the file.
                await stream.WriteAsync(entropy, 0, entropy.Length);
            }

            Array.Clear(entropy, 0, entropy.Length);
            entropyHandle.Free();
            Array.Clear(encryptedBytes, 0, encryptedBytes.Length);
            encryptedHandle.Free();
            // This zeroes and frees the unmanaged copy of the password made by SecureStringToBSTR.
            Marshal.ZeroFreeBSTR(passwordPtr);
        }

        /// <summary>
        /// Deleting when no file exists does nothing, and the method completes synchronously.
        /// </summary>
        public Task ClearCredential()
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            return Task.CompletedTask;
        }

        public async Task<NetworkCredential> GetCredentialAsync()
        {
            var bytes = new byte[4];
            int currentByteIndex;
            int stringLength;
            var securePassword = new System.Security.SecureString();

            using (FileStream stream = File.OpenRead(path))
            {
                // The ciphertext is everything except the trailing entropy. A file shorter than
                // ENTROPY_LENGTH gives a negative size, and the allocation then throws.
                var encryptedBytes = new byte[stream.Length - ENTROPY_LENGTH];
                var entropyBytes = new byte[ENTROPY_LENGTH];
                var encryptedHandle = GCHandle.Alloc(encryptedBytes, GCHandleType.Pinned);
                var entropyHandle = GCHandle.Alloc(entropyBytes, GCHandleType.Pinned);
                await stream.ReadAsync(encryptedBytes, 0, encryptedBytes.Length);
                await stream.ReadAsync(entropyBytes, 0, entropyBytes.Length);
                var nonEncryptedBytes = ProtectedData.Unprotect(encryptedBytes, entropyBytes, DataProtectionScope.LocalMachine);
                GCHandle nonEncryptedHandle = GCHandle.Alloc(nonEncryptedBytes, GCHandleType.Pinned);

                Array.Clear(entropyBytes, 0, entropyBytes.Length);
                entropyHandle.Free();
                Array.Clear(encryptedBytes, 0, encryptedBytes.Length);
                encryptedHandle.Free();
                nonEncryptedHandle.Free();

                Buffer.BlockCopy(nonEncryptedBytes, 0, bytes, 0, sizeof(int));
                currentByteIndex = sizeof(int);
                // The first int is the password's byte count, not its character count.
                stringLength = BitConverter.ToInt32(bytes, 0);
                Array.Clear(bytes, 0, sizeof(int));

                // Each step reads two bytes as one char, so a 6-byte password gives 3 characters.
                for (var i = 0; i < stringLength; i += sizeof(char))
                {
                    securePassword.AppendChar(BitConverter.ToChar(nonEncryptedBytes, sizeof(int) + i));
                }
                currentByteIndex += stringLength;
                // The username's byte count sits right after the password bytes, at offset 4 plus
                // the password length.
                Buffer.BlockCopy(nonEncryptedBytes, currentByteIndex, bytes, 0, sizeof(int));
                currentByteIndex += sizeof(int);
                stringLength = BitConverter.ToInt32(bytes, 0);

                Array.Clear(bytes, 0, sizeof(int));
                bytes = new byte[stringLength];

                Buffer.BlockCopy(nonEncryptedBytes, currentByteIndex, bytes, 0, stringLength);

                // The username is decoded as UTF-16, matching the Encoding.Unicode used when
                // writing.
                string username = Encoding.Unicode.GetString(bytes);

                Array.Clear(bytes, 0, bytes.Length);
                stringLength = -1;
                currentByteIndex = -1;
                securePassword.MakeReadOnly();


                return new NetworkCredential(username, securePassword);
            }

        }

    }
}

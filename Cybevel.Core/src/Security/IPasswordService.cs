using System.Security;

namespace Cybevel.Core.Security
{
    /// <summary>
    /// Provides password management functions.
    /// </summary>
    public interface IPasswordService
    {
        /// <summary>
        /// Authenticates a password attempt.
        /// </summary>
        /// <param name="password">The attempted password.</param>
        /// <returns>Whether the authentication attempt was successful.</returns>
        public bool Authenticate(SecureString password);

        /// <summary>
        /// Change the password.
        /// </summary>
        /// <param name="newPassword">The new password.</param>
        public void ChangePassword(SecureString newPassword);

        /// <summary>
        /// Compare passwords.
        /// </summary>
        public bool ComparePasswords(SecureString password1, SecureString password2);
    }
}

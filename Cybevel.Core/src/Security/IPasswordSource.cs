using SecureString = System.Security.SecureString;

namespace Cybevel.Core.Security
{
    /// <summary>
    /// Provides a way to look up passwords in a secure way.
    /// </summary>
    /// <remarks>
    /// <i>Is this the best way to allow different components of the system to have passwords, or
    /// are prompts to always require it any better?</i>
    /// </remarks>
    public interface IPasswordSource
    {
        /// <summary>
        /// Get a password with a specific tag.
        /// </summary>
        /// <remarks>
        /// If the password has not been set before and the password service does not have a fallback source,
        /// this does what <see cref="Authenticate"/> does when <see cref="authenticationChallenge"/>
        /// is not set.
        /// </remarks>
        /// <returns>The password.</returns>
        /// <exception cref="UnauthorizedAccessException">
        /// Failed to authenticate with a password.
        /// </exception>
        public SecureString GetPassword(string tag = null);

        /// <summary>
        /// Clear the stored password with a specific tag.
        /// </summary>
        public void ClearPassword(string tag = null);
    }
}

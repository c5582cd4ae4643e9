namespace Cybevel.Core.Security
{
    /// <summary>
    /// Handles tokens from events like the SASS OAuth2.0 login API.
    /// </summary>
    public interface ITokenHandler
    {
        /// <summary>
        /// Handles token.
        /// </summary>
        public void HandleToken(string token);
    }
}

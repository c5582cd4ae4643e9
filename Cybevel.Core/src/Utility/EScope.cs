namespace Cybevel.Core.Utility
{
    /// <summary>
    /// Specifies the save target scope.
    /// </summary>
    public enum EScope
    {
        /// <summary>
        /// Application is the default value, 0, so an unset scope targets the application.
        /// </summary>
        Application,
        User
    }
}

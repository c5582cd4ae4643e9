namespace Cybevel.Core.Logging
{
    /// <summary>
    /// Declared from Debug to Error. Debug is the default value, 0.
    /// </summary>
    public enum ELogLevel
    {
        Debug, Info, Warning, Error
    }

    /// <summary>
    /// Text forms of <see cref="ELogLevel"/>.
    /// </summary>
    public static class ELogLevelExtensions
    {
        /// <summary>
        /// Gets the upper-case name of the level, as a log line shows it.
        /// </summary>
        public static string ToDisplayString(this ELogLevel level)
        {
            return level.ToString().ToUpperInvariant();
        }
    }
}

namespace Cybevel.Core.Logging
{
    /// <summary>
    /// Declared from Debug to Error. Debug is the default value, 0.
    /// </summary>
    public enum ELogLevel
    {
        Debug, Info, Warning, Error
    }
}

namespace Cybevel.Core.Theming
{
    /// <summary>
    /// SameAsOS is the default value, 0, so an unset theme follows the operating system.
    /// </summary>
    public enum EApplicationTheme
    {
        SameAsOS, // Also known as auto mode.
        Light,
        Dark
    }
}

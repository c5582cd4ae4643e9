/*
 * Severity levels that INotificationService.NotifyAsync takes, from Regular up to Error.
 */
namespace Cybevel.Core.Presentation
{
    public enum ENotificationLevel
    {
        Regular, Info, Warning, Error
    }
}

/*
 * Gets and sets the application theme, and lets observers subscribe through Cybevel.Core's own
 * IObservable.
 */
namespace Cybevel.Core.Theming
{
    public interface IThemeService : IObservable<EApplicationTheme>
    {
        void SetApplicationTheme(EApplicationTheme theme);
        EApplicationTheme GetApplicationTheme();
    }
}

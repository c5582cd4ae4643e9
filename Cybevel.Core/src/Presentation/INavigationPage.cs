namespace Cybevel.Core.Presentation
{
    /// <summary>
    /// A view model costumized to be navigated by the application.
    /// </summary>
    public interface INavigationPage
    {
        /// <summary>
        /// The method will be called as a part of the navigation process.
        /// The custom logic to be applied upon navigation should be written here.
        /// </summary>
        public void HandleNavigatingFrom();

        /// <summary>
        /// The method will be called as a part of the navigation process.
        /// The custom logic to be applied upon navigation should be written here.
        /// </summary>
        public void HandleNavigatingTo();
    }
}

using System.Collections.Generic;
using System.Windows.Controls;

namespace Cybevel.Core.Presentation
{
    /// <summary>
    /// A reference structure for implementing a complex navigation tree system, mapping presenters to
    /// data-bound view models, and navigation tags.
    /// </summary>
    public interface IPresenterMap<T> where T : Control
    {
        /// <summary>
        /// Add a presenter along with the corresponding navigation tag for reference.
        /// </summary>
        /// <param name="presenter">The target presenter to map to.</param>
        /// <param name="tag">The corresponding tag of the presenter.</param>
        public void Add(IPresenter<T> presenter, string tag = "default");

        /// <summary>
        /// Returns the corresponding presenter of the given tag.
        /// </summary>
        /// <param name="tag">The tag of the presenter.</param>
        /// <returns>The presenter of the given tag.</param> 
        public IPresenter<T> GetPresenter(string tag = "default");

        /// <summary>
        /// Returns the corresponding tag of the given presenter.
        /// </summary>
        /// <param name="presenter">The presenter of the target tag.</param>
        /// <returns>The presenter tag of the presenter.</param> 
        public string GetPresenterTag(IPresenter<T> presenter);

        /// <summary>
        /// Returns the list of all the presenter tags in this map.
        /// </summary>
        /// <returns>The list of tags of all the presenters.</param> 
        public List<string> GetTags();

        /// <summary>
        /// Returns the corresponding tag of the "RootPresenter" of this application.
        /// </summary>
        /// <returns>The tag of the 'Root Navigation Host'.</param> 
        public string GetRootPresenterTag();
    }
}

/*
 * Keeps an ordered list of presenters, each under a string tag, and looks them up in either
 * direction by a linear scan. Tags are not checked for uniqueness, so a repeated tag or presenter
 * resolves to its first entry, while GetTags lists every entry including repeats. The root tag is
 * only stored and returned, and nothing checks that a presenter is registered under it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace Cybevel.Core.Presentation
{
    internal class TagPresenterPair<T> where T : Control
    {
        public TagPresenterPair(IPresenter<T> presenter, string tag)
        {
            Presenter = presenter;
            Tag = tag;
        }

        public string Tag { get; private set; }
        public IPresenter<T> Presenter { get; private set; }
    }

    public class PresenterMap<T> : IPresenterMap<T>
        where T : Control
    {
        public PresenterMap(string rootPresenter = "default")
        {
            this.tagsAndPresenters = new List<TagPresenterPair<T>>();
            this.rootPresenter = rootPresenter;
        }

        public void Add(IPresenter<T> presenter, string tag = "default")
        {
            tagsAndPresenters.Add(new TagPresenterPair<T>(presenter, tag));
        }

        public IPresenter<T> GetPresenter(string tag = "default")
        {
            // A missing tag throws rather than returning null, so a returned presenter is never
            // null unless null itself was added.
            var entry = tagsAndPresenters.FirstOrDefault(pair => pair.Tag == tag);

            if (entry == null)
            {
                throw new System.ArgumentException($"Presenter map does not contain a presenter with the tag \"{tag}\".");
            }

            return entry.Presenter;
        }

        public string GetPresenterTag(IPresenter<T> presenter)
        {
            // Presenters are matched by reference, since == on an interface type compares
            // references.
            var entry = tagsAndPresenters.FirstOrDefault(pair => pair.Presenter == presenter);

            if (entry == null)
            {
                throw new System.ArgumentException("Presenter map does not contain an entry for the specified presenter.");
            }

            return entry.Tag;
        }

        public string GetRootPresenterTag()
        {
            return rootPresenter;
        }

        public List<string> GetTags()
        {
            return tagsAndPresenters.Select(pair => pair.Tag).ToList();
        }

        private readonly List<TagPresenterPair<T>> tagsAndPresenters;
        private readonly string rootPresenter;
    }
}

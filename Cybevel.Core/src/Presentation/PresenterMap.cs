using System.Collections.Generic;
using System.Linq;

namespace Cybevel.Core.Presentation
{
    /// <summary>
    /// プレゼンターをマップ上で管理するためのクラス。
    /// </summary>
    public class PresenterMap : IPresenterMap
    {
        /// <summary>
        /// タグとプレゼンターのペアのリスト。
        /// </summary>
        private List<TagPresenterPair> tagsAndPresenters;

        /// <summary>
        /// 最上段のプレゼンターのタグ
        /// </summary>
        private string rootPresenter = null;

        /// <summary>
        /// PresenterMapのデフォルトコンストラクタ
        /// </summary>
        /// <param name="rootPresenter"> 最上段のプレゼンターのタグ名。</param>
        public PresenterMap(string rootPresenter = "default")
        {
            // Entries are kept in insertion order so lookups return the first match when a tag or
            // presenter was added more than once.
            tagsAndPresenters = new List<TagPresenterPair>();
            // The root tag is never checked against the added entries; a tag that is never added
            // makes the tree walk in the navigation service throw.
            this.rootPresenter = rootPresenter;
        }

        /// <summary>
        /// プレゼンターすなわちインターフェースIPresenterの派生クラスのインスタンスと、それを識別するためのタグをペアにする。
        /// </summary>
        /// <param name="presenter"> IPresenterの派生クラス </param>
        /// <param name="tag">IPresenterを識別するためのタグ</param>
        public void Add(IPresenter presenter, string tag = "default")
        {
            // Duplicate tags are accepted here, but GetPresenter only ever returns the earliest
            // entry with that tag.
            tagsAndPresenters.Add(new TagPresenterPair(presenter, tag));
        }

        /// <summary>
        /// プレゼンターをタグ文字列で検索し、見つかれば返す。
        /// </summary>
        /// <param name="tag"></param>
        /// <returns> 見つかったプレゼンター。IPresenterを返すのがポイント。</returns>
        public IPresenter GetPresenter(string tag = "default")
        {
            // Tags are compared with ordinal string equality, so "Main" and "main" are different
            // presenters.
            var wantedEntry = tagsAndPresenters.FirstOrDefault(pair => pair.Tag == tag);

            if (wantedEntry == null)
            {
                throw new System.ArgumentException($"Presenter map does not contain a presenter with the tag \"{tag}\".");
            }

            return wantedEntry.Presenter;
        }

        /// <summary>
        /// プレゼンターを渡して、それと対になっているタグ文字列が見つかれば返す。
        /// 値型のTagプロパティを取得する用途で使う。
        /// </summary>
        /// <param name="presenter">プレゼンター</param>
        /// <returns>プレゼンターの対のタグ文字列</returns>
        public string GetPresenterTag(IPresenter presenter)
        {
            // Presenters are matched by reference, since IPresenter has no equality override.
            var wantedEntry = tagsAndPresenters.FirstOrDefault(pair => pair.Presenter == presenter);

            if (wantedEntry == null)
            {
                throw new System.ArgumentException("Presenter map does not contain an entry for the specified presenter.");
            }

            return wantedEntry.Tag;
        }

        /// <summary>
        /// 最上段のプレゼンターのタグ文字列を返す。
        /// </summary>
        /// <returns>最上段のプレゼンターのタグ名</returns>
        public string GetRootPresenterTag()
        {
            return rootPresenter;
        }

        /// <summary>
        /// マップ上にある全てのプレゼンターのタグ文字列の一覧を返す。
        /// </summary>
        /// <returns>全てのプレゼンターのタグ名一覧</returns>
        public List<string> GetTags()
        {
            // The same tag appears twice in this list if it was added twice, which makes the
            // navigation service constructor throw on the duplicate key.
            return tagsAndPresenters.Select(pair => pair.Tag).ToList();
        }
    }
}

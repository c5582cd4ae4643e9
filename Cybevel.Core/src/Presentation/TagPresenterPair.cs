/*
 * Pairs a presenter with its tag string, both set only in the constructor; PresenterMap keeps
 * these pairs in a list and searches them by either field.
 */
namespace Cybevel.Core.Presentation
{
    /// <summary>
    /// インターフェースIPresenterの派生クラスと、文字列を対にして管理します。
    /// </summary>
    internal class TagPresenterPair
    {
        public TagPresenterPair(IPresenter presenter, string tag)
        {
            Presenter = presenter;
            Tag = tag;
        }

        /// <summary>
        /// プレゼンターを識別するためのタグ
        /// </summary>
        public string Tag { get; private set; }

        /// <summary>
        /// プレゼンター
        /// </summary>
        public IPresenter Presenter { get; private set; }
    }
}

using System.Windows.Controls;

namespace Cybevel.Core.Presentation
{
    /// <summary>
    /// プレゼンターのインターフェース。プレゼンターはこのインターフェースを実装して定義することができる。
    /// </summary>
    public interface IPresenter
    {
        /// <summary>
        /// 現在表示中のPageのプロパティ
        /// </summary>
        Page CurrentPage { get; }

        /// <summary>
        /// ページを表示する
        /// </summary>
        /// <param name="page">表示したいページ</param>
        void Present(Page page);

        /// <summary>
        /// ナビゲーション履歴にある１つ前のページに戻る
        /// </summary>
        /// <param name="previousPage">遷移先のページを指定する</param>
        void GoBack(Page previousPage);
    }
}

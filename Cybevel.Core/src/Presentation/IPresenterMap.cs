using System.Collections.Generic;

namespace Cybevel.Core.Presentation
{
    /// <summary>
    /// プレゼンターを管理するマップが実装するインターフェース。
    /// </summary>
    public interface IPresenterMap
    {
        /// <summary>
        /// プレゼンターすなわちインターフェースIPresenterの派生クラスのインスタンスと、それを識別するためのタグをペアにする。
        /// </summary>
        /// <param name="presenter"> IPresenterの派生クラス </param>
        /// <param name="tag">IPresenterを識別するためのタグ</param>
        void Add(IPresenter presenter, string tag = "default");

        /// <summary>
        /// プレゼンターをタグ文字列で検索し、見つかれば返す。
        /// </summary>
        /// <param name="tag">タグ文字列</param>
        /// <returns> 見つかったプレゼンター。IPresenterを返すのがポイント。</returns>
        IPresenter GetPresenter(string tag = "default");

        /// <summary>
        /// プレゼンターを渡して、それと対になっているタグ文字列が見つかれば返す。
        /// 値型のTagプロパティを取得する用途で使う。
        /// </summary>
        /// <param name="presenter">プレゼンター</param>
        /// <returns>プレゼンターの対のタグ文字列</returns>
        string GetPresenterTag(IPresenter presenter);

        /// <summary>
        /// マップ上にある全てのプレゼンターのタグ文字列の一覧を返す。
        /// </summary>
        /// <returns></returns>
        List<string> GetTags();

        /// <summary>
        /// 最上段のプレゼンターのタグ文字列を返す。
        /// </summary>
        /// <returns>最上段のプレゼンターのタグ名</returns>
        string GetRootPresenterTag();
    }
}

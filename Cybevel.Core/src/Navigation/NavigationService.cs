/*
 * Drives page navigation across a tree of presenters, each identified by a string tag and owning
 * its own history stack of view model instances. A navigation pushes onto or pops that stack, asks
 * navigationMap for the Page of the view model it lands on, hands that page to the tagged
 * presenter, and then sends NavigatedMessage. When the presenter can be reached from the root by
 * following pages that are themselves presenters, the outgoing and incoming view models and pages
 * are notified, recursively into nested presenters. Stacks exist only for tags the presenter map
 * returns at construction, so any other tag makes the dictionary indexer throw
 * KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Cybevel.Core.Messages;
using Cybevel.Core.Presentation;
using Cybevel.Core.ViewModel;
using CommunityToolkit.Mvvm.Messaging;
using System.Linq;

namespace Cybevel.Core.Navigation
{
    /// <summary>
    /// ナビゲーションサービスの具象クラス。
    /// </summary>
    public class NavigationService
    {
        /// <summary>
        /// ビューモデルの型から対応するビューのインスタンスを検索するためのマップ
        /// </summary>
        private INavigationMap navigationMap;

        /// <summary>
        /// プレゼンターを管理するマップ。
        /// </summary>
        private IPresenterMap presenterMap;

        /// <summary>
        /// プレゼンターのタグ文字列からそのプレゼンターのナビゲーション履歴（ビューモデル型のスタック）を検索するためのマップ
        /// </summary>
        private Dictionary<string, Stack<IViewModel>> tagToHistoryMap;
        #region Constructor

        /// <summary>
        /// ナビゲーションサービスのコンストラクタ
        /// </summary>
        /// <param name="navigationMap"></param>
        /// <param name="presenterMap"></param>
        public NavigationService(INavigationMap navigationMap, IPresenterMap presenterMap)
        {
            this.navigationMap = navigationMap;
            this.presenterMap = presenterMap;

            tagToHistoryMap = new Dictionary<string, Stack<IViewModel>>();
            // Only the tags returned at this point get a history stack, and every member below
            // indexes tagToHistoryMap directly.
            foreach (var tag in this.presenterMap.GetTags())
            {
                tagToHistoryMap.Add(tag, new Stack<IViewModel>());
            }
        }
        #endregion

        #region Member Functions
        /// <summary>
        /// 指定したプレゼンターが、前に戻れる状態かどうかを、履歴に入ったエントリの数で判定する。
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public bool CanGoBack(string tag = "default")
        {
            return tagToHistoryMap[tag].Count >= 2; //履歴に最低でも2つのエントリが必要であれば戻ることができる。現在表示している画面は履歴の先頭にあるので、
                                                    //履歴の2番めが表示されることになるからだ。一つしかない場合はデータソースが空と判断する。
        }

        /// <summary>
        /// プレゼンターが、ナビゲーション履歴の１つ前のページに戻る場合の処理。
        /// </summary>
        /// <param name="tag">対象のプレゼンターのタグ</param>
        public void GoBack(string tag = "default")
        {
            if (tagToHistoryMap[tag].Count < 2)
            {
                throw new InvalidOperationException("Can not navigate backwards. Navigation history is empty.");
            }

            // Tree membership is checked once, before the presenter changes its page, and both
            // signals reuse that answer.
            bool presenterIsInNavigationTree = CheckPresenterIsInNavigationTree(tag);
            if (presenterIsInNavigationTree)
            {
                SignalNavigating(tag, false, false); // 現在表示中のページで、画面遷移を離れようとしていることを伝える。
            }

            tagToHistoryMap[tag].Pop(); //ナビゲーション履歴のスタックから、先頭、すなわち現在遷移中もとのページを表すビューモデルインスタンスを削除する。

            IViewModel previousViewModel = tagToHistoryMap[tag].Peek(); // 戻った先のページのインスタンス（ビューモデル）をナビゲーション履歴のスタックから取り出す。
            Page previousPage = navigationMap.GetPage(previousViewModel); // ビューモデルのインスタンスに対応づけられたPageのインスタンスをマップから取り出す。

            presenterMap.GetPresenter(tag).GoBack(previousPage); // プレゼンターをマップから検索して前に戻る処理を指示し、

            if (presenterIsInNavigationTree)
            {
                // Unlike forward navigation, this runs after the presenter has shown the page.
                SignalNavigating(tag, true, false); // 戻った先のページで、画面遷移しようとしていることを伝える。
            }

            // Sent even when no signals were raised, so listeners also hear about navigation in
            // presenters outside the tree.
            WeakReferenceMessenger.Default.Send(new NavigatedMessage(previousViewModel, tag));
        }

        /// <summary>
        /// コンポーネント開発者がこのメソッドを使って画面遷移を行う。
        /// </summary>
        /// <typeparam name="T"> 遷移先に表示したいページのビューモデルの型名を指定する</typeparam>
        /// <param name="tag"> 遷移を、どのプレゼンターで扱えばよいかを指定する。プレゼンターをあらかじめマップに登録しておく必要がある。</param>
        public void NavigateTo<T>(string tag = "default") where T : IViewModel
        {
            // Resolves the single instance stored in navigationMap for T. Repeated navigation to T
            // therefore pushes that same view model again and shows the same page.
            InternalNavigateTo(navigationMap.GetViewModel<T>(), tag, true);
        }
        /// <summary>
        /// ビューモデルのインスタンスを直接渡して画面遷移を行う。通常これは使わない。
        /// </summary>
        /// <param name="viewModel">遷移先に表示するページに結び付けられたビューモデル</param>
        /// <param name="tag"> 遷移を、どのプレゼンターで扱えばよいかを指定する。プレゼンターをあらかじめマップに登録しておく必要がある。</param>
        public void NavigateTo(IViewModel viewModel, string tag = "default")
        {
            InternalNavigateTo(viewModel, tag, true);
        }

        /// <summary>
        /// この処理により、遷移先のページのビューモデルのインスタンスが投げられ、ビューを遷移する。
        /// その際、全プレゼンターが共通で持つ遷移先を調べるためのマップから、UI框体側のページのインスタンスを探し、
        /// それをプレゼンターに渡すことで、目的のクラスに対応づけられたページが表示される。
        /// </summary>
        /// <param name="destination"> 遷移先のビューの型 </param>
        /// <param name="tag"> 遷移先を決めるためのプレゼンターの文字列による識別子 </param>
        /// <param name="isForwardNavigation"> 前方向への遷移の場合はtrue </param>
        private void InternalNavigateTo(IViewModel destination, string tag, bool isForwardNavigation)
        {
            bool presenterIsInNavigationTree = CheckPresenterIsInNavigationTree(tag);
            if (presenterIsInNavigationTree)
            {
                SignalNavigating(tag, false, isForwardNavigation); // 現在表示中のページで、画面遷移を離れようとしていることを伝える。
            }

            // The push happens before the presenter shows the page, so the second signal reaches
            // destination while the presenter is still displaying the old page.
            tagToHistoryMap[tag].Push(destination);

            if (presenterIsInNavigationTree)
            {
                SignalNavigating(tag, true, isForwardNavigation); // 新しいページで、画面遷移しようとしていることを伝える。
            }

            presenterMap.GetPresenter(tag).Present(navigationMap.GetPage(destination)); // プレゼンターに表示させるページを渡す。

            WeakReferenceMessenger.Default.Send(new NavigatedMessage(destination, tag)); // 遷移済みであることをメッセンジャーで伝える。

        }

        /// <summary>
        /// ビューモデルに、新しいのへの遷移に伴いモデルが保持するデータを隠すように伝えたり、データをロードするように伝える。
        /// </summary>
        /// <param name="tag">プレゼンターのタグ名</param>
        /// <param name="navigatingTo">対象が遷移先の場合はtrue、遷移元の場合はfalse</param>
        /// <param name="isForwardNavigation">前方向への遷移の場合はtrue、戻る場合はfalse</param>
        private void SignalNavigating(string tag, bool navigatingTo, bool isForwardNavigation)
        {
            // An empty stack, as on a presenter's first navigation, means there is no current
            // page, so nothing is signalled.
            if (tagToHistoryMap[tag].Any())
            {
                IViewModel viewModel = tagToHistoryMap[tag].Peek();
                Page page = navigationMap.GetPage(viewModel);

                IPresenter innerPresenter = page as IPresenter;
                INavigationPage navigationPage = page as INavigationPage;

                if (navigatingTo) //遷移先であること
                {
                    // The returned task is discarded. The handler is therefore not awaited, this
                    // method returns before it finishes, and any exception it throws is not
                    // observed here.
                    _ = viewModel.HandleNavigatingToAsync(isForwardNavigation);

                    if (!(navigationPage is null))
                    { 
                     navigationPage.HandleNavigatingTo();
                    }
                }

                // The nested presenter is signalled between the two handler blocks. On arrival the
                // outer page is told first and the inner one second; on departure the inner page
                // is told first, then the outer.
                if (innerPresenter != null)
                {
                    SignalNavigating(presenterMap.GetPresenterTag(innerPresenter), navigatingTo, isForwardNavigation); // 遷移先もしくは遷移元を奥へ掘り下げて伝える。
                }

                if (!navigatingTo) //遷移元であること
                {
                    _ = viewModel.HandleNavigatingFromAsync(isForwardNavigation);

                    if (!(navigationPage is null))
                    { navigationPage.HandleNavigatingFrom(); }
                }
            }
        }

        /// <summary>
        /// プレゼンターのタグ名を検査して、画面遷移ツリーの中にそのプレゼンターが存在するかを判定する。
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        private bool CheckPresenterIsInNavigationTree(string tag)
        {
            return CheckPresenterIsInNavigationTreeRecursive(tag, presenterMap.GetRootPresenterTag()); // 一番外側のプレゼンターから内向きに調べていく。
        }

        /// <summary>
        /// エントルトツリーの内部に当該プレゼンターがあるかどうかを再帰で調べる。
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="currentCheckingTag"></param>
        /// <returns></returns>
        private bool CheckPresenterIsInNavigationTreeRecursive(string tag, string currentCheckingTag)
        {
            if (tag == currentCheckingTag)
            { // 見つかったら　→ ナビゲーションツリー上にあるということ。
                return true;
            }

            // Only the chain of currently shown pages is followed, one presenter per level. For
            // example, if the root shows page A, which is the presenter tagged "inner", checking
            // "inner" first fails against the root tag, then recurses with "inner" and returns
            // true. A presenter inside a page that is not displayed is treated as outside the
            // tree.
            IPresenter innerPresenter = presenterMap.GetPresenter(currentCheckingTag).CurrentPage as IPresenter;
            if (innerPresenter != null)
            {
                return CheckPresenterIsInNavigationTreeRecursive(tag, presenterMap.GetPresenterTag(innerPresenter));
                    }

            //見つからなかったら　→ ナビゲーションツリー上にはない。
            return false;
        }
        #endregion
    }
}

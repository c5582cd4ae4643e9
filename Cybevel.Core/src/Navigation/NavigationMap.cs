/*
 * Keeps a dictionary from view-model instances to pages, setting each page's DataContext to its
 * view model when the pair is added. Lookups go either by instance through the dictionary or by
 * exact runtime type through a linear scan of the keys. Every failed lookup throws
 * ArgumentException rather than returning null, so a view model must be added before any lookup
 * that names it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Cybevel.Core.ViewModel;

namespace Cybevel.Core.Navigation
{
    /// <summary>
    /// 指定したビューモデルのインスタンスに、指定したPageクラスを対応付けて管理するクラス。
    /// </summary>
    public class NavigationMap : INavigationMap
    {
        /// <summary>
        /// ビューモデルとPageの対応関係を格納するDictionary
        /// </summary>
        private Dictionary<IViewModel, Page> viewModelToPageMap;

        /// <summary>
        /// 初期化子
        /// </summary>
        public NavigationMap()
        {
            viewModelToPageMap = new Dictionary<IViewModel, Page>();
        }

        /// <summary>
        /// ビューモデルとPageの対応関係を追加する
        /// </summary>
        /// <param name="viewModel">ビューモデル</param>
        /// <param name="view">Page</param>
        public void Add(IViewModel viewModel, Page view)
        {
            // Each view model can be added only once: Dictionary.Add throws on a key equal to an
            // existing one, and also on a null key.
            view.DataContext = viewModel;
            viewModelToPageMap.Add(viewModel, view);
        }

        /// <summary>
        /// 指定したビューモデルがマップに存在するかどうかを判定する。
        /// </summary>
        /// <param name="viewModel">ビューモデル</param>
        /// <returns>マップに存在する場合はtrue、存在しない場合はfalse。</returns>
        public bool ContainsViewModel(IViewModel viewModel)
        {
            return viewModelToPageMap.ContainsKey(viewModel);
        }

        /// <summary>
        /// 指定したビューモデルのインスタンスに対応づけられたインスタンスを返す。
        /// 開発者は、Page型を返すこのメソッドは使わず原則として下に宣言されているジェネリックメソッドを使って目的のPageのインスタンスを取得すること。
        /// </summary>
        /// <param name="viewModel">ビューモデル</param>
        /// <returns>ビューモデルに対応づけられたクラスのインスタンス</returns>
        public Page GetPage(IViewModel viewModel)
        {
            // The explicit check turns a missing key into ArgumentException with a map-specific
            // message instead of the indexer's KeyNotFoundException.
            if (!viewModelToPageMap.ContainsKey(viewModel))
            {
                throw new ArgumentException("Navigation map contains no matching view for the specified viewmodel.");
            }
            return viewModelToPageMap[viewModel];
        }

        /// <summary>
        /// ビューモデルの型名に基づいてマップ上から検索し、対応するページを返す。
        /// </summary>
        /// <typeparam name="T">ビューモデルの型</typeparam>
        /// <returns>ジェネリック型名のクラスに対応させられたインスタンス</returns>
        public Page GetPage<T>()
        {
            foreach (var key in viewModelToPageMap.Keys)
            {
                // This is an exact type match, so a key whose runtime type only derives from T
                // does not match. If several keys have type T, the first one enumerated wins.
                if (key.GetType() == typeof(T))
                {
                    return viewModelToPageMap[key];
                }
            }
            throw new ArgumentException("Navigation map contains no matching view for the specified viewmodel type.");
        }

        /// <summary>
        /// ビューモデルの型名に基づいてマップ上から検索し、対応するビューモデルのインスタンスを返す。
        /// </summary>
        /// <typeparam name="T">ビューモデルの型</typeparam>
        /// <returns>ビューモデル</returns>
        public IViewModel GetViewModel<T>()
        {
            foreach (var key in viewModelToPageMap.Keys)
            {
                // This uses the same exact-type scan as GetPage<T>, but returns the key itself
                // instead of its page.
                if (key.GetType() == typeof(T))
                {
                    return key;
                }
            }
            throw new ArgumentException($"Navigation map contains no view model of type {typeof(T)}.");
        }
    }
}

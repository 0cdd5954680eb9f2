// Stand-in for Prism 6 (Prism.Wpf), which no registry serves: only the members the tree calls.
using System;
using System.Windows;

namespace Prism.Common
{
    /// <summary> Helpers that treat a view and its view model alike. </summary>
    public static class MvvmHelpers
    {
        /// <summary>
        /// Runs the action on the view if it is a <typeparamref name="T"/>, then on its DataContext if that
        /// is a <typeparamref name="T"/> other than the view.
        /// </summary>
        public static void ViewAndViewModelAction<T>(object view, Action<T> action) where T : class
        {
            if (view is T viewAsT)
            {
                action(viewAsT);
            }

            if (view is FrameworkElement element && element.DataContext is T viewModel && !ReferenceEquals(viewModel, view))
            {
                action(viewModel);
            }
        }
    }
}

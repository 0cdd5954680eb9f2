// Stand-in for Prism 6 (Prism.Wpf), which no registry serves: only the members the tree calls.
using System;
using System.ComponentModel;
using System.Windows;

namespace Prism.Mvvm
{
    /// <summary>
    /// <c>prism:ViewModelLocator.AutoWireViewModel="True"</c> gives a view its view model by name:
    /// <c>N.Views.X</c> or <c>N.Views.XView</c> gets <c>N.ViewModels.XViewModel</c> from the view's assembly,
    /// built by the bootstrapper's container.
    /// </summary>
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), new PropertyMetadata(false, AutoWireViewModelChanged));

        /// <summary> Builds a view model of the given type; the bootstrapper points it at its container. </summary>
        internal static Func<Type, object> ViewModelFactory { get; set; } = Activator.CreateInstance;

        public static bool GetAutoWireViewModel(DependencyObject obj) => (bool)obj.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject obj, bool value) => obj.SetValue(AutoWireViewModelProperty, value);

        private static void AutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue || DesignerProperties.GetIsInDesignMode(d) || !(d is FrameworkElement view)) return;

            Type viewType = view.GetType();
            string viewModelName = viewType.FullName.Replace(".Views.", ".ViewModels.");
            viewModelName += viewModelName.EndsWith("View") ? "Model" : "ViewModel";
            Type viewModelType = viewType.Assembly.GetType(viewModelName);
            if (viewModelType != null)
                view.DataContext = ViewModelFactory(viewModelType);
        }
    }
}

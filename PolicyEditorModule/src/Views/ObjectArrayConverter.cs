using System;
using System.Globalization;
using System.Windows.Data;

namespace PolicyEditorModule.Views
{
    /// <summary>
    /// Hands the values of a MultiBinding on as one object[], the parameter of the commands that take
    /// two password boxes (the entry and its confirmation).
    /// </summary>
    public class ObjectArrayConverter : IMultiValueConverter
    {
        /// <summary> A copy, because the binding reuses its array of values. </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) => values.Clone();

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}

/*
 * Multi-binding converter for one-way use: Convert returns a shallow copy of the bound values
 * array, and ConvertBack throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace AzureRelaySetup.Views
{
    public class MultiValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parm, CultureInfo culture)
        {
            return values.Clone();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parm, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

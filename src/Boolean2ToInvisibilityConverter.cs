/*
 * Converts a two-value binding plus a boolean parameter to a Visibility: visible only when the
 * first value is true and the second equals the parameter, collapsed otherwise.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace SetupBootstrapper
{
    public class Boolean2ToInvisibilityConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values != null && values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
            {
                // Precedence makes this first && (second == parameter); e.g. values true,false
                // with parameter "False" give Visible, while true,true with "False" give
                // Collapsed.
                if ((bool)values[0] == true && ((bool)values[1] == true && System.Convert.ToBoolean(parameter) == true
                || ((bool)values[1] == false && System.Convert.ToBoolean(parameter) == false)))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            else
            {
                // Unset inputs return UnsetValue so the binding falls back instead of hiding the
                // element.
                return DependencyProperty.UnsetValue;
            }
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new object[2];
        }

        #endregion
    }
}

/*
 * Converts a two-value binding to a Visibility that is visible only when the first value is true
 * and the second is false; every other case, unset inputs included, gives Collapsed.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace SetupBootstrapper
{
    public class Boolean2ToVisibilityConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values != null && values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
            {
                if ((bool)values[0] == true && ((bool)values[1] == false))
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
                // Unset inputs collapse here, where the parameter-based converter returns
                // UnsetValue instead.
                return Visibility.Collapsed;
            }
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new object[2];
        }

        #endregion
    }
}

/*
 * Converts a bool to Visible or Collapsed for bindings, and ConvertBack maps the visibility back
 * to a bool. A bool parameter of true inverts the mapping in both directions.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Velnoza.QuickLoop.UI
{
    [ValueConversion(typeof(Boolean), typeof(Visibility))]
    public class vc_BoolToVisiblity : IValueConverter
    {
        static public vc_BoolToVisiblity Instance = new vc_BoolToVisiblity();
       
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // value must be a bool. For example, true with parameter true gives Collapsed.
            bool flip = (bool)value;
            if (parameter is bool && (bool)parameter)
                flip = !flip;
            if (flip)
                return Visibility.Visible;
            return Visibility.Collapsed;
        }
 
        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility visibility = (Visibility)value;
            // Hidden is treated as Collapsed, so it converts back to false, or to true when the
            // mapping is inverted.
            if (visibility == Visibility.Hidden)
                visibility = Visibility.Collapsed;
            if (parameter is bool && (bool)parameter)
                if (visibility == Visibility.Visible)
                    visibility = Visibility.Collapsed;
                else
                    visibility = Visibility.Visible;
            return (visibility == Visibility.Visible);
        }
    }
}

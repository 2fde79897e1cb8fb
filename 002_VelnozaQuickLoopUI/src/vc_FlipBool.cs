/*
 * Negates a bool in both directions, so a binding can show the inverse of a bool property and
 * write the inverse back; value must be a bool.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Velnoza.QuickLoop.UI
{
  [ValueConversion(typeof(Boolean), typeof(Boolean))]
  public class vc_FlipBool : IValueConverter
    {
        static public vc_FlipBool Instance = new vc_FlipBool();
 
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            bool flip = (bool)value;
            return !flip;
        }
 
        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            bool flip = (bool)value;
            return !flip;
        }
    }
}

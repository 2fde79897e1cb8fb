/*
 * Turns a LicenseStatus into text for a binding. Valid and Demo each have their own entry in the
 * dictionary passed as the converter parameter, and every other status shares one entry.
 * Converting back throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Velnoza.QuickLoop.Licensing;

namespace Velnoza.QuickLoop.UI
{
    /// <summary>
    /// Shows a licence status in the current language; the parameter is the language dictionary.
    /// </summary>
    public class LicenseStatusLanguageDictionaryConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var language = (Dictionary<int, string>)parameter;
            // Unboxing throws if value is null or not a LicenseStatus.
            switch ((LicenseStatus)value)
            {
                case LicenseStatus.Valid:
                    return language[7905];
                case LicenseStatus.Demo:
                    return language[7906];
                default:
                    return language[7904];
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

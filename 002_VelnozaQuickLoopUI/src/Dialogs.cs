/*
 * Wraps MessageBox.Show in five static helpers. The three that take only a message show an OK
 * button under the fixed caption "QuickLoop", with an error, warning or information icon, and
 * return nothing. The yes/no helpers take the caption and icon from the caller and return the
 * button pressed.
 */
using System.Windows;

namespace Velnoza.QuickLoop.UI
{
    /// <summary>
    /// The message boxes of the configuration tool.
    /// </summary>
    public static class Dialogs
    {
        public static void ShowError(string message)
        {
            MessageBox.Show(message, "QuickLoop", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void ShowWarning(string message)
        {
            MessageBox.Show(message, "QuickLoop", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void ShowInformation(string message)
        {
            MessageBox.Show(message, "QuickLoop", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static MessageBoxResult ShowYesNo(string message, MessageBoxImage image, string caption)
        {
            return MessageBox.Show(message, caption, MessageBoxButton.YesNo, image);
        }

        /// <summary>
        /// Because a Cancel button is offered here, closing the box with Escape or its close button
        /// gives Cancel.
        /// </summary>
        public static MessageBoxResult ShowYesNoCancel(string message, MessageBoxImage image, string caption)
        {
            return MessageBox.Show(message, caption, MessageBoxButton.YesNoCancel, image);
        }
    }
}

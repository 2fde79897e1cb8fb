using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace Velnoza.QuickLoop.Helpers
{
    /// <summary>
    /// Shows a WinForms folder dialog owned by a WPF window, or by the main window when owner is
    /// null.
    /// </summary>
    public static class FolderBrowserHack
    {
        public static DialogResult ShowDialog(FolderBrowserDialog dialog, Window owner)
        {
            owner = owner ?? System.Windows.Application.Current?.MainWindow;
            if (owner == null)
            {
                return dialog.ShowDialog();
            }

            return dialog.ShowDialog(new Win32Window(new WindowInteropHelper(owner).Handle));
        }

        private class Win32Window : System.Windows.Forms.IWin32Window
        {
            public Win32Window(System.IntPtr handle)
            {
                Handle = handle;
            }

            public System.IntPtr Handle { get; }
        }
    }
}

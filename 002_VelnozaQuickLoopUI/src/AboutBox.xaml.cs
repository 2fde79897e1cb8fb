using System.Diagnostics;
using System.Windows;

namespace Velnoza.QuickLoop.UI
{
    /// <summary>
    /// Product, version and company of this program, as its assembly states them.
    /// </summary>
    public partial class AboutBox : Window
    {
        public AboutBox()
        {
            InitializeComponent();

            FileVersionInfo info = FileVersionInfo.GetVersionInfo(typeof(AboutBox).Assembly.Location);
            Title = info.ProductName;
            productText.Text = info.ProductName;
            versionText.Text = info.ProductVersion;
            companyText.Text = info.CompanyName;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

/*
 * Code-behind for a XAML window; its one click handler closes the window.
 */
namespace Velnoza.QuickLoop.UI.FilterFunction
{
    using System.Windows;

    public partial class MatchedByFilterWindow : Window
    {
        public MatchedByFilterWindow()
        {
            this.InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

/*
 * Code-behind for a XAML user control; constructing it only loads the markup.
 */
namespace Velnoza.QuickLoop.UI.FilterFunction
{
    using System.Windows.Controls;

    public partial class MatchedByFilterView : UserControl
    {
        public MatchedByFilterView()
        {
            this.InitializeComponent();
        }
    }
}

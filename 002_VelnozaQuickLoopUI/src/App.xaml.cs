using System.Windows;

namespace Velnoza.QuickLoop.UI
{
    public partial class App : Application
    {
    }
}

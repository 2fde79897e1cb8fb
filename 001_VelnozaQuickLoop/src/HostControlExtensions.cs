/*
 * Tells a console run apart from a service run by Topshelf's host type.
 */
using Topshelf;

namespace Velnoza.QuickLoop
{
    static class HostControlExtensions
    {
        public static bool IsRunningAsConsole(this HostControl hostControl)
        {
            return hostControl is Topshelf.Hosts.ConsoleRunHost;
        }
    }
}

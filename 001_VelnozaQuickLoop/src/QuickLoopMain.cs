/*
 * Hosts the engine as a Windows service through Topshelf, which constructs a QuickLoopService per
 * instance name and forwards start and stop to it; GlobalContext keeps process-wide values shared
 * by the service and the engine.
 */
using System;
using System.Collections.Generic;
using Topshelf;
using Topshelf.ServiceConfigurators;

namespace Velnoza.QuickLoop
{
    /// <summary>
    /// RunAsConsoleApplication is set by the service at start, and Descriptions is replaced by
    /// QuickLoop.Run when a source file is configured.
    /// </summary>
    internal static class GlobalContext
    {
        public static string DataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Velnoza\\QuickLoop";
        public static bool RunAsConsoleApplication { get; set; }
        public static IDictionary<string, string> Descriptions = new Dictionary<string, string>();

        public static string GetAssemblyInfoTitle()
        {
            // Title and version come from the executing assembly's file version resource and are
            // joined with a space.
            var assembly = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            var rawTitle = assembly.ProductName;
            var rawVersion = assembly.ProductVersion;
            return rawTitle + " " + rawVersion;
        }
    }

    class QuickLoopMain
    {
        static void Main(string[] args)
        {
            HostFactory.Run(x =>
            {
                x.Service<QuickLoopService>(s =>
                {
                    s.ConstructUsing(name =>
                        new QuickLoopService(name.InstanceName));
                    s.WhenStarted((ql, hostControl) => ql.Start(hostControl));
                    s.WhenStopped((ql) => ql.Stop());
                });

                x.RunAsLocalSystem();
                x.StartAutomatically();

                // Three restart actions cover the first, second and later failures, each
                // restarting one minute after the crash, with the failure count reset after one
                // day.
                x.EnableServiceRecovery(r =>
                {
                    r.SetResetPeriod(1);
                    r.RestartService(1);
                    r.RestartService(1);
                    r.RestartService(1);
                });

                x.SetServiceName("QuickLoop");
                x.SetDisplayName("VelnoZa QuickLoop");
                x.SetDescription("QuickLoop Export Engine Service");
            });
        }
    }
}

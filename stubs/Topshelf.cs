// Stand-in for Topshelf, the Windows service host, which no registry here serves. It holds only the
// members the engine calls. "run" (the default) builds the service, starts it with a console host
// and stops it on Ctrl+C; the commands that need the Windows service manager say so and fail.
using System;
using System.Threading;
using Topshelf.HostConfigurators;
using Topshelf.Hosts;
using Topshelf.Runtime;
using Topshelf.ServiceConfigurators;

namespace Topshelf
{
    public enum TopshelfExitCode
    {
        Ok = 0,
        AbnormalExit = 1,
        ServiceControlRequestFailed = 5,
    }

    public interface HostControl
    {
    }

    public static class HostFactory
    {
        /// <summary>
        /// The exit code also becomes the process's exit code.
        /// </summary>
        public static TopshelfExitCode Run(Action<HostConfigurator> configureCallback)
        {
            var configurator = new HostConfigurator();
            configureCallback(configurator);
            var exitCode = configurator.Run(Environment.GetCommandLineArgs());
            Environment.ExitCode = (int)exitCode;
            return exitCode;
        }
    }

    public class ServiceRecoveryConfigurator
    {
        public ServiceRecoveryConfigurator SetResetPeriod(int days)
        {
            // Both arguments are ignored here, whereas Topshelf records them as the recovery
            // settings of the service it installs.
            return this;
        }

        public ServiceRecoveryConfigurator RestartService(int delayInMinutes)
        {
            return this;
        }
    }
}

namespace Topshelf.Runtime
{
    public class HostSettings
    {
        public HostSettings(string serviceName, string instanceName)
        {
            ServiceName = serviceName;
            InstanceName = instanceName;
        }

        public string ServiceName { get; }

        public string InstanceName { get; }
    }
}

namespace Topshelf.Hosts
{
    /// <summary>
    /// The host of a service that runs in this console.
    /// </summary>
    public class ConsoleRunHost : HostControl
    {
    }
}

namespace Topshelf.ServiceConfigurators
{
    public delegate T ServiceFactory<T>(HostSettings settings);

    internal interface IServiceRunner
    {
        bool Start(HostSettings settings, HostControl hostControl);

        void Stop();
    }

    public class ServiceConfigurator<T> : IServiceRunner where T : class
    {
        private ServiceFactory<T> factory;
        private Func<T, HostControl, bool> start;
        private Action<T> stop;
        private T service;

        public void ConstructUsing(ServiceFactory<T> serviceFactory)
        {
            factory = serviceFactory;
        }

        public void WhenStarted(Func<T, HostControl, bool> start)
        {
            this.start = start;
        }

        public ServiceConfigurator<T> WhenStopped(Action<T> callback)
        {
            stop = callback;
            return this;
        }

        bool IServiceRunner.Start(HostSettings settings, HostControl hostControl)
        {
            service = factory(settings);
            return start(service, hostControl);
        }

        void IServiceRunner.Stop()
        {
            stop?.Invoke(service);
        }
    }
}

namespace Topshelf.HostConfigurators
{
    public class HostConfigurator
    {
        private IServiceRunner service;
        private string serviceName;

        public HostConfigurator Service<T>(Action<ServiceConfigurator<T>> callback) where T : class
        {
            var configurator = new ServiceConfigurator<T>();
            callback(configurator);
            service = configurator;
            return this;
        }

        public HostConfigurator RunAsLocalSystem()
        {
            return this;
        }

        public HostConfigurator StartAutomatically()
        {
            return this;
        }

        public HostConfigurator EnableServiceRecovery(Action<ServiceRecoveryConfigurator> configureCallback)
        {
            configureCallback(new ServiceRecoveryConfigurator());
            return this;
        }

        public void SetServiceName(string name)
        {
            serviceName = name;
        }

        /// <summary>
        /// The name is dropped here, whereas Topshelf keeps it as the installed service's display
        /// name.
        /// </summary>
        public void SetDisplayName(string name)
        {
        }

        /// <summary>
        /// The text is dropped here, whereas Topshelf keeps it as the installed service's
        /// description.
        /// </summary>
        public void SetDescription(string description)
        {
        }

        /// <summary>
        /// commandLine is the whole command line, program first: [run|install|uninstall|start|stop]
        /// [-instance:name].
        /// </summary>
        internal TopshelfExitCode Run(string[] commandLine)
        {
            string command = "run";
            string instanceName = null;
            for (int i = 1; i < commandLine.Length; i++)
            {
                if (commandLine[i].StartsWith("-instance:", StringComparison.OrdinalIgnoreCase))
                {
                    instanceName = commandLine[i].Substring("-instance:".Length);
                }
                else if (!commandLine[i].StartsWith("-"))
                {
                    command = commandLine[i].ToLowerInvariant();
                }
            }

            switch (command)
            {
                case "run":
                    return RunInConsole(new HostSettings(serviceName, instanceName));
                case "install":
                case "uninstall":
                case "start":
                case "stop":
                    Console.Error.WriteLine($"'{command}' needs the Windows service manager, which this machine does not have.");
                    return TopshelfExitCode.ServiceControlRequestFailed;
                default:
                    Console.Error.WriteLine($"Unknown command '{command}'. Use run, install, uninstall, start or stop.");
                    return TopshelfExitCode.AbnormalExit;
            }
        }

        private TopshelfExitCode RunInConsole(HostSettings settings)
        {
            using (var stopRequested = new ManualResetEvent(false))
            {
                ConsoleCancelEventHandler onCancel = (sender, e) =>
                {
                    e.Cancel = true;
                    stopRequested.Set();
                };
                Console.CancelKeyPress += onCancel;
                try
                {
                    if (!service.Start(settings, new ConsoleRunHost()))
                    {
                        Console.Error.WriteLine("The service failed to start.");
                        return TopshelfExitCode.ServiceControlRequestFailed;
                    }

                    Console.WriteLine("Press Ctrl+C to stop.");
                    stopRequested.WaitOne();
                    service.Stop();
                    return TopshelfExitCode.Ok;
                }
                finally
                {
                    Console.CancelKeyPress -= onCancel;
                }
            }
        }
    }
}

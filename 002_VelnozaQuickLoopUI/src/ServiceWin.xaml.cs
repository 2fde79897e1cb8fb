/*
 * Window for managing the engine services of QuickLoop projects. Project paths become combo box
 * entries named by GetServiceName, and a one-second timer reloads the installed-service list from
 * EngineHandler while keeping the selected row. Install acts on the combo box project, while Run,
 * Stop and Uninstall take their name from GetSelectedProjectInstanceName; Run and Install first
 * require the license callback to return true. Failures thrown by EngineHandler go to
 * MainWindow.ReportCrash instead of escaping the click handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Velnoza.QuickLoop.UI
{
	/// <summary>
	/// Interaction logic for ServiceWin.xaml
	/// </summary>
	public partial class ServiceWin : Window
	{
		Dictionary<int, String> language;

		DispatcherTimer serviceListUpdateTimer = new DispatcherTimer();

		Func<bool> checkLicense;

		public ServiceWin(Dictionary<int, string> language, string[] projectPaths, Func<bool> checkLicense)
		{
			this.language = language;
			InitializeComponent();

			this.checkLicense = checkLicense;

			var projects = projectPaths
				.Select(path => new QuickLoopProject() { Path = path, Name = GetServiceName(path) });

            // Each added project becomes the selection, so the last path in the array ends up
            // selected.
            foreach (var project in projects)
            {   
                projComBox.Items.Add(project);
                projComBox.SelectedItem = project;
            }

			this.Title = language[10000];
			buttonInstall.Content = language[10020];
			buttonUninstall.Content = language[10030];
			buttonRun.Content = language[10040];
			buttonClose.Content = language[10050];
			buttonStop.Content = language[10060];
			installServiceGroupBox.Header = language[10090];
			installedServicesGroupBox.Header = language[10091];
			RefreshButton.Content = language[10092];

			// The list is polled once a second while the window is open; the Closed handler stops
			// the timer so it doesn't keep ticking after the window is gone.
			serviceListUpdateTimer.Tick += new EventHandler(ServiceListUpdateTimer_Tick);
            serviceListUpdateTimer.Interval = new TimeSpan(0, 0, 1);
            serviceListUpdateTimer.Start();
            Closed += (sender, e) => serviceListUpdateTimer.Stop();
        }

		private void ServiceListUpdateTimer_Tick(object sender, EventArgs e)
        {
			// Replacing ItemsSource drops the selection, so the old item is kept and the new item
			// with the same ServiceName is selected again.
			ServiceListViewItem temp = (ServiceListViewItem)servicelist.SelectedItem;
			servicelist.ItemsSource = EngineHandler.GetEngineServices();

			if(temp != null)
			{
				foreach(ServiceListViewItem item in servicelist.Items)
				{
					if(item.ServiceName.Equals(temp.ServiceName))
					{
						servicelist.SelectedItem = item;
						break;
					}
				}
			}
        }

		//close button clicked
		private void buttonClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
		private void buttonRun_Click(object sender, RoutedEventArgs e)
		{
			// A false license check cancels the start without any message from this window.
			if (!checkLicense()) return;

			string serviceName = GetSelectedProjectInstanceName();
			if (string.IsNullOrEmpty(serviceName)) return;

			try
			{
				EngineHandler.StartEngineService(serviceName);
			}
			catch (Exception ex)
			{
				MainWindow.ReportCrash(ex, "Unable to run service", serviceName);
			}
		}

		/// <summary>
		/// Uses the combo box project when the combo box has focus, and otherwise the selected
		/// service in the list. Example: "Engine$Meters" gives "Meters", and a name without '$' is
		/// kept whole. If the list has no selection, a message is shown and null is returned.
		/// Run and Stop take no focus, so the combo box keeps it when they are clicked.
		/// </summary>
		private string GetSelectedProjectInstanceName()
		{
			string serviceName = null;

			if(projComBox.IsFocused)
            {
				// Any '*' in the project name is removed before use.
				serviceName = ((QuickLoopProject)projComBox.SelectedItem).Name.Replace("*", "");
			}
            else
            {
				try
				{
					serviceName = ((ServiceListViewItem)servicelist.SelectedItem).ServiceName;
					serviceName = serviceName.Substring(serviceName.LastIndexOf('$') + 1);
				}
				catch
				{
					// With no row selected, reading ServiceName on null throws; the message is
					// shown and serviceName stays null.
					string error2 = language[10080];
					string text = language[10000];
					MessageBox.Show(error2, text, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
			}
			return serviceName;
		}


		private void buttonStop_Click(object sender, RoutedEventArgs e)
		{
			var service = GetSelectedProjectInstanceName();
			if (string.IsNullOrEmpty(service)) return;

			try
			{
				EngineHandler.StopEngineService(service);
			}
			catch (Exception ex)
			{
				MainWindow.ReportCrash(ex, "Failed to stop service", service);
			}
		}
		private void buttonInstall_Click(object sender, RoutedEventArgs e)
		{
			if (!checkLicense()) return; 
			
			if (projComBox.SelectedItem == null)
			{
				string error = language[10080];
				string text = language[10000];
				MessageBox.Show(error, text, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}

			// The name is the one GetServiceName derived from the project path.
			var serviceName = ((QuickLoopProject)projComBox.SelectedItem).Name;

			try
			{
				EngineHandler.InstallEngineService(serviceName);
			}
			catch (Exception ex)
			{
				MainWindow.ReportCrash(ex, "Failed to install QuickLoop service for project ", serviceName);
			}
		}

		private bool IsAdministrator
        {
			get
            {
				return new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent()).IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
			}

		}
		private void buttonUninstall_Click(object sender, RoutedEventArgs e)
		{			
			if (servicelist.SelectedItem == null)
			{
				string error = language[10080];
				string text = language[10000];
				MessageBox.Show(error, text, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}

			var serviceName = GetSelectedProjectInstanceName();

			try
			{
				EngineHandler.UninstallEngineService(serviceName);
			}
			catch (Exception ex)
			{
				MainWindow.ReportCrash(ex, "Unable to uninstall service", serviceName);
			}
		}


		/// <summary>
		/// Takes the last path segment and strips backslashes and ".xml": C:\proj\Meters.xml gives
		/// "Meters", and C:\proj\Meters\ also gives "Meters", because the earlier backslash is
		/// found in a shortened copy but the substring is taken from the original key. Any
		/// exception, such as from a null key or an empty one (where index and Length - 1 are both
		/// -1), returns an empty string.
		/// </summary>
		private static string GetServiceName(string key)
		{
			string result = "";

			try
			{
				int index = key.LastIndexOf('\\');

				if (index == (key.Length - 1))
				{
					result = key.Remove(key.Length - 2);
					index = result.LastIndexOf('\\');
				}

				if (index >= 0)
				{
					result = key.Substring(index);
				}
				else
				{
					result = key;
				}
			}
			catch
			{
			}

			return result.Replace("\\", "").Replace(".xml", "");
		}

		/// <summary>
		/// Reloads the list at once rather than waiting for the next tick.
		/// </summary>
		private void RefreshButton_Click(object sender, RoutedEventArgs e)
		{
			servicelist.ItemsSource = EngineHandler.GetEngineServices();
		}

		/// <summary>
		/// Pairs a project path with the name GetServiceName derived from it.
		/// </summary>
		class QuickLoopProject
        {
            public string Name { get; set; }
            public string Path { get; set; }
        }
    }
}

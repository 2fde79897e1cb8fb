/*
 * Manages QuickOPC EasyDAClient instances shared across the process in a static dictionary keyed
 * by channel name. VerifyEasyDAClient registers the license and checks that a client can be
 * created. InitClients then creates one client per distinct channel name across all servers' trend
 * objects. DisposeClients releases the clients.
 */
using OpcLabs.BaseLib.ComponentModel;
using OpcLabs.EasyOpc.DataAccess;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace Velnoza.QuickLoop.Opc
{
	class QlEasyDAClient
	{
		/// <summary>
		/// There is one client per channel name, so trend objects on different servers with the
		/// same channel name share a client.
		/// </summary>
		private static readonly Dictionary<string, EasyDAClient> easyDAClients = new Dictionary<string, EasyDAClient>();
		private static readonly object locker = new object();

		public static Dictionary<string, EasyDAClient> EasyDAClients
		{
			get
			{
				lock (locker)
				{
					return easyDAClients;
				}
			}
		}

		public static bool InitClients(
			ArrayList opcServers, int timeout,
			bool disableAutomaticSubscriptions,
			bool disableAsynchronousReads
		)
		{
			try
			{
				PreConfigureEasyDAClients();
				foreach (OPCServer opcServer in opcServers)
				{
					foreach (var trend in opcServer.TrendObjects)
					{
						// Existing entries are kept, so calling this again only adds clients for
						// new channel names.
						if (!easyDAClients.ContainsKey(trend.ChannelName))
						{
							var qlEasyDAClient = CreateEasyDAClient(timeout, disableAutomaticSubscriptions, disableAsynchronousReads);
							easyDAClients.Add(trend.ChannelName, qlEasyDAClient);
						}
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				// Any failure returns false, and clients created before the failure stay in the
				// dictionary.
				Logger.WriteDebug("Failed to initialize EasyDAClients.", "Exception: " + ex.ToString());
				return false;
			}
		}

		public static void ApplyQuickOPC_License()
		{
			// Registers the embedded license resource with QuickOPC. VerifyEasyDAClient calls this
			// before it creates its test client.
			LicensingManagement.Instance.RegisterManagedResource("QuickOPC",
				"Multipurpose",
				Assembly.GetExecutingAssembly(),
				"Velnoza.QuickLoop.Resources.Key-Permanent-ShareIt-1999242958-20220122.bin"
			);
		}

		public static bool VerifyEasyDAClient()
		{
			ApplyQuickOPC_License();
			try
			{
				// A throwaway client shows whether QuickOPC can be instantiated at all, and its
				// creation time is logged.
				var testClientStopwatch = Stopwatch.StartNew();
				var testClient = new EasyDAClient();
				testClientStopwatch.Stop();
				testClient.Dispose();
				Logger.WriteDebug(String.Format("Creating instance of EasyDAClient took '{0}'", testClientStopwatch.Elapsed));
			}
			catch (Exception ex)
			{
				Logger.ReportCrash(ex, "Cannot instantiate EasyDAClients");
				Logger.WriteDebug("Terminating QuickLoop because QuickOPC doesn't work.");
				// False tells the caller that OPC reading cannot work.
				return false;
			}
			return true;
		}

		public static void PreConfigureEasyDAClients()
		{
			// No need to do anything at the moment.
		}

		public static EasyDAClient CreateEasyDAClient(int timeout, bool disableAutomaticSubscriptions, bool disableAsynchronousReads)
		{
			var easyDAClient = new EasyDAClient();
			easyDAClient.Isolated = disableAutomaticSubscriptions;
			// The timeout is applied to item reads only.
			easyDAClient.InstanceParameters.Timeouts.ReadItem = timeout;
			if (disableAsynchronousReads)
			{
				// This is set only when requested; otherwise the client keeps its default mode.
				easyDAClient.InstanceParameters.Mode.AllowAsynchronousMethod = false;
			}
			return easyDAClient;
		}

		public static void DisposeClients()
		{
			foreach (String key in easyDAClients.Keys)
			{
				// Entries stay in the dictionary after disposal, so a later InitClients call would
				// not replace them.
				easyDAClients[key].Dispose();
			}
		}
	}
}

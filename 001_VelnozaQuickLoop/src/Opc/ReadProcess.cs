/*
 * Runs one sampling cycle for a channel of one OPC server. Run reads all of the channel's values
 * in one call and passes them to the shared ExportManager with the trend objects in the same
 * order. It then schedules the next sample of every trend object, even if reading or exporting
 * failed. Run clears IsRunning when it ends but never sets it.
 */
using OpcLabs.EasyOpc.DataAccess;
using Velnoza.QuickLoop.Exporters;
using System;

namespace Velnoza.QuickLoop.Opc
{
	public class ReadProcess
	{
		private readonly Channel channel;
		private readonly OPCServer opcServer;
		private readonly DateTime samplingStarted;
		private readonly ExportManager exportManager;

		public ReadProcess(Channel channel, OPCServer opcServer, DateTime samplingStarted, ExportManager exportManager)
		{
			this.channel = channel;
			this.opcServer = opcServer;
			this.samplingStarted = samplingStarted;
			this.exportManager = exportManager;
		}

		private bool isRunning = false;

		public void Run() {
            try {
                DAVtq[] vtqs = channel.SampleValues(new OpcInterface.OpcServerDescriptor(opcServer.MachineName, opcServer.Name));
                // The value array is indexed like channel.TrendObjects, and exporters pair the two
                // by position.
                exportManager.Export(channel.TrendObjects, 0, vtqs, samplingStarted);
            } catch (Exception ex) {
                Logger.ReportCrash(ex, "OPC Read Process thread failed.");
            } finally {
                // Calculate next sample timestamp to all objects
                channel.MoveFirstTrendObject();
                // The cursor was reset just above, so this loop visits every trend object from the
                // start.
                TrendObject trend;
                while ((trend = channel.GetNextTrendObject()) != null) {
                    trend.CalculateNextSampleTimestamp();
                }
                IsRunning = false;
            }
        }

		public Channel Channel => channel;

		public bool IsRunning {
			get => isRunning;
			set => isRunning = value;
		}
	}
}

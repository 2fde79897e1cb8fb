/*
 * Holds the machine name and server name of one OPC server, with the trend objects sampled from
 * it. The list is created once and handed out by reference, so callers fill it in place.
 */
using System.Collections.Generic;

namespace Velnoza.QuickLoop.Opc
{
	public class OPCServer
	{
		private readonly List<TrendObject> trendObjects = new List<TrendObject>();

		public string MachineName { get; private set; }
		public string Name { get; private set; }
		public List<TrendObject> TrendObjects => trendObjects;

		public OPCServer(string machineName, string name)
		{
			MachineName = machineName;
			Name = name;
		}

		public override string ToString()
		{
			// Falls back to the type name when the server has no name.
			return string.IsNullOrEmpty(Name) ? base.ToString() : Name;
		}
	}
}

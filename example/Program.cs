using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DD.SysDev.System;
using Stubs;

namespace Nano3Host
{
	/// <summary>
	/// Starts one service of Nano3SystemServices on a system built from a state file:
	/// Nano3Host STATE-FILE SERVICE-ID [ARGS...]
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.WriteLine("Usage: Nano3Host STATE-FILE SERVICE-ID [ARGS...]");
				return 2;
			}
			Host host = new Host(File.ReadAllLines(args[0]));
			Trace.Listeners.Add(new ConsoleTraceListener());
			object[] arguments = args.Skip(2).ToArray();
			if (args[1] == "LoaderSetTopology" || args[1] == "LoaderConfigureDevices")
			{
				// One DeviceStructure: the compatibility hex, then a config file for each KEY=HEX.
				DeviceStructure structure = new DeviceStructure { CompatibilityData = args.Length > 2 ? args[2] : "" };
				LoaderConfigWrapper configuration = new LoaderConfigWrapper();
				foreach (string file in args.Skip(3))
				{
					configuration.ConfigFiles[file.Substring(0, file.IndexOf('='))] = file.Substring(file.IndexOf('=') + 1);
				}
				structure.Configuration.Add(configuration);
				arguments = new object[] { structure };
			}
			object[] result = host.Run(args[1], arguments);
			Console.WriteLine(result == null ? "Result: the service did not run" : "Result: " + string.Join(", ", result));
			return 0;
		}
	}
}

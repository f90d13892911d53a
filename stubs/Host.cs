// Stand-in for the host framework: builds one system from the model files and state lines, and runs its services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using DD.FM.Architecture;
using DD.ProtMgr;
using DD.SysDev.Architecture;
using ParametersManager;

namespace Stubs
{
	/// <summary>
	/// One system: kernel, system device, drive sub-devices, simulated drive and the services of the
	/// Nano3SystemServices assembly, created with the system device as owner and kept by service id.
	/// </summary>
	public class Host
	{
		public const string ExtraDataPath = "ATV12#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
		public const string DriveModelPath = "ATV12#DEV#Drive#DeviceModule.CD.ParameterModel";
		public const string FunctionsManagerPath = "ATV12#FunctionModule#FunctionModule.DD.UserFunctions";

		public Kernel Kernel { get; } = new Kernel();
		public SystemDeviceBrick System { get; } = new SystemDeviceBrick();
		public SimulatedDrive Drive { get; } = new SimulatedDrive();
		public ParametersManagerBrick SystemModel { get; } = LoadModel("System");
		public ParametersManagerBrick ExtraDataModel { get; } = LoadModel("ExtraData");
		public ParametersManagerBrick DriveModel { get; } = LoadModel("Drive");
		public Dictionary<string, Service> Services { get; } = new Dictionary<string, Service>();

		/// <summary>
		/// State lines: synchro=true, drive=offline, subdevices=N, ADDRESS=VALUE for a drive register,
		/// PATH=VALUE for an attribute of the system, extra-data or drive model; # starts a comment.
		/// </summary>
		public Host(IEnumerable<string> stateLines)
		{
			FunctionsProvider functions = new FunctionsProvider();
			System.Kernel = Kernel;
			System.ParametersManager = SystemModel;
			System.ExtraDataParametersManager = ExtraDataModel;
			System.protocolsManager = Drive;
			System.functionManager = functions;
			int subDevices = 1;
			foreach (string line in stateLines.Where(l => l.Trim().Length > 0 && !l.StartsWith("#")))
			{
				string key = line.Substring(0, line.IndexOf('=')).Trim();
				string value = line.Substring(line.IndexOf('=') + 1).TrimEnd('\r');
				int address;
				if (key == "synchro")
				{
					System.IsInSynchroMode = bool.Parse(value);
				}
				else if (key == "drive")
				{
					Drive.Online = value.Trim() != "offline";
				}
				else if (key == "subdevices")
				{
					subDevices = int.Parse(value);
				}
				else if (int.TryParse(key, out address))
				{
					Drive.Registers[address] = ushort.Parse(value);
				}
				else if (!new[] { SystemModel, ExtraDataModel, DriveModel }.Any(m => m.GetAttribute(key)?.ChangeFromString(this, value) == true))
				{
					throw new ArgumentException("No model holds or takes " + line);
				}
			}
			for (int i = 0; i < subDevices; i++)
			{
				System.SubDevices["DEV#Drive" + (i == 0 ? "" : (i + 1).ToString())] = new DriveDevice
				{ Kernel = Kernel, ParametersManager = DriveModel, ExtraDataParametersManager = ExtraDataModel, protocolsManager = Drive };
			}
			Kernel.ElementsProvider.Register(ExtraDataPath, ExtraDataModel);
			Kernel.ElementsProvider.Register(DriveModelPath, DriveModel);
			Kernel.ElementsProvider.Register(FunctionsManagerPath, new FunctionsManagerBrick { functionsProvider = functions });
			foreach (Type type in Assembly.Load("Nano3SystemServices").GetTypes()
				.Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(Service))))
			{
				ConstructorInfo constructor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == 1);
				if (constructor != null)
				{
					Service service = (Service)constructor.Invoke(new object[] { System });
					Services[service.ServiceId] = service;
				}
			}
		}

		/// <summary>Runs a service by id: its results, or null when it did not run.</summary>
		public object[] Run(string serviceId, params object[] arguments)
		{
			SynchronousService synchronous = Services[serviceId] as SynchronousService;
			return synchronous != null ? synchronous.Execute(arguments) : ((AsynchronousService)Services[serviceId]).Run(arguments);
		}

		private static ParametersManagerBrick LoadModel(string name)
		{
			return ParametersManagerBrick.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Models", name + ".model"));
		}
	}
}

// Stand-in for the host framework's system-service bases and loader types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;

namespace DD.SysDev.System
{
	public enum ServiceResult
	{
		Autorized,
		Denied
	}

	public enum CompatibilityTestResult
	{
		Compatible,
		Incompatible
	}

	/// <summary>
	/// Answers whether a command service may run: by the check registered for it, else Autorized.
	/// Argument 0 is the command service id.
	/// </summary>
	public abstract class CheckIsServiceAuthorized : SynchronousService
	{
		private const string STATE_PATH = "MDL#Environment|CFG#ATVCommandState|PRM#State_{0}|ATB#command.state";

		private readonly Dictionary<string, Func<string, object[], ServiceResult>> checks = new Dictionary<string, Func<string, object[], ServiceResult>>();

		protected SystemDeviceBrick systemDevice;
		protected IAttribute motorRunning;
		protected IAttribute autotuneRunning;
		protected IAttribute localModeForced;
		protected IAttribute currentInjection;
		protected IAttribute readyForGatingRequest;
		protected IAttribute inFault;
		protected IAttribute isControlPanelActive;
		protected IAttribute notReadyForGatingRequest_FastStop;
		protected IAttribute notReadyForGatingRequest_DisableVolta;

		protected CheckIsServiceAuthorized(IArchitectureElement serviceOwner) : base("CheckIsServiceAuthorized", serviceOwner)
		{
			systemDevice = (SystemDeviceBrick)serviceOwner;
			motorRunning = State("MotorRunning");
			autotuneRunning = State("AutotuneRunning");
			localModeForced = State("LocalForcingActive");
			currentInjection = State("CurrentInjection");
			readyForGatingRequest = State("ReadyForGatingRequest");
			inFault = State("InFault");
			isControlPanelActive = State("IsControlPanelActive");
			notReadyForGatingRequest_FastStop = State("NotReadyForGatingRequest_FastStop");
			notReadyForGatingRequest_DisableVolta = State("NotReadyForGatingRequest_DisableVolta");
		}

		protected void AddCustomizedServiceAutorization(string serviceId, Func<string, object[], ServiceResult> check)
		{
			checks[serviceId] = check;
		}

		protected override object[] DoExecute(params object[] arguments)
		{
			string serviceId = (string)arguments[0];
			Func<string, object[], ServiceResult> check;
			ServiceResult result = checks.TryGetValue(serviceId, out check) ? check(serviceId, arguments.Skip(1).ToArray()) : ServiceResult.Autorized;
			return new object[] { result };
		}

		private IAttribute State(string name)
		{
			return systemDevice.ExtraDataParametersManager.GetAttribute(string.Format(STATE_PATH, name));
		}
	}

	/// <summary>A parameter of the topology and the values it may hold for a module.</summary>
	public class TopologyParameter
	{
		public TopologyParameter(string path, List<string> values)
		{
			Path = path;
			Values = values;
		}

		public string Path { get; }
		public List<string> Values { get; }
	}

	/// <summary>The topology parameters of a module.</summary>
	public class TopologyConfiguration
	{
		public TopologyConfiguration(IEnumerable parameters)
		{
			Parameters = parameters.Cast<TopologyParameter>().ToList();
		}

		public List<TopologyParameter> Parameters { get; }
	}

	/// <summary>A module to load, the path its name is written to, and the topology it matches.</summary>
	public class TopologyModule
	{
		public TopologyModule(string name, string path, TopologyConfiguration configuration)
		{
			Name = name;
			Path = path;
			Configuration = configuration;
		}

		public string Name { get; }
		public string Path { get; }
		public TopologyConfiguration Configuration { get; }
	}

	/// <summary>
	/// Writes the name of the module whose every topology parameter holds one of its values into the
	/// module's path; answers whether one matched.
	/// </summary>
	public abstract class GetDevicesModulesToLoad : SynchronousService
	{
		protected SystemDeviceBrick systemDevice;
		protected List<TopologyModule> topologyModulesList;

		protected GetDevicesModulesToLoad(IDeviceBrick serviceOwner) : base("GetDevicesModulesToLoad", serviceOwner)
		{
			systemDevice = serviceOwner as SystemDeviceBrick;
		}

		protected abstract void RegisterTopologyData();

		public virtual bool BeforeExecute()
		{
			return true;
		}

		protected override object[] DoExecute(params object[] arguments)
		{
			if (topologyModulesList == null)
			{
				topologyModulesList = new List<TopologyModule>();
				RegisterTopologyData();
			}
			TopologyModule match = null;
			if (BeforeExecute())
			{
				match = topologyModulesList.FirstOrDefault(module => module.Configuration.Parameters.All(
					parameter => parameter.Values.Contains(systemDevice.ParametersManager.GetAttribute(parameter.Path)?.AsString())));
			}
			if (match != null)
			{
				systemDevice.ParametersManager.GetAttribute(match.Path).ChangeFromString(this, match.Name);
			}
			return new object[] { match != null };
		}
	}

	/// <summary>A set of configuration files, by key, as hexadecimal text.</summary>
	public class LoaderConfigWrapper
	{
		public Dictionary<string, string> ConfigFiles { get; } = new Dictionary<string, string>();
	}

	/// <summary>What the loader gives of a device: its compatibility data and its configuration.</summary>
	public class DeviceStructure
	{
		public string CompatibilityData { get; set; }
		public List<LoaderConfigWrapper> Configuration { get; } = new List<LoaderConfigWrapper>();
	}

	public static class HexaTool
	{
		public static byte[] HexaStringToByteArray(string hexa)
		{
			byte[] bytes = new byte[hexa.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
			{
				bytes[i] = global::System.Convert.ToByte(hexa.Substring(i * 2, 2), 16);
			}
			return bytes;
		}
	}
}

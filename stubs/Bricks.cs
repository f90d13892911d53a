// Stand-in for the host framework's device bricks: devices, their sub-devices and their services by id.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using DD.FM.Architecture;
using DD.ProtMgr.Architecture;
using ParametersManager.Architecture;

namespace DD.SysDev.Architecture
{
	/// <summary>A device: its sub-devices, its parameters managers and its synchronous services.</summary>
	public interface IDeviceBrick : IServiceOwner
	{
		Dictionary<string, IDeviceBrick> SubDevices { get; }
		IParametersManagerPort ParametersManager { get; }
		IParametersManagerPort ExtraDataParametersManager { get; }
		bool SynchronousServiceExists(string serviceId);
		bool InitSynchronousDeviceService(string serviceId, params object[] arguments);
		object[] ExecuteSynchronousDeviceService(string serviceId, params object[] arguments);
		void EndSynchronousDeviceService(string serviceId, params object[] arguments);
	}

	/// <summary>A device talking through a protocols manager; its services are registered by id.</summary>
	public class DeviceBrick : IDeviceBrick
	{
		public IProtocolsManagerPort protocolsManager;

		/// <summary>The device services by id.</summary>
		protected readonly Dictionary<string, Func<object[], object[]>> services = new Dictionary<string, Func<object[], object[]>>();

		public IKernel Kernel { get; set; }
		public Dictionary<string, IDeviceBrick> SubDevices { get; } = new Dictionary<string, IDeviceBrick>();
		public IParametersManagerPort ParametersManager { get; set; }
		public IParametersManagerPort ExtraDataParametersManager { get; set; }

		public IProtocolsManagerPort ProtocolsManager
		{
			get { return protocolsManager; }
		}

		public bool SynchronousServiceExists(string serviceId)
		{
			return serviceId != null && services.ContainsKey(serviceId);
		}

		public bool InitSynchronousDeviceService(string serviceId, params object[] arguments)
		{
			Trace.WriteLine("Device service init " + serviceId);
			return SynchronousServiceExists(serviceId);
		}

		public object[] ExecuteSynchronousDeviceService(string serviceId, params object[] arguments)
		{
			Trace.WriteLine("Device service execute " + serviceId);
			return services[serviceId](arguments ?? new object[] { });
		}

		public void EndSynchronousDeviceService(string serviceId, params object[] arguments)
		{
			Trace.WriteLine("Device service end " + serviceId);
		}
	}

	/// <summary>The system device: owner of the system services.</summary>
	public class SystemDeviceBrick : DeviceBrick
	{
		public IFunctionsProvider functionManager;

		public bool IsInSynchroMode { get; set; }
	}
}

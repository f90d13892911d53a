#region Using Directives

using System;

using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;

using DD.SysDev.Architecture;
using DD.SysDev.System;

using ParametersManager.Valorizations.Attributes;

using Nano3DriveV1DeviceServices.Common;


#endregion

namespace Nano3SystemServices.Connect
{
	#region Constants

	/// <summary>
	/// RefreshConfigurationProduct.
	/// </summary>
	class RefreshConfigurationProduct : AsynchronousService
	{
		#region Constants

		/// <summary>
		/// Service identifier.
		/// </summary>
		private const string REFRESH_CONFIGURATION_SERVICE_ID = "RefreshConfigurationSystem";

		private const string SUB_REFRESH_CONFIGURATION_SERVICE_ID = "RefreshConfigurationDevice";
		private const string SUB_REFRESH_CONFIGURATION_SERVICE_ID_BASIC = "RefreshConfigurationBasicDevice";

		private string serviceId;

		private IAttribute isStandardModeAttr;

		#endregion

		#region Fields

		/// <summary>
		/// The system device
		/// </summary>
		private readonly IDeviceBrick systemDevice;

		private IDeviceBrick currentDevice;
  
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="RefreshConfigurationProduct"/> class.
		/// </summary>
		/// <param name="serviceOwner">The service owner.</param>
		public RefreshConfigurationProduct(IDeviceBrick serviceOwner)
			: base(REFRESH_CONFIGURATION_SERVICE_ID, serviceOwner)
		{
			systemDevice = serviceOwner;
		}

		#endregion

		#region Methods (Protected)

		/// <summary>
		/// Actions before service launching.
		/// </summary>
		/// <param name="arguments">The arguments.</param>
		/// <returns>True if initialize done with success, otherwise false.</returns>
		public override bool BeforeRun(params object[] arguments)
		{
			bool result = false;

			// "YES" in any letter case selects the basic refresh; any other value selects the full
			// one. If the attribute is missing, serviceId keeps its earlier value.
			isStandardModeAttr = systemDevice.ParametersManager.GetModel("Topology").GetConfiguration("System_Current").GetSubConfiguration("Drive_Current").GetParameter("Drive_Identification").GetAttribute("Drive_IsStandardMode");

			if (isStandardModeAttr != null)
			{
				if (isStandardModeAttr.AsString().Equals(("YES"), StringComparison.OrdinalIgnoreCase))
				{
					serviceId = SUB_REFRESH_CONFIGURATION_SERVICE_ID_BASIC;
				}
				else
				{
					serviceId = SUB_REFRESH_CONFIGURATION_SERVICE_ID;
				}
			}



			// Only a system with exactly one sub-device proceeds; zero or several return false. A
			// sub-device lacking the service also returns false, but currentDevice is still set.
			if (systemDevice.SubDevices != null && systemDevice.SubDevices.Count == 1)
			{
				foreach (IDeviceBrick currDevice in systemDevice.SubDevices.Values)
				{
					currentDevice = currDevice;
			
					if (currentDevice.SynchronousServiceExists(serviceId))
					{

						
						result = currentDevice.InitSynchronousDeviceService(serviceId);
					}
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Actions after service launching.
		/// </summary>
		/// <param name="interupted">Is service interupted ?</param>
		/// <param name="arguments">The arguments.</param>
		/// <returns>Results.</returns>
		public override object[] AfterRun(bool interupted, params object[] arguments)
		{
			// Relies on BeforeRun having set currentDevice.
			currentDevice.EndSynchronousDeviceService(serviceId);
			return new object[] {  };
		}

		/// <summary>
		/// On run.
		/// </summary>
		/// <param name="arguments">The arguments.</param>
		protected override void OnRun(params object[] arguments)
		{
			// The Operate tab is disabled for the refresh and re-enabled in finally, so it comes
			// back even when the refresh throws; exceptions are rethrown unchanged.
			try
			{

				//Disable OperateTab for refresh 
				if (this.kernel != null)
				{
                    kernel.ServicesManager.ExecuteInternalService("DeviceView.TabsPanel.EnableTab", "DEV#Drive", "OperateTab", false);
				}


				//launch device refresh configuration with execution evaluation
				object[] parsedResults = currentDevice.ExecuteSynchronousDeviceService(serviceId);

				if (parsedResults != null && parsedResults.Length > 0)
				{
					bool isSuccedeed = (bool)parsedResults[0];					
				}

			}
			catch (Exception)
			{

				throw;
			}
			finally
			{
				//enable the OperateTab
				if (this.kernel != null)
				{
                    kernel.ServicesManager.ExecuteInternalService("DeviceView.TabsPanel.EnableTab", "DEV#Drive", "OperateTab", true);
				}
			}

		}
		#endregion
	}

	#endregion

}

#region Using Directives


using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;

using DD.SysDev.Architecture;
using DD.SysDev.System;

using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;
using Ps3ParametersManager;
using System.Collections.Generic;


#endregion

namespace Nano3SystemServices.Loader
{
	#region Constants

	/// <summary>
	/// LoaderConfigureDevices.
	/// </summary>
	public class LoaderConfigureDevices : SynchronousService
	{
		#region Fields

		/// <summary>
		/// The system device
		/// </summary>
		private readonly IDeviceBrick systemDevice;
	
			  
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="LoaderConfigureDevices"/> class.
		/// </summary>
		/// <param name="serviceOwner">The service owner.</param>
		public  LoaderConfigureDevices(IArchitectureElement serviceOwner)
			: base("LoaderConfigureDevices", serviceOwner)
		{
			systemDevice = (IDeviceBrick)serviceOwner;
		}

		
		#endregion

		#region Methods (Protected)

		/// <summary>
		/// Execute the service.
		/// </summary>
		/// <param name="arguments">The arguments.</param>
		/// <returns>
		/// The service results.
		/// </returns>
		protected override object[] DoExecute(params object[] arguments)
		{
			IDeviceBrick device=null;
			// arguments[0] must be a DeviceStructure.
			DeviceStructure firmwareStructure = (DeviceStructure)arguments[0];
			// Only the first sub-device is configured; at least one must exist, since device is
			// used without a null check.
			foreach ( IDeviceBrick subDevice in systemDevice.SubDevices.Values)
			{
				device = subDevice;
				break;
			}
				IModel deviceConfigurationModel = device.ParametersManager.GetModel("DeviceParameters");
				IPs3ParametersManagerPort deviceParametersManager = device.ParametersManager as IPs3ParametersManagerPort;
				// Consistency is turned off before the first file is written and back on after
				// the last, or after a file that fails.
				deviceParametersManager.DisableConsistency();
				try
				{
					foreach (LoaderConfigWrapper deviceConfiguration in firmwareStructure.Configuration)
					{
						foreach (KeyValuePair<string, string> configFile in deviceConfiguration.ConfigFiles)
						{
							// Each file's hex text is converted to bytes and stored under its key with
							// version "V1".
							deviceConfigurationModel.SetFileContent(configFile.Key, "V1", HexaTool.HexaStringToByteArray(configFile.Value));
						}
					}
				}
				finally
				{
					deviceParametersManager.EnableConsistency();
				}
			

			// Always reports true; failures surface only as exceptions.
			return new object[] { true };
		}

		#endregion
	}

	#endregion
}

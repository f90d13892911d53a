#region Using Directives

using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;
using Nano3SystemServices.Properties;

#endregion

namespace Nano3SystemServices.Upload
{
	/// <summary>
	/// Base of the transfers run by a service of the single drive sub-device.
	/// </summary>
	public class TransfertProduct : AsynchronousService
	{
		#region Constants

		/// <summary>
		/// Exact path of the standard mode attribute of the current topology.
		/// </summary>
		private const string IS_STANDARD_MODE_PATH = "MDL#Topology|CFG#System_Current|CFG#Drive_Current|PRM#Drive_Identification|ATB#Drive_IsStandardMode";

		#endregion

		#region Fields

		/// <summary>
		/// The system device
		/// </summary>
		protected readonly SystemDeviceBrick systemDevice;

		/// <summary>
		/// The drive service that makes the transfer
		/// </summary>
		private readonly string driveServiceId;

		/// <summary>
		/// The single drive sub-device
		/// </summary>
		protected IDeviceBrick driveDevice;

		/// <summary>
		/// The standard mode attribute of the current topology
		/// </summary>
		protected IAttribute isStandardModeAttr;

		/// <summary>
		/// Whether the transfer succeeded
		/// </summary>
		protected bool tranferSuceeded;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="TransfertProduct"/> class.
		/// </summary>
		/// <param name="serviceId">The service identifier.</param>
		/// <param name="serviceOwner">The service owner.</param>
		/// <param name="driveServiceId">The drive service that makes the transfer.</param>
		public TransfertProduct(string serviceId, SystemDeviceBrick serviceOwner, string driveServiceId)
			: base(serviceId, serviceOwner)
		{
			systemDevice = serviceOwner;
			this.driveServiceId = driveServiceId;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Takes the single sub-device and the standard mode attribute.
		/// </summary>
		/// <param name="arguments">The arguments.</param>
		/// <returns>True when the drive offers the transfer service.</returns>
		public override bool BeforeRun(params object[] arguments)
		{
			isStandardModeAttr = systemDevice.ParametersManager.GetAttribute(IS_STANDARD_MODE_PATH);
			driveDevice = null;
			if (systemDevice.SubDevices.Count == 1)
			{
				foreach (IDeviceBrick device in systemDevice.SubDevices.Values)
				{
					driveDevice = device;
				}
			}
			return driveDevice != null && driveDevice.SynchronousServiceExists(driveServiceId);
		}

		/// <summary>
		/// Reports a failed transfer.
		/// </summary>
		/// <param name="arguments">The arguments.</param>
		protected override void OnRun(params object[] arguments)
		{
			if (!tranferSuceeded)
			{
				kernel.ServicesManager.NotifyError(ErrorLevel.Fatal, Resources.DEFAULT_CONNEXION);
			}
		}

		/// <summary>
		/// Actions after the transfer.
		/// </summary>
		/// <param name="interupted">Is service interupted ?</param>
		/// <param name="arguments">The arguments.</param>
		/// <returns>Whether the transfer succeeded.</returns>
		public override object[] AfterRun(bool interupted, params object[] arguments)
		{
			return new object[] { tranferSuceeded };
		}

		#endregion
	}
}

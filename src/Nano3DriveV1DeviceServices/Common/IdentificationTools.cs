#region Using Directives

using DD.SysDev.Architecture;

#endregion

namespace Nano3DriveV1DeviceServices.Common
{
	/// <summary>
	/// Identification tools of a device.
	/// </summary>
	public class IdentificationTools
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="IdentificationTools"/> class.
		/// </summary>
		/// <param name="device">The device.</param>
		/// <param name="serviceId">The calling service identifier.</param>
		public IdentificationTools(DeviceBrick device, string serviceId)
		{
		}

		#endregion
	}
}

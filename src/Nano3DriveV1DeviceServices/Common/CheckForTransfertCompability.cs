#region Using Directives

using System;

using DD.SysDev.Architecture;

using ParametersManager.Valorizations.Attributes;

#endregion

namespace Nano3DriveV1DeviceServices.Common
{
	/// <summary>
	/// Reads the ten compatibility words of the drive and of a configured device.
	/// </summary>
	public class CheckForTransfertCompability
	{
		#region Constants

		/// <summary>
		/// Register of the first word of the drive's compatibility block.
		/// </summary>
		private const uint COMPATIBILITY_ADDRESS = 3300;

		/// <summary>
		/// Model parameters of the compatibility words, in the order of the block.
		/// </summary>
		private static readonly string[] COMPATIBILITY_PARAMETERS = { "NCV", "VCAL", "C1CT", "PWVU", "PCN9", "PCNA", "PCNB", "SPN", "VGP", "VFD" };

		/// <summary>
		/// Number of compatibility words.
		/// </summary>
		public readonly int COMPATIBILITYCOUNT = 10;

		#endregion

		#region Fields

		/// <summary>
		/// The device that talks to the drive
		/// </summary>
		private readonly DeviceBrick device;

		/// <summary>
		/// Number of objects of a read
		/// </summary>
		private readonly int objectCount;

		/// <summary>
		/// The request name of a read
		/// </summary>
		private readonly string requestName;

		/// <summary>
		/// The configured device whose words are compared with the drive's
		/// </summary>
		public DeviceBrick deviceToUpload;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="CheckForTransfertCompability"/> class.
		/// </summary>
		/// <param name="device">The device that talks to the drive.</param>
		/// <param name="objectCount">The number of objects of a read.</param>
		/// <param name="requestName">The request name of a read.</param>
		public CheckForTransfertCompability(DeviceBrick device, int objectCount, string requestName)
		{
			this.device = device;
			this.objectCount = objectCount;
			this.requestName = requestName;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Reads the compatibility block of the drive.
		/// </summary>
		/// <returns>The ten words, or null when the read fails.</returns>
		public ushort[] GetDriveCompatibilityDatas()
		{
			object[] readResult = device.ProtocolsManager.ExecuteCommunicationService("IocReadObject", COMPATIBILITY_ADDRESS, (byte)objectCount,
				(byte)(COMPATIBILITYCOUNT * 2), (byte)1, (byte)0, requestName);
			if (readResult == null || readResult.Length != 2 || !(bool)readResult[0])
			{
				return null;
			}
			byte[] bytes = (byte[])readResult[1];
			ushort[] result = new ushort[COMPATIBILITYCOUNT];
			for (int i = 0; i < COMPATIBILITYCOUNT; i++)
			{
				result[i] = (ushort)(bytes[i * 2] << 8 | bytes[i * 2 + 1]);
			}
			return result;
		}

		/// <summary>
		/// Gives the compatibility words of the configured device's model.
		/// </summary>
		/// <returns>The ten words.</returns>
		public ushort[] GetDeviceCompatibilityDatas()
		{
			ushort[] result = new ushort[COMPATIBILITYCOUNT];
			for (int i = 0; i < COMPATIBILITYCOUNT; i++)
			{
				IAttribute value = deviceToUpload.ParametersManager.GetAttribute("MDL#DeviceParameters|CFG#RAM|PRM#" + COMPATIBILITY_PARAMETERS[i] + "|ATB#Value");
				result[i] = Convert.ToUInt16(value.AsObject());
			}
			return result;
		}

		#endregion
	}
}

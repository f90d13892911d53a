/*
 * Connects to the drive and decides whether the physical topology is usable. It reads the drive's
 * compatibility data through a CheckForTransfertCompability helper. If sub-devices exist, it takes
 * the first one, reads its data and compares the two arrays. Entries 0, 1, 2, 3 and 7 must match,
 * and entries 8 and 9 choose the mode attributes in the extra-data parameter model. With no
 * sub-device, drive entries 8 and 9 are checked against the highest supported VGP value instead.
 * The result pair is the check outcome and whether a device was found.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;

using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

using DD.FM;
using DD.FM.Architecture;
using DD.ProtMgr;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using DD.SysDev.System;

using Nano3DriveV1DeviceServices.Common;

using ParametersManager;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;

using Nano3SystemServices.Properties;

#endregion

namespace Nano3SystemServices.Identification
{
	/// <summary>
	/// Connect the drive and check topology
	/// </summary>
	[DefaultService(true)]
	class CheckPhysicalTopology : SynchronousService
	{
		#region Constants

		/// <summary>
		/// Service identifier.
		/// </summary>
		private const string SERVICE_ID = "CheckPhysicalTopology";
		/// <summary>
		/// List of supported VGP strings read by TestListOfVGPSupported and parsed as unsigned
		/// 16-bit values.
		/// </summary>
		private const string SUPPORTED_VGP = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_VGP|PPT#SupportedValues";
		private const string EXTRADATAPM = "ATV12#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";

		/// <summary>
		/// DowngradedCom, DowngradedMode and CompatibilityMode attributes in the extra-data
		/// parameter model, written by TestDeviceVGP and TestListOfVGPSupported.
		/// </summary>
		private const string DOWNGRADEDCOMPATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#DowngradedCom|ATB#value";
		private const string DOWNGRADEDMODEPATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#DowngradedMode|ATB#value";
		private const string COMPATIBILITYMODEPATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#CompatibilityMode|ATB#value";

		/// <summary>
		/// String values written to the DowngradedMode attribute.
		/// </summary>
		private const string _DRIVE_LESS_MODE = "DRIVE_LESS";
		private const string _DOWNLOAD_ONLY_MODE = "DOWNLOAD_ONLY";
		private const string _DRIVE_SUP_MODE = "DRIVE_SUP";
		private const string _NONE_MODE = "NONE";

		/// <summary>
		/// String values written to the CompatibilityMode attribute; DRIVE_SUP and DRIVE_LESS are
		/// the same strings as the matching DowngradedMode values.
		/// </summary>
		private const string _NUTRAL_CMPT_MODE = "NUTRAL";
		private const string _DRIVE_SUPR_CMPT_MODE = "DRIVE_SUP";
		private const string _DRIVE_LESS_CMPT_MODE = "DRIVE_LESS";
		private const string _DRIVE_INCONST_CMPT_MODE = "DRIVE_INCONSISTENT";
		private const string _DEVICE_INCONST_CMPT_MODE = "DEVICE_INCONSISTENT";		
		#endregion

		#region Fields
		/// <summary>
		/// Typed as DeviceBrick, but the constructor casts the owner to SystemDeviceBrick, so any
		/// other owner type throws InvalidCastException there.
		/// </summary>
		private readonly DeviceBrick deviceBrick = null;

		/// <summary>
		/// Supplies both compatibility arrays; its deviceToUpload must be set before
		/// GetDeviceCompatibilityDatas is called.
		/// </summary>
		private readonly CheckForTransfertCompability transfertCompatibility;

		private readonly IdentificationTools identificationTools;


		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="CheckPhysicalTopology"/> class.
		/// </summary>
		/// <param name="serviceOwner">
		/// The service owner.
		/// </param>
		public CheckPhysicalTopology(IDeviceBrick serviceOwner) : base(SERVICE_ID, serviceOwner)
		{
			deviceBrick = (SystemDeviceBrick)serviceOwner;
			transfertCompatibility = new CheckForTransfertCompability(deviceBrick, 1, SERVICE_ID);
			identificationTools = new IdentificationTools(deviceBrick, SERVICE_ID);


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
			Stopwatch linksw = new Stopwatch();
			linksw.Start();
			bool result = true;
			bool deviceIdentified = false;

			// These arrays are replaced by the ref helpers, so their initial size matters only if
			// a read is skipped.
			ushort[] driveCompatData = new ushort[transfertCompatibility.COMPATIBILITYCOUNT];
			ushort[] deviceCompatData = new ushort[transfertCompatibility.COMPATIBILITYCOUNT];
			Trace.WriteLine("ATV12::Check Topology started...");
			// Only a reply with at least two entries is examined; otherwise the method returns
			// true and false without notifying anything.
			object[] results = deviceBrick.protocolsManager.Connect();

			if (results != null && results.Length > 1)
			{
				bool resultBrickCommunication = (bool)results[0];

				if (resultBrickCommunication)
				{
					Trace.WriteLine("ATV12::Check Topology -- Connection Successful");
					// Every later step is chained with &&, so once a read or test fails the
					// remaining ones are skipped.
					result = result && GetDriveCompatData(ref driveCompatData);

					//device detected
					if (deviceBrick.SubDevices.Count != 0)
					{
						deviceIdentified = true;
						// Only the first sub-device is checked because of the break below.
						foreach (IDeviceBrick device in deviceBrick.SubDevices.Values)
						{
							DeviceBrick deviceBrickInSubdevice = (DeviceBrick)device;
							transfertCompatibility.deviceToUpload = deviceBrickInSubdevice;
							result = result && GetDeviceCompatData(ref deviceCompatData);
							// The device array is filled before the comparison because each test
							// reads it.
							result = result && TestCompatibilityData(deviceCompatData, driveCompatData);
							// TestDeviceVGP always returns true; it runs only to set the mode
							// attributes.
							result = result && TestDeviceVGP(deviceCompatData, driveCompatData);
							linksw.Stop();
							break;
						}
					}
					//no device detected
					else
					{
						// Without a sub-device, the check falls back to the supported VGP list.
						result = result && TestListOfVGPSupported(driveCompatData);
					}
					deviceBrick.protocolsManager.Disconnect();
					if (!result)
					{
						Trace.WriteLine("Check Topology failed : topology dismatch");
						kernel.ServicesManager.NotifyError(ErrorLevel.Fatal, Resources.TOPO_DISMATCH);
					}
				}
				//wrong connexion
				else
				{
					result = false;
					Trace.WriteLine("Check Topology failed : default connexion");
					kernel.ServicesManager.NotifyError(ErrorLevel.Fatal, Resources.DEFAULT_CONNEXION);
				}
			}
			// In branches that never reach the Stop call, the stopwatch is still running when it
			// is read here.
			Trace.WriteLine("Check Topology finish Time=" + linksw.ElapsedMilliseconds);

			return new object[] { result, deviceIdentified };
		}

		/// <summary>
		/// Resets the three mode attributes to false, NONE and NUTRAL, then sets DowngradedCom
		/// when a mode below is picked from entries 8 and 9. Always returns true.
		/// </summary>
		private bool TestDeviceVGP(ushort[] deviceCompatData, ushort[] driveCompatData)
		{
			IAttribute downgradedComAttr;
			IAttribute DowngradedModeAttr;
			IAttribute CompatibilityModeAttr;

			bool result = true;
			IParametersManagerPort PMPort = kernel.ElementsProvider.GetElement<ParametersManagerBrick>(EXTRADATAPM);

			downgradedComAttr = (IAttribute)PMPort.GetElement(DOWNGRADEDCOMPATH);
			downgradedComAttr.ChangeFrom(this, false);
			DowngradedModeAttr = (IAttribute)PMPort.GetElement(DOWNGRADEDMODEPATH);
			DowngradedModeAttr.ChangeFromString(this, _NONE_MODE);
			CompatibilityModeAttr = (IAttribute)PMPort.GetElement(COMPATIBILITYMODEPATH);
			CompatibilityModeAttr.ChangeFromString(this, _NUTRAL_CMPT_MODE);

			// DowngradedCom is set whenever entries 8 differ, or the device's entry 8 is below the
			// drive's entry 9.
			downgradedComAttr.ChangeFrom(this, deviceCompatData[8] != driveCompatData[8] || deviceCompatData[8] < driveCompatData[9]);

			// Example: device[8]=5, drive[8]=3 gives DRIVE_LESS; if device[9]=4, which exceeds 3,
			// CompatibilityMode becomes DEVICE_INCONSISTENT.
			if (deviceCompatData[8] > driveCompatData[8])
			{
				DowngradedModeAttr.ChangeFromString(this, _DRIVE_LESS_MODE);
				CompatibilityModeAttr.ChangeFromString(this, _DRIVE_LESS_CMPT_MODE);
				if (deviceCompatData[9] > driveCompatData[8])
				{
					CompatibilityModeAttr.ChangeFromString(this, _DEVICE_INCONST_CMPT_MODE);
				}
			}
			else if (deviceCompatData[8] < driveCompatData[9])
			{
				// Example: device[8]=1, drive[9]=2, drive[8]=3 gives DOWNLOAD_ONLY and, since 3 >
				// 1, DRIVE_INCONSISTENT; otherwise CompatibilityMode stays NUTRAL.
				DowngradedModeAttr.ChangeFromString(this, _DOWNLOAD_ONLY_MODE);
				if (driveCompatData[8] > deviceCompatData[8])
				{
					CompatibilityModeAttr.ChangeFromString(this, _DRIVE_INCONST_CMPT_MODE);
				}
			}
			else if (deviceCompatData[8] < driveCompatData[8] && deviceCompatData[8] >= driveCompatData[9])
			{
				// Reached for drive[9] <= device[8] < drive[8]. When device[8] equals drive[8] and
				// is at least drive[9], the modes stay NONE and NUTRAL and DowngradedCom false.
				DowngradedModeAttr.ChangeFromString(this, _DRIVE_SUP_MODE);
				CompatibilityModeAttr.ChangeFromString(this, _DRIVE_SUPR_CMPT_MODE);
			}
			return result;
		}

		private bool TestCompatibilityData(ushort[] deviceCompatData, ushort[] driveCompatData)
		{
			bool deviceCompatible = true;
			// These indexes are compared without an early exit; any single mismatch makes the
			// result false.
			ushort[] codIds = { 0, 1, 2, 3, 7 };
			for (byte i = 0; i < codIds.Length; i++)
			{
				int codInd = codIds[i];
				if (deviceCompatData[codInd] != driveCompatData[codInd])
				{
					deviceCompatible = false;
				}
			}
			return deviceCompatible;
		}

		private bool TestListOfVGPSupported(ushort[] driveCompatData)
		{
			bool VGPin = false;
			ushort maxVGPValue = 0;
			ushort currentVGPValue;
			IAttribute supportedVGP = deviceBrick.ParametersManager.GetAttribute(SUPPORTED_VGP);

			List<string> VGPList = (List<string>)supportedVGP.AsObject();

			foreach (string vgp in VGPList)
			{
				// A failed parse leaves zero, which never beats the maximum, so unparsable entries
				// are ignored; an empty list gives a maximum of 0.
				UInt16.TryParse(vgp, out currentVGPValue);
				if (currentVGPValue > maxVGPValue)
				{
					maxVGPValue = currentVGPValue;
				}
			}
			// Example: supported {2, 4} with drive[8]=5 and drive[9]=3 fails this test, passes the
			// next, and marks DowngradedCom with DRIVE_SUP.
			if (maxVGPValue >= driveCompatData[8])
			{
				VGPin = true;
			}
			else if (maxVGPValue >= driveCompatData[9])
			{
				VGPin = true;
				// CompatibilityMode is not written on this path.
				IParametersManagerPort PMPort = kernel.ElementsProvider.GetElement<ParametersManagerBrick>(EXTRADATAPM);

				IAttribute downgradedComAttr = (IAttribute)PMPort.GetElement(DOWNGRADEDCOMPATH);
				downgradedComAttr.ChangeFrom(this, true);
				IAttribute DowngradedModeAttr = (IAttribute)PMPort.GetElement(DOWNGRADEDMODEPATH);
				DowngradedModeAttr.ChangeFromString(this, _DRIVE_SUP_MODE);
			}
			return VGPin;
		}

		#endregion
		private bool GetDriveCompatData(ref ushort[] driveCompatData)
		{
			bool result = false;
			// Replaces the caller's array; success requires a non-null array of exactly
			// COMPATIBILITYCOUNT entries.
			driveCompatData = transfertCompatibility.GetDriveCompatibilityDatas();
			if (driveCompatData != null && driveCompatData.Length == transfertCompatibility.COMPATIBILITYCOUNT)
			{
				result = true;
			}
			return result;
		}

		private bool GetDeviceCompatData(ref ushort[] deviceCompatData)
		{
			bool result = false;
			// Reads from the sub-device last assigned to deviceToUpload, with the same length rule
			// as the drive read.
			deviceCompatData = transfertCompatibility.GetDeviceCompatibilityDatas();
			if (deviceCompatData != null && deviceCompatData.Length == transfertCompatibility.COMPATIBILITYCOUNT)
			{
				result = true;
			}
			return result;

		}

	}
}

#region Using Directives

using System.Collections;
using System.Linq;

using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;

using DD.SysDev.Architecture;
using DD.SysDev.System;

using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;

#endregion

namespace Nano3SystemServices.Common
{
	#region Constants

	/// <summary>
	/// Check Compatibility Data.
	/// </summary>
	public class CheckCompatibilityData : SynchronousService
	{
		#region Constants

		/// <summary>
		/// The COD_PATH: path to service COD.
		/// </summary>
		private const string COD_PATH = "MDL#Topology|CFG#System_Current|CFG#Drive_Current|PRM#Drive_Identification|ATB#COD";
		/// <summary>
		/// prefix path
		/// </summary>
		private const string PATH_PREFIX = "MDL#Topology|CFG#System_Current|CFG#Drive_Current|PRM#Drive_Identification|ATB#Drive_";

		#endregion

		#region Fields

		/// <summary>
		/// The system device
		/// </summary>
		private readonly SystemDeviceBrick systemDevice;
 
		/// <summary>
		/// Topology parameters manager port
		/// </summary>
		private readonly IParametersManagerPort topologyPM;
		/// <summary>
		/// The UInt16 attribute, used for the conversion data
		/// </summary>
		private UInt16Attribute uInt16AttributeForConversion;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="CheckCompatibilityData"/> class.
		/// </summary>
		/// <param name="serviceOwner">The service owner.</param>
		public CheckCompatibilityData(IArchitectureElement serviceOwner) : base("CheckCompatibilityData", serviceOwner)
		{
			systemDevice = (SystemDeviceBrick)owner;
            topologyPM = systemDevice.ParametersManager;
			uInt16AttributeForConversion = new UInt16Attribute();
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
			ushort[] codData = GetUShortsFromHexaBuffer(topologyPM.GetAttribute(COD_PATH).AsString());
			ushort[] topologyData = { GetUShortFromDataId("NCVfromLoader"), GetUShortFromDataId("VCALfromLoader"), GetUShortFromDataId("C1CT"), GetUShortFromDataId("PWVU"),
				GetUShortFromDataId("PCN9"), GetUShortFromDataId("PCNA"), GetUShortFromDataId("PCNB"), GetUShortFromDataId("SPN"), GetUShortFromVGP(), GetUShortFromVFD() };
			CompatibilityTestResult Result = codData.SequenceEqual(topologyData) ? CompatibilityTestResult.Compatible : CompatibilityTestResult.Incompatible;

			return new object[] { Result };
		}

		/// <summary>
		/// Gets the UShorts from hexa buffer.
		/// </summary>
		/// <param name="compatibilityDataBuffer">The compatibility data buffer.</param>
		/// <returns>an ushort list</returns>
		private ushort[] GetUShortsFromHexaBuffer(string compatibilityDataBuffer)
		{
			// The buffer must hold at least 40 characters, ten groups of four hex digits; a
			// shorter one throws from Substring. A group that fails to convert leaves its entry 0.
			// Example: "000A0001..." gives 10, then 1.
			ushort[] result = new ushort[10];
          
			for (int i = 0; i < 10; i++)
			{
				string hexString = compatibilityDataBuffer.Substring(i * 4, 4);

				bool isOk = uInt16AttributeForConversion.ChangeFromHexString(null, hexString);

				if (isOk)
				{
					result[i] = (ushort)uInt16AttributeForConversion.AsObject();
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the U short from data id.
		/// </summary>
		/// <param name="dataId">The data id.</param>
		/// <returns>a U short value</returns>
		private ushort GetUShortFromDataId(string dataId)
		{
			ushort result = 0;

			// The path ends in "Drive_" + dataId, so "VGP" reads ATB#Drive_VGP. A value that does
			// not convert gives 0.
			IAttribute dataAttribute = topologyPM.GetAttribute(PATH_PREFIX + dataId);

			string valueString = dataAttribute.AsString();

			bool isOk = uInt16AttributeForConversion.ChangeFromString(null, valueString);

			if (isOk)
			{
				result = (ushort)uInt16AttributeForConversion.AsObject();
			
			}

			return result;
		}

		/// <summary>
		/// Gets the U short from VGP.
		/// </summary>
		/// <returns>a U short value</returns>
		private ushort GetUShortFromVGP()
		{
			ushort result = 0;

			ListOfStringsAttribute softwareModuleToLoad = topologyPM.GetAttribute("MDL#Topology|CFG#System_Current|CFG#Drive_Current|ATB#DeviceModuleToLoad") as ListOfStringsAttribute;

            // The first module name is used, and an empty list throws. After "data\Drive.V" is
            // removed, the rest must be a plain number or the result is 0.
            IList moduleList = softwareModuleToLoad.AsList();
			//module name is Drive.Vxxx.l5k
			string vgpValueAsString = ((string)moduleList[0]).Replace("data\\Drive.V", "");

			bool isOk = uInt16AttributeForConversion.ChangeFromString(null, vgpValueAsString);

			if (isOk)
			{
				ushort vgpValue = (ushort)uInt16AttributeForConversion.AsObject();
				if (vgpValue > 0)
				{
					// Returns the version minus one, with 0 kept at 0. Example: "data\Drive.V12"
					// gives 11.
					uInt16AttributeForConversion.ChangeFrom(null, vgpValue - 1);
				}
				result += (ushort)uInt16AttributeForConversion.AsObject();
			}

			return result;
		}

		/// <summary>
		/// Gets the U short from VFD.
		/// </summary>
		/// <returns>a U short value</returns>
		private ushort GetUShortFromVFD()
		{
			return GetUShortFromVGP();
		}

		#endregion
	}

	#endregion
}

/*
 * Exercises the topology services: choosing the device module to load, comparing compatibility
 * data, checking the physical topology and the communication mode, and the loader entry points.
 * Settings write the Temp and Current drive identification attributes, applicative and
 * communication-mode states, drive registers from 3300 to 3309, and RAM parameters; results are
 * read back from the same attribute paths. CheckPhysicalTopology answers two booleans, the match
 * result and the identified flag, and a failed match reports TOPO_DISMATCH while an offline drive
 * reports DEFAULT_CONNEXION.
 */
using System.Linq;
using DD.SysDev.System;
using Nano3SystemServices.Properties;
using Xunit;

namespace Nano3SystemServices.Tests
{
	public class TopologyTests
	{
		/// <summary>
		/// GetDevicesModulesToLoad works on the Temp configuration, while CheckCompatibilityData
		/// reads the Current one.
		/// </summary>
		private const string TEMP = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|";
		private const string IDENTIFICATION = TEMP + "PRM#Drive_Identification|ATB#Drive_";
		private const string CURRENT = "MDL#Topology|CFG#System_Current|CFG#Drive_Current|";
		private const string MODE = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#";
		private const string APPLICATIVE = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#";

		[Theory]
		[InlineData("", "", "V1.2IEXX", true, "YES", "Drive.V2Standard")]
		[InlineData("EXPERT_ONLY", "", "V1.2IEXX", true, "NO", "Drive.V2")]
		[InlineData("", "NO", "V1.4IEXX", true, "NO", "Drive.V4")]
		[InlineData("", "YES", "V1.1IEXX", true, "YES", "Drive.V1Standard")]
		[InlineData("", "YES", "V1.3IEXX", false, "YES", "")]
		public void GetDevicesModulesToLoadWritesTheModuleOfTheTopology(string switchMode, string mode, string firmware, bool matched, string modeAfter, string module)
		{
			// In these cases an empty SwitchMode keeps IsStandardMode, or fills YES when it is
			// empty, and EXPERT_ONLY forces NO; firmware V1.2 gives Drive.V2, plus Standard in
			// standard mode, while V1.3 matches nothing and leaves the module empty.
			using (TestHost host = new TestHost(APPLICATIVE + "SwitchMode=" + switchMode, IDENTIFICATION + "IsStandardMode=" + mode,
				IDENTIFICATION + "Reference=ATV12H075M2", IDENTIFICATION + "Firmware Version=" + firmware))
			{
				Assert.Equal(new object[] { matched }, host.Run("GetDevicesModulesToLoad"));
				Assert.Equal(modeAfter, host.Attribute(IDENTIFICATION + "IsStandardMode").AsString());
				Assert.Equal(module, host.Attribute(TEMP + "ATB#DeviceModuleToLoad").AsString());
			}
		}

		/// <summary>
		/// The second COD differs from the first only in its last four digits and the third only in
		/// its eighth four-digit group, and either change makes the data incompatible.
		/// </summary>
		[Theory]
		[InlineData("000A000B000C000D000E000F0010001100030003", CompatibilityTestResult.Compatible)]
		[InlineData("000A000B000C000D000E000F0010001100030004", CompatibilityTestResult.Incompatible)]
		[InlineData("000A000B000C000D000E000F0010001200030003", CompatibilityTestResult.Incompatible)]
		public void CheckCompatibilityDataComparesTheCodWithTheTopology(string cod, CompatibilityTestResult expected)
		{
			// Each identification gets 10 plus its index, so NCVfromLoader is 10 and SPN is 17,
			// and the Current module to load is Drive.V4.
			string[] ids = { "NCVfromLoader", "VCALfromLoader", "C1CT", "PWVU", "PCN9", "PCNA", "PCNB", "SPN" };
			using (TestHost host = new TestHost(ids.Select((id, i) => CURRENT + "PRM#Drive_Identification|ATB#Drive_" + id + "=" + (10 + i))
				.Concat(new[] { CURRENT + "PRM#Drive_Identification|ATB#COD=" + cod, CURRENT + "ATB#DeviceModuleToLoad=data\\Drive.V4" }).ToArray()))
			{
				Assert.Equal(new object[] { expected }, host.Run("CheckCompatibilityData"));
			}
		}

		[Fact]
		public void CheckPhysicalTopologyIdentifiesTheConfiguredDevice()
		{
			using (TestHost host = new TestHost())
			{
				Assert.Equal(new object[] { true, true }, host.Run("CheckPhysicalTopology"));
				// The check reads ten registers starting at 3300; with the default settings no
				// downgraded communication results and no error is reported.
				Assert.Contains("Drive read CheckPhysicalTopology @3300 x10", host.TraceText);
				Assert.Equal("False", host.Attribute(MODE + "DowngradedCom|ATB#value").AsString());
				Assert.Empty(host.Host.Kernel.ServicesManager.Errors);
			}
		}

		/// <summary>
		/// The drive's 3308 and 3309 values and the device's VGP and VFD values together choose
		/// both modes; for example, VGP 5 with VFD 1 gives DRIVE_LESS twice, while VFD 4 turns the
		/// compatibility mode to DEVICE_INCONSISTENT.
		/// </summary>
		[Theory]
		[InlineData("3308=3", "3309=1", "VGP|ATB#Value=5", "VFD|ATB#Value=1", "DRIVE_LESS", "DRIVE_LESS")]
		[InlineData("3308=3", "3309=1", "VGP|ATB#Value=5", "VFD|ATB#Value=4", "DRIVE_LESS", "DEVICE_INCONSISTENT")]
		[InlineData("3308=3", "3309=2", "VGP|ATB#Value=1", "VFD|ATB#Value=1", "DOWNLOAD_ONLY", "DRIVE_INCONSISTENT")]
		[InlineData("3308=3", "3309=1", "VGP|ATB#Value=2", "VFD|ATB#Value=1", "DRIVE_SUP", "DRIVE_SUP")]
		[InlineData("3308=3", "3309=1", "VGP|ATB#Value=3", "VFD|ATB#Value=0", "NONE", "NUTRAL")]
		public void TheVgpWordsGiveTheCommunicationMode(string drive8, string drive9, string device8, string device9, string downgradedMode, string compatibilityMode)
		{
			using (TestHost host = new TestHost(drive8, drive9, "MDL#DeviceParameters|CFG#RAM|PRM#" + device8, "MDL#DeviceParameters|CFG#RAM|PRM#" + device9))
			{
				Assert.Equal(new object[] { true, true }, host.Run("CheckPhysicalTopology"));
				Assert.Equal(downgradedMode, host.Attribute(MODE + "DowngradedMode|ATB#value").AsString());
				Assert.Equal(compatibilityMode, host.Attribute(MODE + "CompatibilityMode|ATB#value").AsString());
				Assert.Equal(downgradedMode != "NONE", host.Attribute(MODE + "DowngradedCom|ATB#value").AsBoolean());
			}
		}

		[Theory]
		[InlineData("3300=9", "3309=1", false, true, "NONE")]
		[InlineData("3307=9", "3309=1", false, true, "NONE")]
		[InlineData("3304=9", "3309=1", true, true, "NONE")]
		[InlineData("3308=4", "3309=1", true, false, "NONE")]
		[InlineData("3308=6", "3309=4", true, false, "DRIVE_SUP")]
		[InlineData("3308=6", "3309=5", false, false, "NONE")]
		public void TheDriveMustMatchTheDeviceOrTheSupportedVgpList(string register, string other, bool result, bool identified, string downgradedMode)
		{
			// The subdevices setting follows the expected identified flag; 9 in 3300 or 3307 fails
			// the match, 9 in 3304 does not, and 3308=6 with 3309=4 matches in DRIVE_SUP mode
			// while 3309=5 fails.
			using (TestHost host = new TestHost(register, other, identified ? "subdevices=1" : "subdevices=0"))
			{
				Assert.Equal(new object[] { result, identified }, host.Run("CheckPhysicalTopology"));
				Assert.Equal(result ? new string[0] : new[] { Resources.TOPO_DISMATCH }, host.Host.Kernel.ServicesManager.Errors);
				Assert.Equal(downgradedMode, host.Attribute(MODE + "DowngradedMode|ATB#value").AsString());
			}
		}

		[Fact]
		public void AnUnansweredDriveOrCompatibilityReadFailsTheTopology()
		{
			using (TestHost offline = new TestHost("drive=offline"), noBlock = new TestHost())
			{
				Assert.Equal(new object[] { false, false }, offline.Run("CheckPhysicalTopology"));
				Assert.Equal(new[] { Resources.DEFAULT_CONNEXION }, offline.Host.Kernel.ServicesManager.Errors);
				// Without register 3305 the compatibility read fails, so the first result is
				// false.
				noBlock.Host.Drive.Registers.Remove(3305);
				Assert.Equal(false, noBlock.Run("CheckPhysicalTopology")[0]);
			}
		}

		[Fact]
		public void LoaderConfigureDevicesSetsEachFileIntoTheDriveModel()
		{
			// Each config file is a hex string that becomes the bytes of a file under
			// MDL#DeviceParameters in the drive model.
			DeviceStructure structure = new DeviceStructure();
			structure.Configuration.Add(new LoaderConfigWrapper());
			structure.Configuration[0].ConfigFiles["Config1"] = "0A0B";
			structure.Configuration[0].ConfigFiles["Config2"] = "FF";
			using (TestHost host = new TestHost())
			{
				Assert.Equal(new object[] { true }, host.Run("LoaderConfigureDevices", structure));
				Assert.Equal(new byte[] { 0x0A, 0x0B }, host.Host.DriveModel.Files["MDL#DeviceParameters|Config1"]);
				Assert.Equal(new byte[] { 0xFF }, host.Host.DriveModel.Files["MDL#DeviceParameters|Config2"]);
				string trace = host.TraceText;
				// Consistency is disabled before the first file is set and enabled only after the
				// last one.
				Assert.True(trace.IndexOf("Consistency disabled") < trace.IndexOf("File Config1 V1") && trace.IndexOf("File Config2 V1") < trace.IndexOf("Consistency enabled"));
			}
		}

		[Fact]
		public void LoaderSetTopologyDecodesTheCompatibilityData()
		{
			using (TestHost host = new TestHost(IDENTIFICATION + "IsStandardMode=YES", APPLICATIVE + "CurrentUC=Connect"))
			{
				// Setting the topology from loader data switches standard mode from YES to NO,
				// fills the identification words, and leaves CurrentUC unchanged.
				Assert.Equal(new object[] { true }, host.Run("LoaderSetTopology", new DeviceStructure { CompatibilityData = "000A01000003000400050006000700080102FFFF" }));
				Assert.Equal("NO", host.Attribute(IDENTIFICATION + "IsStandardMode").AsString());
				Assert.Equal(new[] { "10", "256", "0", "258" }, new[] { "NCVfromLoader", "VCALfromLoader", "C1CT", "VGP" }.Select(id => host.Attribute(IDENTIFICATION + id).AsString()));
				Assert.Equal("Connect", host.Attribute(APPLICATIVE + "CurrentUC").AsString());
			}
		}

		[Fact]
		public void LoaderGetProtocolIDAnswersIoc()
		{
			using (TestHost host = new TestHost())
			{
				// The loader protocol id is always the string IOC.
				Assert.Equal(new object[] { "IOC" }, host.Run("LoaderGetProtocolID"));
			}
		}
	}
}

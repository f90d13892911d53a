/*
 * Checks the drive-level system services (refresh, upload, state polling and the
 * synchronized-parameter answers), judging each by its return value, its trace text and the model
 * attributes it writes. The standard-mode setting, in any letter case, chooses between the basic
 * and the full drive service. ForwardingService shows how a SynchronousConnectService reaches a
 * drive service through DoExecuteOnDevice, which forwards only when exactly one subdevice is
 * configured.
 */
using System.Text.RegularExpressions;
using System.Threading;
using ArchitectureLayer.Services;
using Nano3SystemServices.Connect;
using Nano3SystemServices.Properties;
using Xunit;

namespace Nano3SystemServices.Tests
{
	public class DriveServicesTests
	{
		/// <summary>
		/// The standard-mode value, such as yes or NO, is appended after the equals sign.
		/// </summary>
		private const string STANDARD_MODE = "MDL#Topology|CFG#System_Current|CFG#Drive_Current|PRM#Drive_Identification|ATB#Drive_IsStandardMode=";
		private const string NCV_VALUE = "MDL#DeviceParameters|CFG#RAM|PRM#NCV|ATB#Value";

		/// <summary>A service of another assembly forwarding to a drive service.</summary>
		private class ForwardingService : SynchronousConnectService
		{
			public ForwardingService(IServiceOwner serviceOwner, string driveServiceId) : base("Forwarding", serviceOwner, driveServiceId)
			{
			}

			/// <summary>
			/// The arguments go unchanged to the drive service named in the constructor.
			/// </summary>
			protected override object[] DoExecute(params object[] arguments)
			{
				return DoExecuteOnDevice(arguments);
			}
		}

		[Theory]
		[InlineData("yes", "RefreshConfigurationBasicDevice")]
		[InlineData("NO", "RefreshConfigurationDevice")]
		public void RefreshConfigurationSystemRefreshesTheDriveModelWithTheOperateTabDisabled(string mode, string driveService)
		{
			// Register 3300 is 42, so an NCV value of 42 afterwards shows the model was read back
			// from the drive.
			using (TestHost host = new TestHost(STANDARD_MODE + mode, "3300=42"))
			{
				Assert.Equal(new object[] { }, host.Run("RefreshConfigurationSystem"));
				// Carriage returns are removed so the newline makes the service name end the trace
				// line rather than match as a prefix.
				Assert.Contains("Device service execute " + driveService + "\n", host.TraceText.Replace("\r", ""));
				Assert.Contains("Device service end " + driveService, host.TraceText);
				Assert.Equal("42", host.Attribute(NCV_VALUE).AsString());
				// The operate tab is disabled before the refresh and enabled again after it, in
				// that order.
				Assert.Equal(new[] { new object[] { "DeviceView.TabsPanel.EnableTab", "DEV#Drive", "OperateTab", false }, new object[] { "DeviceView.TabsPanel.EnableTab", "DEV#Drive", "OperateTab", true } },
					host.Host.Kernel.ServicesManager.InternalServiceCalls);
			}
		}

		[Theory]
		[InlineData("RefreshConfigurationSystem", "subdevices=0")]
		[InlineData("RefreshConfigurationSystem", "subdevices=2")]
		[InlineData("StatesSynchro", "subdevices=0")]
		[InlineData("UploadSystem", "subdevices=0")]
		public void AServiceOfTheSingleDriveDoesNotRunWithoutIt(string serviceId, string subDevices)
		{
			// With zero or two subdevices there is no single drive, so the service returns null
			// and no device service runs.
			using (TestHost host = new TestHost(subDevices))
			{
				Assert.Null(host.Run(serviceId));
				Assert.DoesNotContain("Device service execute", host.TraceText);
			}
		}

		[Fact]
		public void StatesSynchroPollsUntilTheDriveNoLongerAnswers()
		{
			using (TestHost host = new TestHost())
			using (new Timer(state => host.Host.Drive.Online = false, null, 1500, Timeout.Infinite))
			{
				Assert.Equal(new object[] { }, host.Run("StatesSynchro"));
				string trace = host.TraceText;
				Assert.Equal(3, Regex.Matches(trace, "Device service execute StatesSynchro").Count);
				Assert.Contains("Drive read StatesSynchro @3201 x2: no answer", trace);
				Assert.Contains("Device service end StatesSynchro", trace);
			}
		}

		[Fact]
		public void TheSynchronizedParameterServicesAnswerTrue()
		{
			using (TestHost host = new TestHost())
			{
				Assert.Equal(new object[] { true }, host.Run("ReadSynchronizedParameter"));
				Assert.Equal(new object[] { true }, host.Run("WriteSynchronizedParameter"));
			}
		}

		[Theory]
		[InlineData("YES", "drive=online", "UploadBasicDevice", true)]
		[InlineData("no", "drive=online", "UploadDevice", true)]
		[InlineData("NO", "drive=offline", "UploadDevice", false)]
		public void UploadSystemUploadsTheDriveModel(string mode, string drive, string driveService, bool succeeded)
		{
			using (TestHost host = new TestHost(STANDARD_MODE + mode, drive, "3300=42"))
			{
				Assert.Equal(new object[] { succeeded }, host.Run("UploadSystem"));
				Assert.Contains("Device service execute " + driveService + "\n", host.TraceText.Replace("\r", ""));
				// A failed upload leaves NCV at 1 and reports DEFAULT_CONNEXION as the only error.
				Assert.Equal(succeeded ? "42" : "1", host.Attribute(NCV_VALUE).AsString());
				Assert.Equal(succeeded ? new string[0] : new[] { Resources.DEFAULT_CONNEXION }, host.Host.Kernel.ServicesManager.Errors);
			}
		}

		[Theory]
		[InlineData("subdevices=1", "StatesSynchro", true)]
		[InlineData("subdevices=0", "StatesSynchro", false)]
		[InlineData("subdevices=2", "StatesSynchro", false)]
		[InlineData("subdevices=1", "MissingService", false)]
		public void SynchronousConnectServiceForwardsToTheSingleDrive(string subDevices, string driveService, bool forwarded)
		{
			using (TestHost host = new TestHost(subDevices))
			{
				// The host's system owns the service; an unknown drive service or a subdevice
				// count other than one yields an empty array.
				ForwardingService service = new ForwardingService(host.Host.System, driveService);
				Assert.Equal(forwarded ? new object[] { true } : new object[] { }, service.Execute("argument"));
				Assert.Equal(forwarded, host.TraceText.Contains("Device service end StatesSynchro"));
			}
		}
	}
}

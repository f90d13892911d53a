/*
 * Exercises the CheckIsServiceAuthorized service through a TestHost built from key=value settings,
 * and checks both the ServiceResult it returns and the dialogs it raises. Each host is seeded with
 * a synchro flag, raw register values such as 10401, and command-state parameters that State
 * builds from a format string. Tests that expect a dialog set its button with Click before calling
 * the service, then compare host.Dialogs, which holds each dialog as its header, a colon and its
 * text. Several Disconnect tests first authorize ConnectCommandService so that Disconnect runs
 * against the state Connect leaves behind.
 */
using System.Linq;
using DD.SysDev.System;
using Nano3SystemServices.Properties;
using Xunit;

namespace Nano3SystemServices.Tests
{
	public class AuthorizationTests
	{
		/// <summary>
		/// The path ends in =true, so the string State builds from it is already a complete setting
		/// with its own value.
		/// </summary>
		private const string STATE = "MDL#Environment|CFG#ATVCommandState|PRM#State_{0}|ATB#command.state=true";
		/// <summary>
		/// Both warning parameters share this prefix; the attribute name and ATB#value are appended
		/// after PRM#.
		/// </summary>
		private const string WARNING = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#WarningStates|PRM#";
		private const string SAFETY_DIALOG_SHOWN = WARNING + "IsCommandInactivateSafetyDialogShown|ATB#value";
		private const string FIRMWARE_INCONSISTENCY = WARNING + "InactiveCommandInFirmwareInCompatibleMode|ATB#value";
		private const string ADC_VALUE = "MDL#DeviceParameters|CFG#RAM|PRM#ADC|ATB#Value";

		/// <summary>
		/// The service id is the only argument, and the first element of the answer is the
		/// ServiceResult the tests compare.
		/// </summary>
		private static object Authorize(TestHost host, string serviceId)
		{
			return host.Run("CheckIsServiceAuthorized", serviceId)[0];
		}

		private static string State(string name)
		{
			return string.Format(STATE, name);
		}

		[Fact]
		public void ConnectIsAuthorizedOnAnIdleDriveAndResetsTheWarningStates()
		{
			// Both warnings start true so the test can see Connect reset them to false.
			using (TestHost host = new TestHost("synchro=true", SAFETY_DIALOG_SHOWN + "=true", FIRMWARE_INCONSISTENCY + "=true"))
			{
				Assert.Equal(ServiceResult.Autorized, Authorize(host, "ConnectCommandService"));
				Assert.False(host.Attribute(SAFETY_DIALOG_SHOWN).AsBoolean());
				Assert.False(host.Attribute(FIRMWARE_INCONSISTENCY).AsBoolean());
				// The trace shows that Connect reads the ADC parameter from register 10401 of the
				// drive.
				Assert.Contains("Drive read ReadADCParameter @10401", host.TraceText);
				Assert.Empty(host.Dialogs);
			}
		}

		[Theory]
		[InlineData("ConnectCommandService", ServiceResult.Autorized)]
		[InlineData("RunCommandService", ServiceResult.Autorized)]
		[InlineData("DisconnectCommandService", ServiceResult.Autorized)]
		[InlineData("ChangePasswordService", ServiceResult.Autorized)]
		[InlineData("Nano3AutotuneLauncher", ServiceResult.Denied)]
		[InlineData("UnknownService", ServiceResult.Autorized)]
		public void OutsideSynchroOnlyTheAutotuneIsDenied(string serviceId, ServiceResult expected)
		{
			// The states and the 10401 value here deny Connect or Run in the synchro tests, yet
			// outside synchro only the autotune is denied and no dialog appears.
			using (TestHost host = new TestHost("synchro=false", "3201=4", "10401=2", State("MotorRunning"), State("NotReadyForGatingRequest_FastStop")))
			{
				Assert.Equal(expected, Authorize(host, serviceId));
				Assert.Empty(host.Dialogs);
			}
		}

		[Theory]
		[InlineData("ConnectCommandService", "MotorRunning", "10401=1", ServiceResult.Denied, "AUTHORIZED_OPERATION_TEXT")]
		[InlineData("ConnectCommandService", "LocalForcingActive", "10401=1", ServiceResult.Denied, "DCBStateActiveCommandPanel")]
		[InlineData("ConnectCommandService", "CurrentInjection", "10401=2", ServiceResult.Denied, "DCBStateActiveCommandPanel")]
		[InlineData("ConnectCommandService", "CurrentInjection", "10401=1", ServiceResult.Autorized, null)]
		[InlineData("RestoreNano3ConfigurationService", "CurrentInjection", "10401=1", ServiceResult.Denied, "AUTHORIZED_OPERATION_TEXT")]
		[InlineData("RestoreNano3ConfigurationService", "InFault", "10401=2", ServiceResult.Autorized, null)]
		[InlineData("Nano3AutotuneLauncher", "AutotuneRunning", "10401=1", ServiceResult.Denied, "AUTHORIZED_OPERATION_TEXT")]
		public void InSynchroAStateDeniesWithAMessage(string serviceId, string state, string adc, ServiceResult expected, string message)
		{
			// Every case also sets ReadyForGatingRequest and IsControlPanelActive, so only the
			// state under test and the 10401 value change the answer; for example,
			// CurrentInjection denies Connect with 10401=2 but authorizes it with 10401=1.
			using (TestHost host = new TestHost("synchro=true", adc, State(state), State("ReadyForGatingRequest"), State("IsControlPanelActive")))
			{
				// A denial shows one message box, so its OK answer must be set before the call.
				if (message != null)
				{
					host.Click("OK");
				}
				Assert.Equal(expected, Authorize(host, serviceId));
				// The expected dialog text is AUTHORIZED_OPERATION_HEADER, a colon, and the
				// resource that the case names, looked up through the ResourceManager.
				Assert.Equal(message == null ? new string[0] : new[] { Resources.AUTHORIZED_OPERATION_HEADER + ": " + Resources.ResourceManager.GetString(message) }, host.Dialogs);
			}
		}

		[Fact]
		public void TheEightGatedServicesAreDeniedWhileCurrentIsInjected()
		{
			string[] services = { "ChangePasswordService", "CreatePasswordService", "RemovePasswordService", "ExecuteNano3FactorySettingsService",
				"CustomizeNano3FactorySettingsService", "SaveNano3ConfigurationService", "RestoreNano3ConfigurationService", "PersonalisationServiceId" };
			using (TestHost host = new TestHost("synchro=true", State("CurrentInjection")))
			{
				// Each service raises one denial message, so one OK answer is queued per id, and
				// the dialog count must equal the list length.
				foreach (string serviceId in services)
				{
					host.Click("OK");
				}
				Assert.All(services, serviceId => Assert.Equal(ServiceResult.Denied, Authorize(host, serviceId)));
				Assert.Equal(services.Length, host.Dialogs.Count);
			}
		}

		[Theory]
		[InlineData("NotReadyForGatingRequest_FastStop", ServiceResult.Denied)]
		[InlineData("NotReadyForGatingRequest_DisableVolta", ServiceResult.Denied)]
		[InlineData("MotorRunning", ServiceResult.Autorized)]
		public void RunIsDeniedWhenALocalStopIsRequested(string state, ServiceResult expected)
		{
			// Only the two NotReadyForGatingRequest states deny Run, showing LOACLSTOP in a
			// CommandModeDialogBox; MotorRunning alone lets Run through with no dialog.
			using (TestHost host = new TestHost("synchro=true", State(state)))
			{
				if (expected == ServiceResult.Denied)
				{
					host.Click("OK");
				}
				Assert.Equal(expected, Authorize(host, "RunCommandService"));
				Assert.Equal(expected == ServiceResult.Denied ? new[] { "CommandModeDialogBox: " + Resources.LOACLSTOP } : new string[0], host.Dialogs);
			}
		}

		[Theory]
		[InlineData("ReadyForGatingRequest", "IsControlPanelActive", ServiceResult.Autorized)]
		[InlineData("ReadyForGatingRequest", "InFault", ServiceResult.Denied)]
		[InlineData("IsControlPanelActive", "IsControlPanelActive", ServiceResult.Denied)]
		public void TheAutotuneNeedsAReadyIdleDriveUnderThePanel(string state, string otherState, ServiceResult expected)
		{
			// IsControlPanelActive is always added, so the autotune is authorized only with
			// ReadyForGatingRequest set and no InFault; the third case lacks
			// ReadyForGatingRequest.
			using (TestHost host = new TestHost("synchro=true", State(state), State(otherState), State("IsControlPanelActive")))
			{
				if (expected == ServiceResult.Denied)
				{
					host.Click("OK");
				}
				Assert.Equal(expected, Authorize(host, "Nano3AutotuneLauncher"));
			}
		}

		[Fact]
		public void DisconnectWithContinuousInjectionIsDeniedFromTheCommandMode()
		{
			using (TestHost host = new TestHost("synchro=true"))
			{
				// Connecting first puts the host in command mode; register 10401 is then set to 2
				// directly in the drive registers before Disconnect is checked.
				Authorize(host, "ConnectCommandService");
				host.Host.Drive.Registers[10401] = 2;
				// Click returns the host, so the Cancel answer is set inline; the denial is
				// reported with DCBStateInActiveCommandPanel.
				Assert.Equal(ServiceResult.Denied, Authorize(host.Click("Cancel"), "DisconnectCommandService"));
				Assert.Equal(new[] { "CommandModeDialogBox: " + Resources.DCBStateInActiveCommandPanel }, host.Dialogs);
			}
		}

		[Fact]
		public void DisconnectAsksOnceForSafetyWhileThePanelIsActive()
		{
			using (TestHost host = new TestHost("synchro=true", State("IsControlPanelActive")))
			{
				Authorize(host, "ConnectCommandService");
				// With the panel active, Disconnect shows a safety dialog: OK denies it and leaves
				// SAFETY_DIALOG_SHOWN false, while Cancel authorizes it and sets the flag.
				Assert.Equal(ServiceResult.Denied, Authorize(host.Click("OK"), "DisconnectCommandService"));
				Assert.False(host.Attribute(SAFETY_DIALOG_SHOWN).AsBoolean());
				Assert.Equal(ServiceResult.Autorized, Authorize(host.Click("Cancel"), "DisconnectCommandService"));
				Assert.True(host.Attribute(SAFETY_DIALOG_SHOWN).AsBoolean());
				// Once the flag is true, this third Disconnect is authorized without asking, so
				// exactly two safety dialogs are recorded.
				Assert.Equal(ServiceResult.Autorized, Authorize(host, "DisconnectCommandService"));
				Assert.Equal(Enumerable.Repeat("CommandDisconnectSafetyDialogBox: ", 2), host.Dialogs);
			}
		}

		[Theory]
		[InlineData("InFault")]
		[InlineData("LocalForcingActive")]
		public void DisconnectOnlyNotifiesWithoutThePanelOrUnderLocalForcing(string state)
		{
			using (TestHost host = new TestHost("synchro=true", State(state)))
			{
				host.Run("CheckIsServiceAuthorized", "ConnectCommandService");
				// Dialogs from the Connect call are dropped so that only the Disconnect
				// notification is compared.
				host.Dialogs.Clear();
				// In these states Disconnect is authorized after a single OK notification.
				Assert.Equal(ServiceResult.Autorized, Authorize(host.Click("OK"), "DisconnectCommandService"));
				Assert.Equal(new[] { "CommandDisconnectOKSafetyDialogBox: " }, host.Dialogs);
			}
		}

		[Fact]
		public void DisconnectInFirmwareCompatibleModeDisablesTheContinuousInjection()
		{
			using (TestHost host = new TestHost("synchro=true", ADC_VALUE + "=2"))
			{
				Authorize(host, "ConnectCommandService");
				// Setting the firmware-inconsistency warning after Connect sends Disconnect down
				// its compatible-mode branch.
				host.Attribute(FIRMWARE_INCONSISTENCY).ChangeFrom(this, true);
				host.Host.Drive.Registers[10401] = 2;
				// Two OK answers are queued, one for the DCInjectionDisabled message and one for
				// the disconnect notification, and the call is still denied.
				Assert.Equal(ServiceResult.Denied, Authorize(host.Click("OK").Click("OK"), "DisconnectCommandService"));
				Assert.Equal(new[] { "CommandModeDialogBox: " + Resources.DCInjectionDisabled, "CommandDisconnectOKSafetyDialogBox: " }, host.Dialogs);
				// Afterwards register 10401 reads 1, register 8002 holds 2, and the ADC attribute
				// drops from 2 to 1, so both the drive and the model are updated.
				Assert.Equal(1, host.Host.Drive.Registers[10401]);
				Assert.Equal(2, host.Host.Drive.Registers[8002]);
				Assert.Equal("1", host.Attribute(ADC_VALUE).AsString());
			}
		}
	}
}

/*
 * Covers CheckOperationAllowed, which reads registers 3201 and 7121 from the drive and answers
 * with one boolean whether an operation may go on, plus the drive-in-fault dialog and the common
 * message box. Settings seed both registers, Click sets a dialog answer in advance, and the errors
 * sent to the ServicesManager are compared as resource strings. In some cases a drive in fault
 * offers a reset to factory settings, which writes register 8002.
 */
using System.Collections.Generic;
using DD.FM;
using Nano3SystemServices.Common;
using Nano3SystemServices.Common.DriveInFaultDialogBox;
using Nano3SystemServices.Properties;
using Xunit;

namespace Nano3SystemServices.Tests
{
	public class OperationTests
	{
		[Fact]
		public void CheckOperationAllowedReadsTheDriveAndAllowsADownload()
		{
			using (TestHost host = new TestHost())
			{
				// Even an allowed download reads both status registers and disconnects from the
				// drive afterwards.
				Assert.Equal(new object[] { true }, host.Run("CheckOperationAllowed", "Download"));
				Assert.Contains("Drive read ReadFaultStatus @3201", host.TraceText);
				Assert.Contains("Drive read DriveFaultStatus @7121", host.TraceText);
				Assert.Contains("Drive disconnect", host.TraceText);
			}
		}

		[Theory]
		[InlineData("Upload", 0, 0, true, false)]
		[InlineData("Connect", 0, 0, true, false)]
		[InlineData("Erase", 0, 0, false, false)]
		[InlineData("Download", 4, 0, false, true)]
		[InlineData("Download", 8, 0, false, true)]
		[InlineData("Upload", 4, 0, true, false)]
		[InlineData("Download", 32, 77, true, false)]
		[InlineData("Upload", 32, 5, true, false)]
		public void CheckOperationAllowedFollowsTheOperationAndTheDriveStatus(string operation, int status, int lft, bool allowed, bool refusedForMotor)
		{
			// None of these cases shows a dialog: status 0 allows Upload and Connect but not
			// Erase; 4 or 8 refuse Download with the motor-running error yet allow Upload; 32 with
			// 7121 at 77 or 5 allows.
			using (TestHost host = new TestHost("3201=" + status, "7121=" + lft))
			{
				Assert.Equal(new object[] { allowed }, host.Run("CheckOperationAllowed", operation));
				Assert.Empty(host.Dialogs);
				Assert.Equal(refusedForMotor, host.Host.Kernel.ServicesManager.Errors.Contains(Resources.ERROR_DOWNLOAD_ABORTED_MOTOR_RUNNING));
			}
		}

		[Theory]
		[InlineData("Download", 3, "btCancel", false, 0)]
		[InlineData("Upload", 77, "btCancel", false, 0)]
		[InlineData("Connect", 77, "btReset", true, 64)]
		public void ADriveInFaultAsksWhetherToResetToFactorySettings(string operation, int lft, string button, bool allowed, int register8002)
		{
			// Status 32 with these 7121 values raises the fault dialog once; btReset allows the
			// operation and leaves 64 in register 8002, while btCancel refuses it and leaves 0.
			using (TestHost host = new TestHost("3201=32", "7121=" + lft).Click(button))
			{
				Assert.Equal(new object[] { allowed }, host.Run("CheckOperationAllowed", operation));
				Assert.Single(host.Dialogs);
				Assert.Equal(register8002, host.Host.Drive.Registers[8002]);
			}
		}

		[Fact]
		public void ARefusedResetIsNotifiedAndRefusesTheOperation()
		{
			using (TestHost host = new TestHost("3201=32", "7121=3").Click("btReset"))
			{
				// Without register 8002 the chosen reset fails, so the operation is refused and
				// ERROR_RESET_TO_FACTORY_SETTINGS is reported.
				host.Host.Drive.Registers.Remove(8002);
				Assert.Equal(new object[] { false }, host.Run("CheckOperationAllowed", "Download"));
				Assert.Contains(Resources.ERROR_RESET_TO_FACTORY_SETTINGS, host.Host.Kernel.ServicesManager.Errors);
			}
		}

		[Fact]
		public void AnUnansweredDriveOrStatusIsNotified()
		{
			using (TestHost offline = new TestHost("drive=offline"), noStatus = new TestHost())
			{
				Assert.Equal(new object[] { false }, offline.Run("CheckOperationAllowed", "Download"));
				Assert.Equal(new[] { Resources.DEFAULT_CONNEXION }, offline.Host.Kernel.ServicesManager.Errors);
				// Without register 3201 the status read gets no answer, and
				// ERROR_READING_DRIVE_STATUS_FAILED is reported.
				noStatus.Host.Drive.Registers.Remove(3201);
				noStatus.Run("CheckOperationAllowed", "Upload");
				Assert.Contains(Resources.ERROR_READING_DRIVE_STATUS_FAILED, noStatus.Host.Kernel.ServicesManager.Errors);
			}
		}

		[Theory]
		[InlineData("btReset", DriveInFaultAskToContinueDialogBox.ResultDialogBox.ResetToFactorySettings)]
		[InlineData("btCancel", DriveInFaultAskToContinueDialogBox.ResultDialogBox.Cancel)]
		[InlineData(null, DriveInFaultAskToContinueDialogBox.ResultDialogBox.Cancel)]
		public void TheDriveInFaultDialogAnswersItsButton(string button, DriveInFaultAskToContinueDialogBox.ResultDialogBox expected)
		{
			using (TestHost host = new TestHost())
			{
				if (button == null)
				{
					// Closing the dialog without a button gives the same Cancel result as
					// btCancel.
					host.CloseDialog();
				}
				else
				{
					host.Click(button);
				}
				// The dialog is opened directly through the function manager, and its result comes
				// back as the single element.
				Assert.Equal(new object[] { expected }, host.Host.System.functionManager.DisplayComplexDialogBoxNoBorder("DriveInFaultAskToContinueDialogBox"));
				Assert.StartsWith(Resources.TITLE_DRIVE_IN_FAULT_ASK_TO_CONTINUE + ": Please choose an action: Drive in fault", host.Dialogs[0]);
			}
		}

		[Fact]
		public void TheCommonMessageBoxShowsTheLinesAndAnswersTheButton()
		{
			using (TestHost host = new TestHost().Click("OK"))
			{
				MsgConf settings = new MsgConf(MsgIco.Warning, MsgStyle.Modal, MsgBt.OK, "Header");
				Assert.Equal(MsgBt.OK, CommonMessageBox.ShowModal(settings, new List<string> { "first", "second" }, host.Host.Kernel));
				// The lines follow the header and a colon, and are joined with a newline.
				Assert.Equal("Header: first\nsecond", host.Dialogs[0].Replace("\r", ""));
			}
		}
	}
}

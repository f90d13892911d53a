#region Using Directives

using System;

using DD.SysDev.Architecture;

using ArchitectureLayer.Services;
using DD.SysDev.System;
using DD.ProtMgr.Architecture;
using Nano3SystemServices.Common.DriveInFaultDialogBox;
using DD.FM.Architecture;

#endregion

namespace Nano3SystemServices.Common
{
	#region Constants

	/// <summary>
	/// Check if operation is allowed. 
	/// </summary>
	public class CheckOperationAllowed : SynchronousService
	{

		#region Constants

		/// <summary>
		/// The download operation
		/// </summary>
		private const string DOWNLOAD_OPERATION = "Download";

		/// <summary>
		/// The upload operation
		/// </summary>
		private const string UPLOAD_OPERATION = "Upload";

        /// <summary>
        /// The connect operation
        /// </summary>
        private const string CONNECT_OPERATION = "Connect";

		/// <summary>
		/// Service identifier.
		/// </summary>
		private const string SERVICE_ID = "CheckOperationAllowed";
		/// <summary>
		/// Request name of the LFT read and the factory-settings write.
		/// </summary>
		private const string ACTION_ID = "DriveFaultStatus";

		/// <summary>
		/// Write object communication service identifier.
		/// </summary>
		private const string _WriteObjectCommunicationServiceId = "IocWriteObject";

		/// <summary>
		/// Read object communication service identifier.
		/// </summary>
		private const string _ReadObjectCommunicationServiceId = "IocReadObject";

		#endregion

        #region Fields

		/// <summary>
		/// The system device
		/// </summary>
		private SystemDeviceBrick systemDevice;

		/// <summary>
		/// The protocols manager
		/// </summary>
		private IProtocolsManagerPort protocolsManager;

		/// <summary>
		/// Indicates if the current drive is in fault status (any fault in that category)
		/// </summary>
		private bool isDriveInFault = false;

		/// <summary>
		/// Determine if the motor is running
		/// </summary>
		private bool isMotorRunning = false;

		/// <summary>
		/// The Current injected
		/// </summary>
		private bool isCurrentInjected = false;

		/// <summary>
		/// The LFT parameter value
		/// </summary>
		private ushort valueLFT ;

		#endregion
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="CheckOperationAllowed"/> class.
		/// </summary>
		/// <param name="serviceOwner">The service owner.</param>
        public CheckOperationAllowed(IDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            systemDevice = (SystemDeviceBrick)serviceOwner;
			protocolsManager=systemDevice.protocolsManager;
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
			// Result stays false on every path except a successful connection, where it carries
			// the outcome of the selected check.
			object[] Result = new object[] { false };
			bool isOperationAllowed = false; 
			// arguments[0] must be the operation name string; names other than Download, Upload
			// and Connect are refused.
			string selectedOperation = (string)arguments[0];

		  object[] results = protocolsManager.Connect();

		if (results != null && results.Length > 1)
			{
				bool resultBrickCommunication = (bool)results[0];
				if (resultBrickCommunication)
				{
					// The status is read here and again inside CheckDriveInFault, so a failing
					// read notifies the error twice; the switch runs either way.
					if (!ReadDriveStatus() || !ReadLFTParameter())
					{
						kernel.ServicesManager.NotifyError(ErrorLevel.Fatal, Properties.Resources.ERROR_READING_DRIVE_STATUS_FAILED);
					}
					switch (selectedOperation)
					{
						case DOWNLOAD_OPERATION:
							{
								// Download is checked for faults first, then refused if the motor
								// runs or current is injected, so the user may answer the fault
								// dialog and still be refused.
								isOperationAllowed = CheckDriveInFault(selectedOperation);
								if (isOperationAllowed
									&&(isMotorRunning || this.isCurrentInjected))
								{
									kernel.ServicesManager.NotifyError(ErrorLevel.Fatal, Properties.Resources.ERROR_DOWNLOAD_ABORTED_MOTOR_RUNNING);
									isOperationAllowed = false;
								}
								break;
							}
						// Upload and Connect depend only on the fault check; motor state is not
						// considered.
						case UPLOAD_OPERATION:
                                case CONNECT_OPERATION:
							{
								isOperationAllowed = CheckDriveInFault(selectedOperation);
								break;
							}
						default:
							{
								isOperationAllowed = false;
								break;
							}
					}
					// Disconnect comes after the check, including any factory-settings write it
					// triggered.
					protocolsManager.Disconnect();
					Result[0] = isOperationAllowed;
				}
					//wrong connexion
				else
					{						
						kernel.ServicesManager.NotifyError(ErrorLevel.Fatal, Properties.Resources.DEFAULT_CONNEXION);
					}
			  }

			return Result ;
		}

		/// <summary>
		/// Check condition if drive is in fault 
		/// </summary>
		/// <param name="currentOperation">The current operation.</param>
		/// <returns>true if the operation is allowed</returns>
		private bool CheckDriveInFault(string currentOperation)
		{
			bool isOperationAllowed = true;
			// A failed read notifies the error but leaves the operation allowed.
			if (!ReadDriveStatus() || !ReadLFTParameter())
			{
				kernel.ServicesManager.NotifyError(ErrorLevel.Fatal, Properties.Resources.ERROR_READING_DRIVE_STATUS_FAILED);
			}
			else
			{
				if (isDriveInFault)
				{
					// The dialog appears only for LFT value 3, or 77 on Upload and Connect; any
					// other value with a fault allows the operation without asking.
					if (valueLFT == 3 || ((currentOperation == UPLOAD_OPERATION || currentOperation == CONNECT_OPERATION)&& valueLFT == 77))
					{
						object[] results = systemDevice.functionManager.DisplayComplexDialogBoxNoBorder("DriveInFaultAskToContinueDialogBox");
						DriveInFaultAskToContinueDialogBox.ResultDialogBox resultbox = (DriveInFaultAskToContinueDialogBox.ResultDialogBox)results[0];
						// Any dialog result other than Cancel and ResetToFactorySettings keeps the
						// operation allowed; the reset allows it only if the write succeeds.
						if (resultbox == DriveInFaultAskToContinueDialogBox.ResultDialogBox.Cancel)
						{
							isOperationAllowed = false;

						}
						else if (resultbox == DriveInFaultAskToContinueDialogBox.ResultDialogBox.ResetToFactorySettings)
						{
							isOperationAllowed = ResetFCSParameter();
						}
					}
				}
			}
			return isOperationAllowed;
		}

		/// <summary>
		/// Gets the drive state and reads drive status 
		/// </summary>
		/// <returns>true if read is Success</returns>
		private bool ReadDriveStatus()
		{
			//	Mask of Drive current for fault detection
			uint maskMotorStatus = 4;
			uint maskCurrentInjected = 8;
			uint maskError = 32;

			uint driveStatus = 0;

			bool returnValue = false;

			// Refresh Device Status
			object[] readResult = protocolsManager.ExecuteCommunicationService(
				"UpdateStatusAndVelocity",
				(byte)1,
				(byte)0,
				"ReadFaultStatus",
				(UInt16)0);



			// When the read fails or has an unexpected shape, the three flags keep their previous
			// values, which are false before the first read.
			if (readResult != null && readResult.Length == 2)
			{
				bool success = (bool)readResult[0];
				if (success)
				{
					object[] resultContent = (object[])readResult[1];
					if (resultContent != null && resultContent.Length == 2)
					{
						// Bit 4 sets isMotorRunning, bit 8 isCurrentInjected, bit 32
						// isDriveInFault. Example: status 36 means running and in fault, not
						// injected. The status must be boxed as uint or the unboxing throws.
						driveStatus = (uint)resultContent[0];
						this.isMotorRunning = GetBoolean(maskMotorStatus, driveStatus);
						this.isCurrentInjected = GetBoolean(maskCurrentInjected, driveStatus);
						this.isDriveInFault = GetBoolean(maskError, driveStatus);

						returnValue = true;
					}
				}
			}

			return returnValue;
		}

		/// <summary>
		/// reads LFT parameter value 
		/// </summary>
		/// <returns>true if read succeed</returns>
		private bool ReadLFTParameter()
		{
			bool isParameterReadWithSuccess = false;

			object[] readServiceResult = systemDevice.ProtocolsManager.ExecuteCommunicationService(
					_ReadObjectCommunicationServiceId,
					(UInt32)7121,
					(byte)1,
					(byte)2,
					(byte)1,
					(byte)0,
					ACTION_ID);
			if (readServiceResult != null && readServiceResult.Length == 2)
			{
				isParameterReadWithSuccess = (bool)readServiceResult[0];
				if (isParameterReadWithSuccess)
				{
					// The first two bytes form a big-endian value. Example: {0x01, 0x02} gives
					// 258.
					valueLFT = (UInt16)ConvertToInt((byte[])readServiceResult[1]);
				}
			}
			return isParameterReadWithSuccess;
		}

		/// <summary>
		/// Resets to factory settings (FCS).
		/// </summary>
		/// <returns>true if reset is performed.</returns>
		private bool ResetFCSParameter()
		{
			bool isFCSParameterWrittenWithSuccess = false;

			// 64 splits into 0x00 and 0x40, sent most significant byte first.
			byte mostSignificantByte = this.GetMostSignificantByte(64);
			byte leastSignificantByte = this.GetLeastSignificantByte(64);

			object[] writeServiceResult = protocolsManager.ExecuteCommunicationService(
				_WriteObjectCommunicationServiceId,
			8002u,
			(byte)1,
			new byte[] { mostSignificantByte, leastSignificantByte },
			(byte)1,
			(byte)0,
			ACTION_ID);

			if (writeServiceResult != null && writeServiceResult.Length == 2 && (bool)writeServiceResult[0])
			{
				isFCSParameterWrittenWithSuccess = true;
			}
			else
			{
				// On failure a fatal error is notified and the operation is refused.
				kernel.ServicesManager.NotifyError(ErrorLevel.Fatal, Properties.Resources.ERROR_RESET_TO_FACTORY_SETTINGS);
			}
			return isFCSParameterWrittenWithSuccess;
		}
		/// <summary>
		/// Convert into int.
		/// </summary>
		/// <param name="twoBytes">The big-endian bytes.</param>
		/// <returns>converted value</returns>
		public int ConvertToInt(byte[] twoBytes)
		{
			int result;
			// Needs at least two bytes; further bytes are ignored. Example: {0x12, 0x34} gives
			// 0x1234 = 4660.
			int valueFirstByte = twoBytes[0];
			int valueSecondByte = twoBytes[1];
			valueFirstByte <<= 8;
			result = valueFirstByte + valueSecondByte;
			return result;
		}
		/// <summary>
		/// Gets the least significant byte.
		/// </summary>
		/// <param name="code">The code.</param>
		/// <returns>lowest byte</returns>
		private byte GetLeastSignificantByte(UInt16 code)
		{
			// Example: 0x1234 gives 0x34.
			byte leastSignificantByte = (byte)(code & 0XFF);
			return leastSignificantByte;
		}

		/// <summary>
		/// Gets the most significant byte.
		/// </summary>
		/// <param name="code">The code.</param>
		/// <returns>highest byte</returns>
		private byte GetMostSignificantByte(UInt16 code)
		{
			// Example: 0x1234 gives 0x12.
			byte byteSecondPart = (byte)(code >> 8);
			//mask with FF
			byte byteFirstPart = (byte)(byteSecondPart & 0xFF);
			return byteFirstPart;
		}
		/// <summary>
		/// Gets the boolean.
		/// </summary>
		/// <param name="mask">The mask.</param>
		/// <param name="value">The value.</param>
		/// <returns>true if value is matching with corresponding mask</returns>
		private bool GetBoolean(UInt32 mask, UInt32 value)
		{
			bool Result;
			if ((value & mask) != 0)
			{
				Result = true;
			}
			else
			{
				Result = false;
			}
			return Result;
		}

		#endregion
	}

	#endregion
}

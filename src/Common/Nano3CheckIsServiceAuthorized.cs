/*
 * Decides, per service id, whether a Nano3 drive service may start. It checks drive state flags
 * while the device is in synchro mode, and shows a warning or safety dialog when it refuses a
 * service or needs the user to confirm. The constructor maps service ids to checker methods
 * through AddCustomizedServiceAutorization, and each checker returns ServiceResult.Autorized or
 * Denied. Several checkers first read the ADC parameter from the drive under the protocol lock,
 * and the disconnect check can write that parameter back and persist it with a CMI write. The
 * connect and authorization checks reset two environment flags that the disconnect check reads
 * later, so the order in which these services run changes which dialogs appear.
 */
using System;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using Nano3SystemServices.Properties;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;
using ArchitectureLayer.Architecture;
using DD.SysDev.System;
using GUIDeviceLibrary.SafetyPopup;
using ParametersManager;
using System.Collections.Generic;
using DD.ProtMgr.Architecture;
using DD.FM.Architecture;
using DD.FM;


namespace Nano3SystemServices.Common
{
    /// <summary>
    /// The common Nano3 check is service authorized class
    /// </summary>
    public class Nano3CheckIsServiceAuthorized : CheckIsServiceAuthorized
    {
        /// <summary>
        /// The set of EnumADCValues
        /// </summary>
        private enum EnumADCValues
        {
            /// <summary>
            /// no
            /// </summary>
            No,
            /// <summary>
            /// yes
            /// </summary>
            Yes,
            /// <summary>
            /// continuous
            /// </summary>
            Continuous
        }
        /// <summary>
        /// Exact path of the InactiveCommandInFirmwareInCompatibleMode attribute.
        /// </summary>
        private const string InactiveCommandInFirmwareInCompatiblePath = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#WarningStates|PRM#InactiveCommandInFirmwareInCompatibleMode|ATB#value";

        /// <summary>
        /// Exact path of the Is Forced Local Enabled attribute.
        /// </summary>
        private const string forcedLocalPath = "MDL#Environment|CFG#ATVCommandState|PRM#State_LocalForcingActive|ATB#command.state";


        /// <summary>
        /// Exact path of the IS_INACTIVATE_SAFETY_DIALOG_SHOWN attribute.
        /// </summary>
        private const string IS_INACTIVATE_SAFETY_DIALOG_SHOWN = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#WarningStates|PRM#IsCommandInactivateSafetyDialogShown|ATB#value";

        /// <summary>
        /// Name of COMMAND_DISCONNECT_SAFETY_DIALOGBOX to display the dialog box
        /// </summary>
        private const string COMMAND_DISCONNECT_SAFETY_DIALOGBOX = "CommandDisconnectSafetyDialogBox";


        /// <summary>
        /// InactiveCommandInFirmwareInCompatibleMode attribute
        /// </summary>
        private IAttribute InactiveCommandInFirmwareInCompatibleModeAtt;

        /// <summary>
        /// Cached by SetInactivateSafetyDialogShownParam on its first call. CurrentDCInjection
        /// reads this field without looking it up itself, so it holds a value only after one of the
        /// connect or authorization checks has run.
        /// </summary>
        private IAttribute isCommandInactiveSafetyDialogShownAtt;
        /// <summary>
        /// isforcedLocal att
        /// </summary>
        private IAttribute isForcedLocalAtt;

        /// <summary>
        /// The safety msgs
        /// </summary>
        private readonly SafetyMessages safetyMsgs = new SafetyMessages();

        /// <summary>
        /// write param ethernet service ID
        /// </summary>
        private const string WRITE_PARAM_SYNCHRO_SERVICE_ID = "WriteSynchronizedParameter";

        /// <summary>
        /// The TCT value attribute.
        /// </summary>
        private IAttribute tctValueAtt;

        /// <summary>
        /// The ADC value attribute.
        /// </summary>
        private IAttribute ADCValueAtt;

        /// <summary>
        /// The HMIS value attribute.
        /// </summary>
        private IAttribute HMISValueAtt;

        /// <summary>
        /// Parameter brick shared by the three Initialize methods. Whichever method runs first
        /// fetches it once from kernel.ElementsProvider, and the others reuse it.
        /// </summary>
        private ParametersManagerBrick pmBrick;

        /// <summary>
        /// The standard drive brick path.
        /// </summary>
        private const string BRICK_PATH = "ATV12#DEV#Drive#DeviceModule.CD.ParameterModel";

        /// <summary>
        /// Exact path of the TCT attribute.
        /// </summary>
        private const string tctAttributePath = "MDL#DeviceParameters|CFG#RAM|PRM#TCT|ATB#Value";

        /// <summary>
        /// Exact path of the ADC parameter.
        /// </summary>
        private const string ADCParameterPath = "MDL#DeviceParameters|CFG#RAM|PRM#ADC";

        /// <summary>
        /// Exact path of the HMIS attribute.
        /// </summary>
        private const string hmisParameterPath = "MDL#DeviceParameters|CFG#RAM|PRM#HMIS";
        /// <summary>
        /// Resolved together with ADC in InitializeADCValue and used only by SaveToEprom.
        /// </summary>
        private const string CMIParameterPath = "MDL#DeviceParameters|CFG#RAM|PRM#CMI";

        /// <summary>
        /// Filled by InitializeADCValue; ReadADCParameterOnline and writeADCParameterOnline read
        /// its "mbAddress" attribute directly, so the brick and ADC parameter must resolve before
        /// either runs.
        /// </summary>
        private IParameter ADCParam;
        private IParameter HMISParam;
        private IParameter CMIParam;

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Nano3CheckIsServiceAuthorized" /> class.
        /// </summary>
        /// <param name="serviceOwner">The service owner.</param>
        public Nano3CheckIsServiceAuthorized(IArchitectureElement serviceOwner)
            : base(serviceOwner)
        {
            isForcedLocalAtt=systemDevice.ExtraDataParametersManager.GetElement(forcedLocalPath) as IAttribute;
            // Each registration pairs a service id with the checker that decides it; the password,
            // factory-settings, configuration and personalisation services all share
            // AuthorizationServices.
            AddCustomizedServiceAutorization("ConnectCommandService", ChecksGatingOnStates);
            AddCustomizedServiceAutorization("RunCommandService", LocalStopPresent);
            AddCustomizedServiceAutorization("DisconnectCommandService", CurrentDCInjection);
            AddCustomizedServiceAutorization("Nano3AutotuneLauncher", AutotuneAutorization);
            AddCustomizedServiceAutorization("ChangePasswordService", AuthorizationServices);
            AddCustomizedServiceAutorization("CreatePasswordService", AuthorizationServices);
            AddCustomizedServiceAutorization("RemovePasswordService", AuthorizationServices);
            AddCustomizedServiceAutorization("ExecuteNano3FactorySettingsService", AuthorizationServices);
            AddCustomizedServiceAutorization("CustomizeNano3FactorySettingsService", AuthorizationServices);
            AddCustomizedServiceAutorization("SaveNano3ConfigurationService", AuthorizationServices);
            AddCustomizedServiceAutorization("RestoreNano3ConfigurationService", AuthorizationServices);
            AddCustomizedServiceAutorization("PersonalisationServiceId", AuthorizationServices);
        }
        #endregion
        /// <summary>
        /// Commands the specified service Id.
        /// </summary>
        /// <param name="serviceId">The service Id.</param>
        /// <param name="serviceArgs">The service arguments.</param>
        /// <returns></returns>
        private ServiceResult ChecksGatingOnStates(string serviceId, params object[] serviceArgs)
        {
            //Read ADC value online for DCB status
            uint adcValue = ReadADCParameterOnline();

            // The ADC read and both flag resets happen before the synchro-mode test, so they also
            // run when the result is authorized without any check.
            ServiceResult serviceAutorization = ServiceResult.Autorized;

            //warning state parameter should be set to false while re-connecting
            SetInactivateSafetyDialogShownParam(false);

            //Reset Command Disconnect attribute
            SetIsCommandDisconnectDueToFirmwareInconsistencyAttribute(false);

            if (systemDevice.IsInSynchroMode)
            {
                // Connecting is denied when the motor is running, the ADC value read back is
                // Continuous (2), autotune is running or local mode is forced; for example adc 2
                // with every other flag false still denies.
                if (motorRunning.AsBoolean()|| adcValue == (uint)EnumADCValues.Continuous || autotuneRunning.AsBoolean() || localModeForced.AsBoolean())
                {
                    serviceAutorization = ServiceResult.Denied;
                }
                if (serviceAutorization != ServiceResult.Autorized && safetyMsgs != null)
                {
                    string message = Resources.AUTHORIZED_OPERATION_TEXT;
                    // Whenever ADC is Continuous or local mode is forced, the DCB-specific text
                    // replaces the generic one, even if the motor or autotune is also running.
                    if (adcValue == (uint)EnumADCValues.Continuous || localModeForced.AsBoolean())
                    {
                        message = Resources.DCBStateActiveCommandPanel;
                    }

                    IFunctionsProvider functionsProvider = systemDevice.functionManager;
                    MsgConf msgConf = new MsgConf(MsgIco.Warning, MsgStyle.Modal, MsgBt.OK, Resources.AUTHORIZED_OPERATION_HEADER);
                    List<string> messages = new List<string>() { message };
                    functionsProvider.DisplayMessageDialogBox(msgConf, messages);
                }
            }
            else
            {
                // Outside synchro mode every connect request is authorized without a dialog.
                serviceAutorization = ServiceResult.Autorized;
            }
            return serviceAutorization;
        }

        /// <summary>
        /// Same flow as ChecksGatingOnStates, but denial uses the currentInjection flag instead of
        /// the ADC value, and the message is always the generic authorized-operation text.
        /// </summary>
        private ServiceResult AuthorizationServices(string serviceId, params object[] serviceArgs)
        {
            uint adcValue = ReadADCParameterOnline();

            ServiceResult serviceAutorization = ServiceResult.Autorized;

            //warning state parameter should be set to false while re-connecting
            SetInactivateSafetyDialogShownParam(false);

            //Reset Command Disconnect attribute
            SetIsCommandDisconnectDueToFirmwareInconsistencyAttribute(false);

            if (systemDevice.IsInSynchroMode)
            {
                if (motorRunning.AsBoolean()|| currentInjection.AsBoolean() || autotuneRunning.AsBoolean() || localModeForced.AsBoolean())
                {
                    serviceAutorization = ServiceResult.Denied;
                }
                if (serviceAutorization != ServiceResult.Autorized && safetyMsgs != null)
                {
                    string message = Resources.AUTHORIZED_OPERATION_TEXT;

                    IFunctionsProvider functionsProvider = systemDevice.functionManager;
                    MsgConf msgConf = new MsgConf(MsgIco.Warning, MsgStyle.Modal, MsgBt.OK, Resources.AUTHORIZED_OPERATION_HEADER);
                    List<string> messages = new List<string>() { message };
                    functionsProvider.DisplayMessageDialogBox(msgConf, messages);
                }
            }
            else
            {
                serviceAutorization = ServiceResult.Autorized;
            }
            return serviceAutorization;
        }

        /// <summary>
        /// Sets the isCommandInactiveSafetyDialogShown flag to 0, if in DisconnectFromCommandPanelService
        /// this flag is set to 1 so that safety Dialog will not be shown for next items according to current 
        /// conditions of Command In activation.
        /// </summary>
        /// <param name="isDialogShown">True - shown</param>
        private void SetInactivateSafetyDialogShownParam(bool isDialogShown)
        {
            // The lookup runs only while the field is null; the path must resolve, because
            // ChangeFrom is called on the result directly.
            if (isCommandInactiveSafetyDialogShownAtt == null)
            {
                isCommandInactiveSafetyDialogShownAtt = systemDevice.ExtraDataParametersManager.GetElement(IS_INACTIVATE_SAFETY_DIALOG_SHOWN) as IAttribute;
            }
            isCommandInactiveSafetyDialogShownAtt.ChangeFrom(this, isDialogShown);
        }

        /// <summary>
        /// Unlike the other checkers, this one denies autotune outside synchro mode. Inside it,
        /// autotune needs the drive ready for gating, not in fault and with the control panel
        /// active, and nothing running (motor, current injection or autotune).
        /// </summary>
        private ServiceResult AutotuneAutorization(string serviceId, params object[] serviceArgs)
        {
            ServiceResult serviceAutorization;

            if (systemDevice.IsInSynchroMode)
            {
                if (!readyForGatingRequest.AsBoolean() ||
                    inFault.AsBoolean() ||
                    !isControlPanelActive.AsBoolean() ||
                    motorRunning.AsBoolean()|| currentInjection.AsBoolean() || autotuneRunning.AsBoolean())
                {
                    serviceAutorization = ServiceResult.Denied;
                }
                else
                {
                    serviceAutorization = ServiceResult.Autorized;
                }
                if (serviceAutorization != ServiceResult.Autorized)
                {
                    IFunctionsProvider functionsProvider = systemDevice.functionManager;
                    MsgConf msgConf = new MsgConf(MsgIco.Warning, MsgStyle.Modal, MsgBt.OK, Resources.AUTHORIZED_OPERATION_HEADER);
                    List<string> messages = new List<string>() { Resources.AUTHORIZED_OPERATION_TEXT };
                    functionsProvider.DisplayMessageDialogBox(msgConf, messages);
                }
            }
            else
            {
                serviceAutorization = ServiceResult.Denied;
            }
            return serviceAutorization;
        }

        /// <summary>
        /// Sets the InactiveCommandInFirmwareInCompatibleMode attribute.
        /// </summary>
        /// <param name="isDueToFirmwareInconsistency">True if the command is disconnected due to a firmware inconsistency.</param>
        private void SetIsCommandDisconnectDueToFirmwareInconsistencyAttribute(bool isDueToFirmwareInconsistency)
        {
            // Lazily resolved like the dialog-shown attribute. CurrentDCInjection tests this field
            // for null instead of calling this method, so it sees the attribute only after a
            // connect or authorization check has set it.
            if (InactiveCommandInFirmwareInCompatibleModeAtt == null)
            {
                InactiveCommandInFirmwareInCompatibleModeAtt = systemDevice.ExtraDataParametersManager.GetElement(InactiveCommandInFirmwareInCompatiblePath) as IAttribute;
            }
            InactiveCommandInFirmwareInCompatibleModeAtt.ChangeFrom(this, isDueToFirmwareInconsistency);
        }

        /// <summary>
        /// Initializes the TCT attribute value.
        /// </summary>
        private void InitializeTCTValue()
        {
            if (tctValueAtt == null)
            {
                // Reuses the shared brick if another Initialize method has already fetched it. If
                // the brick cannot be found, the attribute stays null and the lookup is retried on
                // the next call.
                pmBrick = pmBrick == null ? kernel.ElementsProvider.GetElement(BRICK_PATH) as ParametersManagerBrick : pmBrick;
                if (pmBrick != null)
                {
                    tctValueAtt = pmBrick.GetElement(tctAttributePath) as IAttribute;

                }
            }
        }

        /// <summary>
        /// Initializes the ADC attribute value.
        /// </summary>
        private void InitializeADCValue()
        {
            if (ADCValueAtt == null)
            {
                pmBrick = pmBrick == null ? kernel.ElementsProvider.GetElement(BRICK_PATH) as ParametersManagerBrick : pmBrick;
                if (pmBrick != null)
                {
                    ADCParam = pmBrick.GetElement(ADCParameterPath) as IParameter;
                    // GetElement is cast with "as", so if the ADC path does not resolve,
                    // GetAttribute is called on null. CMIParam is cached in the same step because
                    // SaveToEprom depends on it.
                    ADCValueAtt = ADCParam.GetAttribute("Value");
                    CMIParam = pmBrick.GetElement(CMIParameterPath) as IParameter;
                }
            }
        }

        /// <summary>
        /// Initializes the HMIS attribute value.
        /// </summary>
        private void InitializeHMISValue()
        {
            // Lookups only while HMISValueAtt is null; HMISParam is cached alongside so the
            // parameter is resolved once.
            if (HMISValueAtt == null)
            {
                pmBrick = pmBrick == null ? kernel.ElementsProvider.GetElement(BRICK_PATH) as ParametersManagerBrick : pmBrick;
                if (pmBrick != null)
                {
                    HMISParam = pmBrick.GetElement(hmisParameterPath) as IParameter;
                    HMISValueAtt = HMISParam.GetAttribute("Value");
                    

                }
            }
        }

        /// <summary>
        /// Run the specified service identifier.
        /// </summary>
        /// <param name="serviceId">The service identifier.</param>
        /// <param name="serviceArgs">The service arguments.</param>
        /// <returns>ServiceResult</returns>
        private ServiceResult CurrentDCInjection(string serviceId, params object[] serviceArgs)
        {
            //Read ADC value online for DCB status
            uint adcValue = ReadADCParameterOnline();

            // TCT and HMIS are resolved here because only this checker needs them; ADC was already
            // resolved by ReadADCParameterOnline.
            InitializeTCTValue();
            InitializeHMISValue();
            ServiceResult serviceAutorization = ServiceResult.Autorized;
            if (systemDevice.IsInSynchroMode)
            {
                object[] resultDisplayComplexDialogBox = null;
                string message = "";
                // First branch: the firmware-inconsistency flag reads false and local mode is not
                // forced. That flag field is set only in
                // SetIsCommandDisconnectDueToFirmwareInconsistencyAttribute, which this method
                // does not call, so until a connect or authorization check has run the field is
                // null and this branch is skipped.
                if (InactiveCommandInFirmwareInCompatibleModeAtt != null &&
                    !InactiveCommandInFirmwareInCompatibleModeAtt.AsBoolean() && localModeForced != null &&
                    !(localModeForced.AsBoolean()))
                {
                
                    // Example: adc 2 and HMIS not "NST" show the command-mode dialog, and a first
                    // element of "1" or "0" denies the disconnect; a null result or any other
                    // value leaves it authorized.
                    if (adcValue == (uint)EnumADCValues.Continuous && HMISValueAtt != null &&
                        !HMISValueAtt.AsString().Equals("NST"))
                    {
                        message = Resources.DCBStateInActiveCommandPanel;
                        resultDisplayComplexDialogBox =
                            systemDevice.functionManager.DisplayComplexDialogBox("CommandModeDialogBox", message);

                        if (resultDisplayComplexDialogBox != null &&
                            (resultDisplayComplexDialogBox[0].ToString() == "1" ||
                             resultDisplayComplexDialogBox[0].ToString() == "0"))
                        {
                            serviceAutorization = ServiceResult.Denied;
                        }
                    }
                    else if (adcValue != (uint)EnumADCValues.Continuous && !tctValueAtt.AsString().Equals("TRN") &&
                             !isCommandInactiveSafetyDialogShownAtt.AsBoolean())
                    {
                        // Reaching here requires tctValueAtt and
                        // isCommandInactiveSafetyDialogShownAtt to be non-null, because the
                        // condition above calls them without a check.
                        if (!localModeForced.AsBoolean())
                        {
                            // With the control panel active, any first element other than "1"
                            // denies. A first element of "1", or a null result, lets the
                            // disconnect through and marks the safety dialog as shown, so the next
                            // disconnect in the same state skips this question.
                            if (isControlPanelActive.AsBoolean())
                            {
                                resultDisplayComplexDialogBox =
                                    systemDevice.functionManager.DisplayComplexDialogBoxNoBorder(
                                        COMMAND_DISCONNECT_SAFETY_DIALOGBOX);
                                // If Cancel is selected, the dialog box will return 0x01, If OK is selected, the dialog box
                                // will return 0 with out value in the array, so in that case we need to use index [0] to get 0
                                if (resultDisplayComplexDialogBox != null && !resultDisplayComplexDialogBox[0].ToString()
                                        .Equals(("1")))
                                {
                                    serviceAutorization = ServiceResult.Denied;
                                }
                                else
                                {
                                    SetInactivateSafetyDialogShownParam(true);
                                }
                            }
                            else
                            {
                                // With the panel inactive there is nothing to confirm: the flag is
                                // set first, then the OK dialog is shown, and its result does not
                                // change the authorization.
                                SetInactivateSafetyDialogShownParam(true);
                                DisplayOkSafetyDialog(out resultDisplayComplexDialogBox);
                            }
                        }
                        else
                        {
                            SetInactivateSafetyDialogShownParam(true);
                            DisplayOkSafetyDialog(out resultDisplayComplexDialogBox);
                        }
                    }
                }
                else if(adcValue == (uint)EnumADCValues.Continuous && isCommandInactiveSafetyDialogShownAtt!=null &&
                    !isCommandInactiveSafetyDialogShownAtt.AsBoolean() && localModeForced!=null && !(localModeForced.AsBoolean()))
                {

                    // Second branch: ADC is Continuous, the dialog is not yet marked shown and
                    // local mode is not forced, reached when the firmware flag is true or its
                    // attribute is still null. Unless HMIS is "NST", the DCInjectionDisabled
                    // dialog is shown, and a first element of "1" or "0" writes ADC back as Yes.
                    if (HMISValueAtt != null && !HMISValueAtt.AsString().Equals("NST"))
                    {
                        message = Resources.DCInjectionDisabled;
                        resultDisplayComplexDialogBox =
                            systemDevice.functionManager.DisplayComplexDialogBox("CommandModeDialogBox", message);

                        if (resultDisplayComplexDialogBox != null &&
                            (resultDisplayComplexDialogBox[0].ToString() == "1" ||
                             resultDisplayComplexDialogBox[0].ToString() == "0"))
                        {
                            // Writes the ADC parameter back to the drive, persists it with a CMI
                            // write, and mirrors the value into the offline model once the write
                            // succeeded.
                            writeADCParameterOnline();
                        }
                    }
                    // Independent of the HMIS dialog: when TCT is not "TRN", the OK safety dialog
                    // is shown and any first element other than "1" denies.
                    if (tctValueAtt != null && !tctValueAtt.AsString().Equals("TRN"))
                    {
                        resultDisplayComplexDialogBox =
                          systemDevice.functionManager.DisplayComplexDialogBoxNoBorder(
                              "CommandDisconnectOKSafetyDialogBox");
                        // If Cancel is selected, the dialog box will return 0x01, If OK is selected, the dialog box
                        // will return 0 with out value in the array, so in that case we need to use index [0] to get 0
                        if (resultDisplayComplexDialogBox != null && !resultDisplayComplexDialogBox[0].ToString()
                                                                         .Equals(("1")))
                        {
                            serviceAutorization = ServiceResult.Denied;
                        }
                    }
                    // Marked as shown whatever the dialogs returned, so a later call with the same
                    // state no longer enters this branch.
                    SetInactivateSafetyDialogShownParam(true);
                }

                else if (tctValueAtt != null && !tctValueAtt.AsString().Equals("TRN")
                    && isCommandInactiveSafetyDialogShownAtt != null &&
                    !isCommandInactiveSafetyDialogShownAtt.AsBoolean() && localModeForced != null && localModeForced.AsBoolean())
                {
                    // Third branch: local mode is forced and TCT is not "TRN". Only the OK dialog
                    // is shown, the result stays authorized, and the shown flag is not set, so the
                    // dialog appears on each disconnect while these conditions hold.
                    DisplayOkSafetyDialog(out resultDisplayComplexDialogBox);
                }

            }
            // Outside synchro mode the disconnect is authorized with no dialog.
            return serviceAutorization;
        }

        /// <summary>
        /// The dialog result is returned through the out parameter, but no caller in this class
        /// bases a decision on it.
        /// </summary>
        private void DisplayOkSafetyDialog(out object[] resultDialogBox)
        {
            resultDialogBox =
                systemDevice.functionManager.DisplayComplexDialogBoxNoBorder("CommandDisconnectOKSafetyDialogBox");
        }

        /// <summary>
        /// Returns 0 when the read fails or returns nothing, which matches EnumADCValues.No, so a
        /// failed read never counts as Continuous. The protocol lock is released even when an
        /// exception is thrown in between.
        /// </summary>
        private uint ReadADCParameterOnline()
        {
            // Resolves ADCParam and CMIParam if they are not cached yet.
            InitializeADCValue();
            string requestName = "ReadADCParameter";
            uint adcValue = 0;
            // The attribute value is unboxed straight to ushort, which succeeds only if the boxed
            // object is a ushort; any other boxed type throws InvalidCastException.
            ushort mbAddress = (ushort)ADCParam.GetAttribute("mbAddress").AsObject();
            systemDevice.protocolsManager.LockProtocol();
            try
            {
                IProtocolsManagerPort communicationPort = systemDevice.protocolsManager;
                object[] result = communicationPort.ExecuteCommunicationService("IocReadObject", (uint)mbAddress, (byte)0x01, (byte)0x02,
                     (byte)0x01, (byte)0x00, requestName);
                // result[0] is the success flag and result[1] holds the raw bytes. When the first
                // element is false, adcValue keeps its initial 0.
                if (result != null && result.Length > 0)
                {
                    if ((bool)result[0])
                    {
                        var adcData = (byte[])result[1];
                        // The two bytes come high byte first, so {0x00, 0x02} gives 2, which
                        // equals EnumADCValues.Continuous.
                        adcValue = (uint)ConvertToInt(adcData);
                    }
                }
            }
            finally
            {
                systemDevice.protocolsManager.ReleaseProtocolLock();
            }
            return adcValue;
        }

        /// <summary>
        /// Combines the first two bytes as a big-endian value: {0x01, 0x2C} gives 1 * 256 + 44 =
        /// 300. Any bytes past index 1 are ignored, and an array shorter than two throws
        /// IndexOutOfRangeException.
        /// </summary>
        public int ConvertToInt(byte[] twoBytes)
        {
            int b = twoBytes[0];
            int a = twoBytes[1];
            b = b << 8;
            int result = b + a;
            return result;
        }

        private bool writeADCParameterOnline()
        {

            bool isParamWritten = false;
            InitializeADCValue();
            // The value written is always EnumADCValues.Yes (1); the only caller uses this method
            // to move ADC out of Continuous.
            ushort adcValue = (ushort)EnumADCValues.Yes;
            string requestName = "WriteParameter";
            byte[] adcData = BitConverter.GetBytes(adcValue);
            // On a little-endian machine, GetBytes yields {0x01, 0x00}. Reversing gives {0x00,
            // 0x01}, the same high-byte-first order that ConvertToInt expects when reading.
            Array.Reverse(adcData);
            ushort mbAddress = (ushort)ADCParam.GetAttribute("mbAddress").AsObject();
            systemDevice.protocolsManager.LockProtocol();
            try
            {
                IProtocolsManagerPort communicationPort = systemDevice.protocolsManager;
                object[] result = communicationPort.ExecuteCommunicationService("IocWriteObject", (uint)mbAddress, (byte)0x01, adcData,
                    (byte)0x01, (byte)0x00, requestName);
                if (result != null && result.Length > 0)
                {
                    isParamWritten = (bool)result[0];                
                }
                // SaveToEprom runs inside the same lock, right after the write, whether or not the
                // write reported success, and its own result is not checked.
                SaveToEprom();
            }
            finally
            {
                systemDevice.protocolsManager.ReleaseProtocolLock();
            }
            // The model value is set to 1 only when the device write succeeded, so the offline copy
            // keeps matching the drive after a failure.
            if (isParamWritten)
                WriteADCParamOffline(ADCParam, adcValue);
            return isParamWritten;
        }

        /// <summary>
        /// Takes no protocol lock of its own and relies on the caller holding it. CMIParam must
        /// already be resolved by InitializeADCValue.
        /// </summary>
        private void SaveToEprom()
        {
            string requestName = "WriteCMIParameter";
            byte[] cmiData = new byte[2] { 0,2 };
            ushort mbAddress = (ushort)CMIParam.GetAttribute("mbAddress").AsObject();

            IProtocolsManagerPort communicationPort = systemDevice.protocolsManager;
            communicationPort.ExecuteCommunicationService("IocWriteObject", (uint)mbAddress, (byte)0x01, cmiData,
                (byte)0x01, (byte)0x00, requestName);

        }

        /// <summary>
        /// The parameter shadows the ADCParam field, so the write goes to the "Value" attribute of
        /// whichever parameter is passed.
        /// </summary>
        protected void WriteADCParamOffline(IParameter ADCParam, ushort defaultValue)
        {
            ADCParam.GetAttribute("Value").
               ChangeFrom(this, defaultValue);
        }

        private ServiceResult LocalStopPresent(string serviceId, params object[] serviceArgs)
        {
            ServiceResult serviceAutorization = ServiceResult.Autorized;
            string message = "";
            if (systemDevice.IsInSynchroMode)
            {
                    // The run command is denied in synchro mode when either the fast-stop or the
                    // disable-voltage not-ready flag is set; outside synchro mode it is
                    // authorized.
                    if(notReadyForGatingRequest_FastStop.AsBoolean() 
                   || notReadyForGatingRequest_DisableVolta.AsBoolean())
                {
                    serviceAutorization = ServiceResult.Denied;
                    
                }
                if (serviceAutorization != ServiceResult.Autorized && safetyMsgs != null)
                {
                    // The denial uses the command-mode dialog with the local-stop text rather than
                    // the modal warning box used by the other checkers.
                    message = Nano3SystemServices.Properties.Resources.LOACLSTOP;
                    systemDevice.functionManager.DisplayComplexDialogBox("CommandModeDialogBox", message);
                }
            }
            else
            {
                serviceAutorization = ServiceResult.Autorized;
            }
           return serviceAutorization;
        }

    }

}

/*
 * Registers six drive topology modules that all share one attribute path. Each module's
 * configuration is built from three constraints: the accepted reference list, one firmware string
 * and one YES/NO mode value. The modules come in pairs per firmware, a NO variant and a YES
 * "Standard" variant. Before execution, and once at the end of registration, the drive's
 * IsStandardMode attribute is filled in from the applicative SwitchMode state when it is empty, so
 * it holds a YES or NO value like those the mode constraints list.
 */
namespace Nano3SystemServices.Common
{
    using System.Collections;
    using System.Collections.Generic;
    using DD.SysDev.System;
    using DD.SysDev.Architecture;

    /// <summary>
    /// Overrides only the topology registration and the pre-execution step of
    /// GetDevicesModulesToLoad.
    /// </summary>
    internal class Nano3GetDevicesModulesToLoad : GetDevicesModulesToLoad
    {
        #region Constructors

        /// <summary>
        /// Passes the owning device brick straight to the base class and keeps no state of its own.
        /// </summary>
        public Nano3GetDevicesModulesToLoad(IDeviceBrick serviceOwner):base(serviceOwner)
        { }
        #endregion


        #region Private constant strings

        /// <summary>
        /// Prefix shared by the three item paths; {0} is replaced twice, so with "Drive" it becomes
        /// "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|".
        /// </summary>
        private const string PATH_TMP_IDENTIFICATION =
            "MDL#Topology" +
            "|CFG#System_Temp" +
            "|CFG#{0}_Temp" +
            "|PRM#{0}_Identification" +
            "|";

        /// <summary>
        /// Each item path appends one attribute segment to the prefix, so one Format argument fills
        /// every placeholder; with "Drive" this one ends in "ATB#Drive_Reference".
        /// </summary>
        private const string REFERENCE_SELECTED_ITEM_PATH = PATH_TMP_IDENTIFICATION + "ATB#{0}_Reference";
        private const string FIRMWARE_VERSION_SELECTED_ITEM_PATH = PATH_TMP_IDENTIFICATION + "ATB#{0}_Firmware Version";
        private const string STANDARD_SELECTED_ITEM_PATH = PATH_TMP_IDENTIFICATION + "ATB#{0}_IsStandardMode";
        /// <summary>
        /// The only value substituted into the {0} placeholders by every configuration builder.
        /// </summary>
        private const string DRIVE_ATV12 = "Drive";
        #endregion

        #region DRIVE ATV12

        /// <summary>
        /// Attribute path given to all six registered modules; only the module name and the
        /// configuration differ between them.
        /// </summary>
        private const string DriveAtv12_Path = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|ATB#DeviceModuleToLoad";
        /// <summary>
        /// Mode values written by BeforeExecute and listed by the configurations: YES for the
        /// Standard variants, NO for the others.
        /// </summary>
        private const string STANDARD_MODE = "YES";
        private const string EXPERT_MODE = "NO";

        #endregion

        /// <summary>
        /// Register the topology datas
        /// </summary>
        protected override void RegisterTopologyData()
        {
            // The two members of each pair share the reference and firmware lists and differ only
            // in the mode value their configuration lists.
            topologyModulesList.Add(new TopologyModule("Drive.V1", DriveAtv12_Path, (new TopologyConfiguration(DriveAtv12_v1()))));
            topologyModulesList.Add(new TopologyModule("Drive.V1Standard", DriveAtv12_Path, (new TopologyConfiguration(DriveAtv12_v1Standard()))));

            topologyModulesList.Add(new TopologyModule("Drive.V2", DriveAtv12_Path, (new TopologyConfiguration(DriveAtv12_v2()))));
            topologyModulesList.Add(new TopologyModule("Drive.V2Standard", DriveAtv12_Path, (new TopologyConfiguration(DriveAtv12_v2Standard()))));

            topologyModulesList.Add(new TopologyModule("Drive.V4", DriveAtv12_Path, (new TopologyConfiguration(DriveAtv12_v4()))));
            topologyModulesList.Add(new TopologyModule("Drive.V4Standard", DriveAtv12_Path, (new TopologyConfiguration(DriveAtv12_v4Standard()))));
            // Force BeforeExecute result.
            BeforeExecute();
        }

        /// <summary>
        /// Defaults the drive's standard-mode attribute before the base step runs;
        /// RegisterTopologyData also calls it directly and discards the returned value.
        /// </summary>
        public override bool BeforeExecute()
        {
            // With no systemDevice nothing is defaulted, but the base result is still returned.
            if (systemDevice != null)
            {
                // SwitchMode comes from the extra-data parameters, while the standard-mode flag
                // comes from the main parameters manager.
                ParametersManager.Valorizations.Attributes.IAttribute attributeSwitchMode =
                    systemDevice.ExtraDataParametersManager.GetAttribute(
                        "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#SwitchMode");
                // Formatting STANDARD_SELECTED_ITEM_PATH with "Drive" gives exactly this path, so
                // the value set here is the same attribute whose mode values the configurations
                // list.
                ParametersManager.Valorizations.Attributes.IAttribute attributeStandardDrive =
                    systemDevice.ParametersManager.GetAttribute(
                        "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_IsStandardMode");
                // If either attribute cannot be found, the defaulting is skipped without any
                // error.
                if (attributeSwitchMode != null && attributeStandardDrive != null)
                {
                    // Only an empty value is filled in; a value already present is kept, so
                    // repeated calls never overwrite it.
                    if (attributeStandardDrive.AsString() == string.Empty)
                    {
                        // Example: SwitchMode "EXPERT_ONLY" writes NO, the value listed by
                        // Drive.V1, V2 and V4; any other SwitchMode, including an empty one,
                        // writes YES, the value listed by the Standard variants.
                        switch (attributeSwitchMode.AsString())
                        {
                            case "EXPERT_ONLY":
                                attributeStandardDrive.ChangeFrom(this, EXPERT_MODE);
                                break;
                            default:
                                attributeStandardDrive.ChangeFrom(this, STANDARD_MODE);
                                break;
                        }
                    }
                }
            }
            // The base result is returned no matter which branch ran above.
            return base.BeforeExecute();
        }

        /// <summary>
        /// Builds the Drive.V1 constraints: 35 references, firmware "V1.1IEXX" and mode NO. The
        /// other five builders repeat this body and change only the firmware and mode lists, so any
        /// edit to the reference list has to be made in all six.
        /// </summary>
        private IEnumerable DriveAtv12_v1()
        {
            List<string> references = new List<string>() {"ATV12H018F1", "ATV12H037F1", "ATV12H075F1", "ATV12P037F1", "ATV12H018M2", "ATV12H037M2", "ATV12H055M2", "ATV12H075M2", "ATV12HU15M2", "ATV12HU22M2", "ATV12P037M2", "ATV12P055M2", "ATV12P075M2", "ATV12H018M2319 ", "ATV12H037M2319 ", "ATV12H055M2319 ", "ATV12H075M2319 ", "ATV12HU15M2319 ", "ATV12HU22M2319 ", "ATV12P037M2319 ", "ATV12P055M2319 ", "ATV12P075M2319 ", "ATV12H018M3", "ATV12H037M3", "ATV12H075M3", "ATV12HU15M3", "ATV12HU22M3", "ATV12HU30M3", "ATV12HU40M3", "ATV12P037M3", "ATV12P075M3", "ATV12PU15M3", "ATV12PU22M3", "ATV12PU30M3", "ATV12PU40M3"}
            ;
            List<string> firmwares = new List<string>() {"V1.1IEXX"}
            ;
            List<string> modes = new List<string>() {EXPERT_MODE}
            ;

            // Each configuration is a list of three TopologyParameter entries, and each entry
            // pairs an attribute path with the values allowed for it.
            List<TopologyParameter> result = new List<TopologyParameter>();

            string reference = string.Format(REFERENCE_SELECTED_ITEM_PATH, DRIVE_ATV12);
            string firmware = string.Format(FIRMWARE_VERSION_SELECTED_ITEM_PATH, DRIVE_ATV12);
            // This is the same attribute that BeforeExecute defaults, which ties the YES/NO entry
            // here to that attribute.
            string standard = string.Format(STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV12);

            result.Add(new TopologyParameter(reference, references));
            result.Add(new TopologyParameter(firmware, firmwares));
            result.Add(new TopologyParameter(standard, modes));
            // Returned as a non-generic IEnumerable, which is what the TopologyConfiguration
            // constructor call receives.
            return result;
        }
        /// <summary>
        /// Same as DriveAtv12_v1 except that the mode list holds YES.
        /// </summary>
        private IEnumerable DriveAtv12_v1Standard()
        {
            List<string> references = new List<string>() {"ATV12H018F1", "ATV12H037F1", "ATV12H075F1", "ATV12P037F1", "ATV12H018M2", "ATV12H037M2", "ATV12H055M2", "ATV12H075M2", "ATV12HU15M2", "ATV12HU22M2", "ATV12P037M2", "ATV12P055M2", "ATV12P075M2", "ATV12H018M2319 ", "ATV12H037M2319 ", "ATV12H055M2319 ", "ATV12H075M2319 ", "ATV12HU15M2319 ", "ATV12HU22M2319 ", "ATV12P037M2319 ", "ATV12P055M2319 ", "ATV12P075M2319 ", "ATV12H018M3", "ATV12H037M3", "ATV12H075M3", "ATV12HU15M3", "ATV12HU22M3", "ATV12HU30M3", "ATV12HU40M3", "ATV12P037M3", "ATV12P075M3", "ATV12PU15M3", "ATV12PU22M3", "ATV12PU30M3", "ATV12PU40M3"}
            ;
            List<string> firmwares = new List<string>() {"V1.1IEXX"}
            ;
            List<string> modes = new List<string>() {STANDARD_MODE}
            ;

            List<TopologyParameter> result = new List<TopologyParameter>();

            string reference = string.Format(REFERENCE_SELECTED_ITEM_PATH, DRIVE_ATV12);
            string firmware = string.Format(FIRMWARE_VERSION_SELECTED_ITEM_PATH, DRIVE_ATV12);
            string standard = string.Format(STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV12);

            result.Add(new TopologyParameter(reference, references));
            result.Add(new TopologyParameter(firmware, firmwares));
            result.Add(new TopologyParameter(standard, modes));
            return result;
        }

        /// <summary>
        /// Firmware "V1.2IEXX" with mode NO; the rest of the body matches DriveAtv12_v1.
        /// </summary>
        private IEnumerable DriveAtv12_v2()
        {
            List<string> references = new List<string>() {"ATV12H018F1", "ATV12H037F1", "ATV12H075F1", "ATV12P037F1", "ATV12H018M2", "ATV12H037M2", "ATV12H055M2", "ATV12H075M2", "ATV12HU15M2", "ATV12HU22M2", "ATV12P037M2", "ATV12P055M2", "ATV12P075M2", "ATV12H018M2319 ", "ATV12H037M2319 ", "ATV12H055M2319 ", "ATV12H075M2319 ", "ATV12HU15M2319 ", "ATV12HU22M2319 ", "ATV12P037M2319 ", "ATV12P055M2319 ", "ATV12P075M2319 ", "ATV12H018M3", "ATV12H037M3", "ATV12H075M3", "ATV12HU15M3", "ATV12HU22M3", "ATV12HU30M3", "ATV12HU40M3", "ATV12P037M3", "ATV12P075M3", "ATV12PU15M3", "ATV12PU22M3", "ATV12PU30M3", "ATV12PU40M3"}
            ;
            List<string> firmwares = new List<string>() {"V1.2IEXX"}
            ;
            List<string> modes = new List<string>() {EXPERT_MODE}
            ;

            List<TopologyParameter> result = new List<TopologyParameter>();

            string reference = string.Format(REFERENCE_SELECTED_ITEM_PATH, DRIVE_ATV12);
            string firmware = string.Format(FIRMWARE_VERSION_SELECTED_ITEM_PATH, DRIVE_ATV12);
            string standard = string.Format(STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV12);

            result.Add(new TopologyParameter(reference, references));
            result.Add(new TopologyParameter(firmware, firmwares));
            result.Add(new TopologyParameter(standard, modes));
            return result;
        }

        /// <summary>
        /// Firmware "V1.2IEXX" with mode YES.
        /// </summary>
        private IEnumerable DriveAtv12_v2Standard()
        {
            List<string> references = new List<string>() {"ATV12H018F1", "ATV12H037F1", "ATV12H075F1", "ATV12P037F1", "ATV12H018M2", "ATV12H037M2", "ATV12H055M2", "ATV12H075M2", "ATV12HU15M2", "ATV12HU22M2", "ATV12P037M2", "ATV12P055M2", "ATV12P075M2", "ATV12H018M2319 ", "ATV12H037M2319 ", "ATV12H055M2319 ", "ATV12H075M2319 ", "ATV12HU15M2319 ", "ATV12HU22M2319 ", "ATV12P037M2319 ", "ATV12P055M2319 ", "ATV12P075M2319 ", "ATV12H018M3", "ATV12H037M3", "ATV12H075M3", "ATV12HU15M3", "ATV12HU22M3", "ATV12HU30M3", "ATV12HU40M3", "ATV12P037M3", "ATV12P075M3", "ATV12PU15M3", "ATV12PU22M3", "ATV12PU30M3", "ATV12PU40M3"}
            ;
            List<string> firmwares = new List<string>() {"V1.2IEXX"}
            ;
            List<string> modes = new List<string>() {STANDARD_MODE}
            ;

            List<TopologyParameter> result = new List<TopologyParameter>();

            string reference = string.Format(REFERENCE_SELECTED_ITEM_PATH, DRIVE_ATV12);
            string firmware = string.Format(FIRMWARE_VERSION_SELECTED_ITEM_PATH, DRIVE_ATV12);
            string standard = string.Format(STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV12);

            result.Add(new TopologyParameter(reference, references));
            result.Add(new TopologyParameter(firmware, firmwares));
            result.Add(new TopologyParameter(standard, modes));
            return result;
        }

        /// <summary>
        /// Firmware "V1.4IEXX" with mode NO.
        /// </summary>
        private IEnumerable DriveAtv12_v4()
        {
            List<string> references = new List<string>() { "ATV12H018F1", "ATV12H037F1", "ATV12H075F1", "ATV12P037F1", "ATV12H018M2", "ATV12H037M2", "ATV12H055M2", "ATV12H075M2", "ATV12HU15M2", "ATV12HU22M2", "ATV12P037M2", "ATV12P055M2", "ATV12P075M2", "ATV12H018M2319 ", "ATV12H037M2319 ", "ATV12H055M2319 ", "ATV12H075M2319 ", "ATV12HU15M2319 ", "ATV12HU22M2319 ", "ATV12P037M2319 ", "ATV12P055M2319 ", "ATV12P075M2319 ", "ATV12H018M3", "ATV12H037M3", "ATV12H075M3", "ATV12HU15M3", "ATV12HU22M3", "ATV12HU30M3", "ATV12HU40M3", "ATV12P037M3", "ATV12P075M3", "ATV12PU15M3", "ATV12PU22M3", "ATV12PU30M3", "ATV12PU40M3" };
            List<string> firmwares = new List<string>() { "V1.4IEXX" };
            List<string> modes = new List<string>() { EXPERT_MODE };

            List<TopologyParameter> result = new List<TopologyParameter>();

            string reference = string.Format(REFERENCE_SELECTED_ITEM_PATH, DRIVE_ATV12);
            string firmware = string.Format(FIRMWARE_VERSION_SELECTED_ITEM_PATH, DRIVE_ATV12);
            string standard = string.Format(STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV12);

            result.Add(new TopologyParameter(reference, references));
            result.Add(new TopologyParameter(firmware, firmwares));
            result.Add(new TopologyParameter(standard, modes));
            return result;
        }

        /// <summary>
        /// Firmware "V1.4IEXX" with mode YES.
        /// </summary>
        private IEnumerable DriveAtv12_v4Standard()
        {
            List<string> references = new List<string>() { "ATV12H018F1", "ATV12H037F1", "ATV12H075F1", "ATV12P037F1", "ATV12H018M2", "ATV12H037M2", "ATV12H055M2", "ATV12H075M2", "ATV12HU15M2", "ATV12HU22M2", "ATV12P037M2", "ATV12P055M2", "ATV12P075M2", "ATV12H018M2319 ", "ATV12H037M2319 ", "ATV12H055M2319 ", "ATV12H075M2319 ", "ATV12HU15M2319 ", "ATV12HU22M2319 ", "ATV12P037M2319 ", "ATV12P055M2319 ", "ATV12P075M2319 ", "ATV12H018M3", "ATV12H037M3", "ATV12H075M3", "ATV12HU15M3", "ATV12HU22M3", "ATV12HU30M3", "ATV12HU40M3", "ATV12P037M3", "ATV12P075M3", "ATV12PU15M3", "ATV12PU22M3", "ATV12PU30M3", "ATV12PU40M3" };
            List<string> firmwares = new List<string>() { "V1.4IEXX" };
            List<string> modes = new List<string>() { STANDARD_MODE };

            List<TopologyParameter> result = new List<TopologyParameter>();

            string reference = string.Format(REFERENCE_SELECTED_ITEM_PATH, DRIVE_ATV12);
            string firmware = string.Format(FIRMWARE_VERSION_SELECTED_ITEM_PATH, DRIVE_ATV12);
            string standard = string.Format(STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV12);

            result.Add(new TopologyParameter(reference, references));
            result.Add(new TopologyParameter(firmware, firmwares));
            result.Add(new TopologyParameter(standard, modes));
            return result;
        }
    }
}

/*
 * Fills the temporary drive topology from a DeviceStructure given by the loader. It first writes
 * "NO" into the Drive_IsStandardMode attribute, then converts the hex compatibility string into
 * 16-bit values and stores three of them as identification attributes. During those writes the
 * environment's CurrentUC attribute is switched to "LoaderAction", and the try/finally restores it
 * afterwards. The service reports true whether or not a DeviceStructure was supplied.
 */
using System;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using ParametersManager.Architecture;
using DD.SysDev.Architecture;
using DD.SysDev.System;
using ParametersManager.Valorizations.Attributes;

namespace Nano3SystemServices.Loader
{
    /// <summary>
    /// This class is used to generate the virtual topology.
    /// </summary>
    public class LoaderSetTopology : SynchronousService
    {
        private const string _Model = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp";
        /// <summary>
        /// _Compat attributes
        /// </summary>
        private static readonly string[] _CompatAttributes = new string[]
        {
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_NCVfromLoader",
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_VCALfromLoader",
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_C1CT",
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_PWVU",
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_PCN9",
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_PCNA",
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_PCNB",
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_SPN",
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_VGP",
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_VFD"
        };
   
        /// <summary>
        /// The system device
        /// </summary>
        private readonly IDeviceBrick systemDevice;
        /// <summary>
        /// Product expert mode value
        /// </summary>
        private const string EXPERT_MODE = "NO";
        /// <summary>
        /// Exact path of the Model.
        /// </summary>
        private const string MODEL_PATH = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|";

        /// <summary>
        /// Exact path of the IsStdAttribute.
        /// </summary>
        private const string Is_Standard_Path = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_IsStandardMode";

        /// <summary>
        /// serviceOwner is cast directly, so an owner that is not an IDeviceBrick throws
        /// InvalidCastException here rather than later.
        /// </summary>
        public LoaderSetTopology(IArchitectureElement serviceOwner)
   : base("LoaderSetTopology", serviceOwner)
        {
            systemDevice = (IDeviceBrick)serviceOwner;
        }

        private void SetExpertModeForConversion()
        {
            // Skips the write when there is no device or the attribute path does not resolve.
            if (systemDevice != null)
            {
                var isStandardAttribute = systemDevice.ParametersManager.GetAttribute(Is_Standard_Path);
                if (isStandardAttribute != null)
                {
                    isStandardAttribute.ChangeFrom(this, EXPERT_MODE);
                }
            }
        }

        /// <summary>
        /// Executes the service.
        /// </summary>
        /// <param name="arguments">The arguments.</param>
        /// <returns></returns>
        protected override object[] DoExecute(params object[] arguments)
        {
            // Runs before the argument check, so the standard-mode attribute is set to "NO" even
            // when no DeviceStructure is passed.
            this.SetExpertModeForConversion();
            // arguments must hold at least one element; a first element of another type skips the
            // conversion, and the call still returns true.
            var deviceStructure = arguments[0] as DeviceStructure;
            if (deviceStructure != null)
            {

                string currentUCAttrFullName = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#CurrentUC";
                var currentUCAttribute = systemDevice.ExtraDataParametersManager.GetElement(currentUCAttrFullName) as IAttribute;
                string lastUC = currentUCAttribute.AsString();
                // CurrentUC is switched to "LoaderAction" during the writes and restored
                // afterwards, also when an exception comes in between.
                currentUCAttribute.ChangeFromString(this, "LoaderAction");
                try
                {
                    //Convert the Compatibility data
                    var compatData = HexaTool.HexaStringToByteArray(deviceStructure.CompatibilityData);
                    var ushortData = parseCompatData(compatData);
                    // Only the first two values are stored here: index 0 goes to
                    // Drive_NCVfromLoader and index 1 to Drive_VCALfromLoader.
                    for (int i = 0; i < 2; ++i)
                    {
                        IAttribute compatAttribute = systemDevice.ParametersManager.GetAttribute(_CompatAttributes[i]);
                        compatAttribute.ChangeFromString(this, ushortData[i].ToString());
                    }
                    
                    // Index 8 in both arrays is Drive_VGP; the remaining parsed values are not
                    // written.
                    IAttribute vgpAttribute = systemDevice.ParametersManager.GetAttribute(_CompatAttributes[8]);
                    vgpAttribute.ChangeFromString(this, ushortData[8].ToString());
                }
                finally
                {
                    currentUCAttribute.ChangeFromString(this, lastUC);
                }
            }
            return new object[] { true };
        }

        /// <summary>
        /// Turns 20 bytes into 10 big-endian ushorts by swapping each pair before BitConverter on a
        /// little-endian machine. For example, bytes 0x12, 0x34 give 0x1234, stored as the decimal
        /// text "4660". Fewer than 20 bytes throws IndexOutOfRangeException.
        /// </summary>
        private ushort[] parseCompatData(byte[] compatData)
        {
            var ret = new ushort[10];
            var tmp = new byte[2];
            for (int i = 0; i < 10; i++)
            {
                tmp[0] = compatData[i * 2 + 1];
                tmp[1] = compatData[i * 2];
                ret[i] = BitConverter.ToUInt16(tmp, 0);
            }
            return ret;
        }
    }
}

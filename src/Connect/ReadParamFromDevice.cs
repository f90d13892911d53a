/*
 * Registers the synchronous service "ReadSynchronizedParameter" on a device brick. Executing it
 * reads nothing and returns a single-element array holding true.
 */
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;

namespace Nano3SystemServices.Connect
{
    [DefaultService(true)]
    public class ReadParamFromDevice : SynchronousService
    {
        #region services ID

        /// <summary>
        /// Identifier handed to the SynchronousService base constructor.
        /// </summary>
        private const string SERVICE_ID = "ReadSynchronizedParameter";

        #endregion


        public ReadParamFromDevice(IDeviceBrick serviceOwner) : base(SERVICE_ID, serviceOwner)
        {

        }

        /// <summary>
        /// Reports the synchronized parameter reading as done.
        /// </summary>
        /// <param name="arguments">ignored.</param>
        /// <returns>always true.</returns>
        protected override object[] DoExecute(params object[] arguments)
        {
            return new object[] { true };
        }
    }
}

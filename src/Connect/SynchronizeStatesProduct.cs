using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;

namespace Nano3SystemServices.Connect
{
    /// <summary>
    /// Polls the StatesSynchro service of the single sub-device on each loop step, and stops the
    /// loop once that service reports the device as not alive.
    /// </summary>
    [DefaultService(true)]
    public class SynchronizeStatesProduct : AsynchronousServiceLoop
    {
        #region Private constants

        private const string SERVICE_ID = "StatesSynchro";
        private const string SUB_SERVICE_ID = "StatesSynchro";

        #endregion

        #region Private members

        private IDeviceBrick systemDevice;
        private IDeviceBrick currentDevice;

        #endregion

        #region Constructor

        public SynchronizeStatesProduct(IDeviceBrick serviceOwner) : base(SERVICE_ID, serviceOwner)
        {
            this.systemDevice = serviceOwner;
        }

        #endregion

        #region Private methodes

        public override bool BeforeRun(params object[] arguments)
        {
            bool res = false;
            ChangeWaitTime(1000);

            //Il y a qu'un seul device
            if (systemDevice.SubDevices != null && systemDevice.SubDevices.Count == 1)
            {
                // Only the first and only sub-device is used. Returns false when there is no
                // sub-device, more than one, or the service does not exist on it.
                foreach (IDeviceBrick device in systemDevice.SubDevices.Values)
                {
                    currentDevice = device;

                    //Il existe le service qu'on souhaite lancer
                    if (!currentDevice.SynchronousServiceExists(SERVICE_ID))
                   {
                        break;
                    }

                    //On lance le service
                    res = currentDevice.InitSynchronousDeviceService(SERVICE_ID, arguments);

                    //On a traité le seul device attendu, on stop la boucle
                    break;
                }
            }

            return res;
        }

        public override object[] AfterRun(bool interupted, params object[] arguments)
        {
            // Ends the same service id that BeforeRun initialised on the device.
            currentDevice.EndSynchronousDeviceService(SERVICE_ID, new object[] { });
            return new object[] { };
        }

        #endregion

        #region Derived from AsynchronousServiceLoop

        protected override void DoOneStep()
        {
            object[] res = currentDevice.ExecuteSynchronousDeviceService(SERVICE_ID);

            //Le service du device retourne un log indiquant l'état du device
            //Exemple le service peut lancer une commande ReadByte qui par définition peut retourner
            // true   si le produit répond
            // false  si le produit ne répond pas
            if (res != null && res.Length == 1 && IsBool(res[0]))
            {
                // Only a one-element result that reads as a boolean is acted on. Any other shape,
                // including null, leaves the loop running.
                bool isAlive = (bool) res[0];
                if (!isAlive)
                {
                    //Dans le cas ou le produit ne répond plus, on arrete le thread qui lance les check out product
                    Stop();
                }
            }
        }

        #endregion

        #region Private methodes for analize result

        /// <summary>
        /// Est ce qu'on a un booléen
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool IsBool(object value)
        {
            bool res = false;
            // Null gives false. Otherwise true only when the value's text parses as a boolean,
            // such as "True" or "false".
            if (value != null) return bool.TryParse(value.ToString(), out res);
            return res;
        }

        #endregion
    }
}

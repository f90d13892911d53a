/*
 * Base for synchronous services that pass their call on to the system's single sub-device. A
 * subclass supplies its own service id and the id of the drive service to run. DoExecuteOnDevice
 * resolves the drive, checks that the service exists, then runs init, execute and end in that
 * order. If any step fails it returns an empty array.
 */
namespace Nano3SystemServices.Connect
{
    using ArchitectureLayer.Services;
    using DD.SysDev.Architecture;

    public abstract class SynchronousConnectService : SynchronousService
    {
        #region private members

        protected SystemDeviceBrick systemDevice;
        protected IDeviceBrick driveDevice;
        private readonly string driveServiceId;

        #endregion


        protected SynchronousConnectService(string serviceId, IServiceOwner serviceOwner, string driveServiceId) : base(serviceId, serviceOwner)
        {
            this.driveServiceId = driveServiceId;
            // The explicit cast throws if the owner is not a SystemDeviceBrick; a null owner
            // leaves systemDevice null.
            systemDevice = (SystemDeviceBrick)serviceOwner;
        }


        private void SetDriveDevice()
        {
            // Assigns only when there is exactly one sub-device; otherwise driveDevice keeps its
            // earlier value, which is null before any successful assignment.
            if (systemDevice != null && systemDevice.SubDevices != null && systemDevice.SubDevices.Count == 1)
            {
                //On ne gère qu'un seul sous produit (qui est le  drive)
                foreach (IDeviceBrick device in systemDevice.SubDevices.Values)
                {
                    driveDevice = device;
                    break;
                }
            }
        }

        protected object[] DoExecuteOnDevice(object[] arguments)
        {
            object[] result = new object[] { };

            SetDriveDevice();
            if (driveDevice != null)
            {
                //Existe le service demandé sur le drive
                bool serviceOk = driveDevice.SynchronousServiceExists(driveServiceId);

                if (serviceOk)
                {
                    //On appelle la méthode d'init
                    bool initOk = driveDevice.InitSynchronousDeviceService(driveServiceId, arguments);
                    // Execute and End run only after a successful init, and all three calls get
                    // the same arguments.
                    if (initOk)
                    {
                        result = driveDevice.ExecuteSynchronousDeviceService(driveServiceId, arguments);
                        driveDevice.EndSynchronousDeviceService(driveServiceId, arguments);
                    }
                }
            }
            return result;
        }
    }
}

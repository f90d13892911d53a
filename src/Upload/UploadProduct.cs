/*
 * Uploads the product by running a drive-side synchronous service, choosing between the full and
 * the basic upload service. BeforeRun picks the service id from the standard-mode attribute
 * supplied by the base class, and OnRun runs that service and records its boolean outcome before
 * handing control back to the base run.
 */
using ArchitectureLayer.Architecture.Attributes;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;
using System;

namespace Nano3SystemServices.Upload
{
    [DefaultService(true)]
    public class UploadProduct : TransfertProduct
    {
        private const string UPLOAD_DRIVE_SERVICE_ID = "UploadDevice";
        private const string UPLOAD_BASIC_DRIVE_SERVICE_ID = "UploadBasicDevice";        

        private const string UPLOAD_SYSTEM_SERVICE_ID = "UploadSystem";

        /// <summary>
        /// Kept between runs, so when the attribute is null a later BeforeRun reuses the choice
        /// made by an earlier one.
        /// </summary>
        private string serviceId = UPLOAD_DRIVE_SERVICE_ID;
        /// <summary>
        /// serviceId stays the full upload service until BeforeRun sees a non-null isStandardModeAttr.
        /// </summary>
        public UploadProduct(SystemDeviceBrick serviceOwner) : base(UPLOAD_SYSTEM_SERVICE_ID, serviceOwner, UPLOAD_DRIVE_SERVICE_ID)
        {
        }

        public override bool BeforeRun(params object[] arguments)
        {   
            bool preCommandValid = base.BeforeRun(arguments);
            if (isStandardModeAttr != null)
            {
                // Any casing of "YES" selects the basic upload; every other non-null value selects
                // the full one.
                if(isStandardModeAttr.AsString().Equals("YES", StringComparison.OrdinalIgnoreCase))
                {
                    serviceId = UPLOAD_BASIC_DRIVE_SERVICE_ID;
                }
                else
                {
                    serviceId = UPLOAD_DRIVE_SERVICE_ID;
                }
            }
            return preCommandValid;
        }

        protected override void OnRun(params object[] arguments)
        {
            LaunchTransfer();
            base.OnRun(arguments);
        }

        /// <summary>
        /// The flag is cleared first and set only when the service exists, initializes and returns
        /// a non-empty result. Because OnRun calls this before base.OnRun, the flag is already set
        /// when the base run starts.
        /// </summary>
        private void LaunchTransfer()
        {
            tranferSuceeded = false;
            if (driveDevice.SynchronousServiceExists(serviceId) && driveDevice.InitSynchronousDeviceService(serviceId, null))
            {
                object[] transferResults = driveDevice.ExecuteSynchronousDeviceService(serviceId, null);
                if (transferResults != null && transferResults.Length > 0)
                    tranferSuceeded = (bool)transferResults[0];
            }
        }
    }
}

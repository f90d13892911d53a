#region Using Directives

using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

using DD.SysDev.Architecture;

#endregion

namespace Nano3SystemServices.Connect
{
	#region Constants

	/// <summary>
	/// Service to write calculated parameter in the device.
	/// </summary>
	[DefaultService(true)]
	public class WriteParamInDevice : SynchronousService
	{
		#region Constants

		/// <summary>
		/// Service identifier.
		/// </summary>
		private const string SERVICE_ID = "WriteSynchronizedParameter";

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="WriteParamInDevice"/> class.
		/// </summary>
		/// <param name="serviceOwner">The service owner.</param>
		public WriteParamInDevice(IDeviceBrick serviceOwner) : base(SERVICE_ID, serviceOwner)
		{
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
			// Always reports success with a single true, whatever the arguments. The service
			// registers under the id WriteSynchronizedParameter, not its class name, so callers
			// must use that id.
			return new object[] { true };
		}

		#endregion
	}

	#endregion
}

#region Using Directives


using ArchitectureLayer.Services;
using ArchitectureLayer.Architecture;

#endregion

namespace Nano3SystemServices.Loader
{
	#region Constants

	/// <summary>
	/// LoaderGetProtocolID
	/// </summary>
	public class LoaderGetProtocolID : SynchronousService
	{
		#region Constants

		/// <summary>
		/// Devicese services identifier.
		/// </summary>
		private const string SERVICE_ID = "LoaderGetProtocolID";

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="LoaderGetProtocolID"/> class.
		/// </summary>
		/// <param name="serviceOwner">The service owner.</param>
		public LoaderGetProtocolID(IArchitectureElement serviceOwner) : base (SERVICE_ID, serviceOwner)
		{
			// nothing to do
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
			//get the protocol ID
			return new object[] { "IOC" };
		}

		#endregion
	}

	#endregion
}

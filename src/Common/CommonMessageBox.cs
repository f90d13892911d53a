#region Using Directives

using System.Collections.Generic;

using ArchitectureLayer.Architecture;

using DD.FM;
using DD.FM.Architecture;

using ArchitectureLayer.Services;

#endregion

namespace Nano3SystemServices.Common
{
	#region Constants

	/// <summary>
	/// Common Message Box
	/// </summary>
	public class CommonMessageBox
	{
		/// <summary>
		/// function manager brick path
		/// </summary>
		private const string cFunctionManagerBrickPath = "ATV12#FunctionModule#FunctionModule.DD.UserFunctions";

		/// <summary>
		/// Shows the message box.
		/// </summary>
		/// <param name="msgSettings">The msg settings.</param>
		/// <param name="messagesList">The messages to show.</param>
		/// <param name="kernel">The kernel.</param>
		/// <returns>The user selection.</returns>
		public static MsgBt ShowModal(MsgConf msgSettings, List<string> messagesList, IKernel kernel)
		{
			// The function manager is looked up by its fixed path on every call, and the button
			// the user picked is returned as DisplayMessageDialogBox reports it.
			FunctionsManagerBrick FM = kernel.ElementsProvider.GetElement<FunctionsManagerBrick>(cFunctionManagerBrickPath);
			return FM.functionsProvider.DisplayMessageDialogBox(msgSettings, messagesList);
		}
	}

	#endregion
}

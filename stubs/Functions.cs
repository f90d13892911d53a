// Stand-in for the host framework's functions manager: its dialogs are shown for real in WinForms.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DD.FM;
using GUILibraryInterfaces.Common;
using GUILibraryInterfaces.DialogBox;

namespace DD.FM
{
	public enum MsgIco
	{
		Warning
	}

	public enum MsgStyle
	{
		Modal
	}

	public enum MsgBt
	{
		OK
	}

	/// <summary>The settings of a message box: icon, style, button and header.</summary>
	public class MsgConf
	{
		public MsgConf(MsgIco icon, MsgStyle style, MsgBt button, string header)
		{
			Button = button;
			Header = header;
		}

		public MsgBt Button { get; }
		public string Header { get; }
	}
}

namespace DD.FM.Architecture
{
	/// <summary>Shows the dialogs of the functions.</summary>
	public interface IFunctionsProvider
	{
		object[] DisplayComplexDialogBoxNoBorder(string dialogBoxName);
		object[] DisplayComplexDialogBox(string dialogBoxName, string message);
		MsgBt DisplayMessageDialogBox(MsgConf settings, List<string> messages);
	}

	/// <summary>The functions manager, registered in the kernel.</summary>
	public class FunctionsManagerBrick
	{
		public IFunctionsProvider functionsProvider;
	}

	/// <summary>Shows each dialog modally in its own form.</summary>
	public class FunctionsProvider : IFunctionsProvider
	{
		/// <summary>Raised when a dialog's form is shown.</summary>
		public static event Action<Form> DialogShown;

		public object[] DisplayComplexDialogBoxNoBorder(string dialogBoxName)
		{
			return ShowComplexDialogBox(dialogBoxName, null, FormBorderStyle.None);
		}

		public object[] DisplayComplexDialogBox(string dialogBoxName, string message)
		{
			return ShowComplexDialogBox(dialogBoxName, message, FormBorderStyle.FixedDialog);
		}

		public MsgBt DisplayMessageDialogBox(MsgConf settings, List<string> messages)
		{
			Form form = NewForm(settings.Header, string.Join(Environment.NewLine, messages));
			AddButton(form, settings.Button.ToString(), null);
			Show(form);
			return settings.Button;
		}

		/// <summary>
		/// Shows the dialog box of that class name, or, where no loaded assembly holds it, a prompt
		/// with the message whose OK answers 0 and Cancel, or closing it, 1.
		/// </summary>
		private object[] ShowComplexDialogBox(string dialogBoxName, string message, FormBorderStyle border)
		{
			Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
				.FirstOrDefault(t => t.Name == dialogBoxName && t.IsSubclassOf(typeof(PSDialogBoxGeneric)));
			object[] result = new object[1];
			Form form;
			if (type != null)
			{
				PSDialogBoxGeneric dialogBox = (PSDialogBoxGeneric)Activator.CreateInstance(type);
				dialogBox.Result = result;
				dialogBox.BuildLayout(message);
				form = NewForm(dialogBox.Title, null);
				form.ClientSize = dialogBox.Size;
				form.Controls.Add(dialogBox);
			}
			else
			{
				form = NewForm(dialogBoxName, message);
				result[0] = 1;
				AddButton(form, "OK", () => result[0] = 0);
				AddButton(form, "Cancel", () => result[0] = 1);
			}
			form.FormBorderStyle = border;
			Show(form);
			return result;
		}

		private static Form NewForm(string title, string text)
		{
			Form form = new Form { Text = title, ClientSize = new Size(420, 150), StartPosition = FormStartPosition.CenterScreen };
			if (text != null)
			{
				form.Controls.Add(new Label { Text = text, Location = new Point(12, 12), Size = new Size(396, 90) });
			}
			return form;
		}

		private static void AddButton(Form form, string text, Action onClick)
		{
			Button button = new Button { Text = text, Name = text, Location = new Point(12 + 100 * form.Controls.OfType<Button>().Count(), 110) };
			button.Click += (sender, e) => { onClick?.Invoke(); form.Close(); };
			form.Controls.Add(button);
		}

		private static void Show(Form form)
		{
			form.Shown += (sender, e) => DialogShown?.Invoke(form);
			using (form)
			{
				form.ShowDialog();
			}
		}
	}
}

namespace GUILibraryInterfaces.Common
{
	/// <summary>A designer property bound to a model attribute.</summary>
	public class PropertyModel
	{
		public enum OperationValue
		{
			eEqual
		}

		public string AttributeName { get; set; }
		public string AttributeType { get; set; }
		public OperationValue Operation { get; set; }
	}
}

namespace GUILibraryInterfaces.DialogBox
{
	/// <summary>A dialog box shown by the functions manager in a form of its own.</summary>
	public class PSDialogBoxGeneric : UserControl
	{
		public string Title { get; set; }
		public object Result { get; set; }
		public PropertyModel PSBackColor { get; } = new PropertyModel();
		public PropertyModel PSVisible { get; } = new PropertyModel();
		public PropertyModel PSWidgetIdentifer { get; } = new PropertyModel();

		public virtual void BuildLayout(string context)
		{
		}

		public void CloseDialogBox()
		{
			FindForm()?.Close();
		}
	}
}

namespace GUIDeviceLibrary.SafetyPopup
{
	/// <summary>The safety messages of the device library.</summary>
	public class SafetyMessages
	{
	}
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DD.FM.Architecture;
using ParametersManager.Valorizations.Attributes;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Nano3SystemServices.Tests
{
	/// <summary>A Host built from state lines, with its trace kept and its dialogs answered.</summary>
	public sealed class TestHost : IDisposable
	{
		/// <summary>A drive that answers, not in fault, one sub-device.</summary>
		public static readonly string[] Sample = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.state"));

		private readonly StringWriter trace = new StringWriter();
		private readonly TextWriterTraceListener listener;
		private readonly Queue<Action<Form>> answers = new Queue<Action<Form>>();

		public TestHost(params string[] stateLines)
		{
			Host = new Host(Sample.Concat(stateLines));
			listener = new TextWriterTraceListener(trace);
			Trace.Listeners.Add(listener);
			FunctionsProvider.DialogShown += Answer;
		}

		public Host Host { get; }

		/// <summary>The titles and texts of the dialogs shown, in order.</summary>
		public List<string> Dialogs { get; } = new List<string>();

		public string TraceText
		{
			get { Trace.Flush(); return trace.ToString(); }
		}

		/// <summary>The next dialog shown is answered by clicking its button of that name.</summary>
		public TestHost Click(string buttonName)
		{
			answers.Enqueue(form => form.Controls.Find(buttonName, true).Cast<Button>().Single().PerformClick());
			return this;
		}

		/// <summary>The next dialog shown is closed without a click.</summary>
		public TestHost CloseDialog()
		{
			answers.Enqueue(form => form.Close());
			return this;
		}

		public object[] Run(string serviceId, params object[] arguments)
		{
			return Host.Run(serviceId, arguments);
		}

		public IAttribute Attribute(string path)
		{
			return new[] { Host.SystemModel, Host.ExtraDataModel, Host.DriveModel }.Select(m => m.GetAttribute(path)).First(a => a != null);
		}

		private void Answer(Form form)
		{
			Dialogs.Add(form.Text + ": " + string.Join(" ", form.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>())).OfType<Label>().Select(l => l.Text)));
			Action<Form> answer = answers.Count > 0 ? answers.Dequeue() : (f => f.Close());
			form.BeginInvoke(new Action(() => answer(form)));
		}

		public void Dispose()
		{
			FunctionsProvider.DialogShown -= Answer;
			Trace.Listeners.Remove(listener);
			Assert.Empty(answers);
		}
	}
}

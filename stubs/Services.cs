// Stand-in for the host framework's kernel and service bases: only what Nano3SystemServices calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace ArchitectureLayer.Architecture
{
	/// <summary>An element of the architecture: it gives its kernel.</summary>
	public interface IArchitectureElement
	{
		IKernel Kernel { get; }
	}

	/// <summary>The kernel: services manager and elements provider.</summary>
	public interface IKernel
	{
		ServicesManager ServicesManager { get; }
		ElementsProvider ElementsProvider { get; }
	}

	/// <summary>The kernel of the stand-in host.</summary>
	public class Kernel : IKernel
	{
		public ServicesManager ServicesManager { get; } = new ServicesManager();
		public ElementsProvider ElementsProvider { get; } = new ElementsProvider();
	}

	/// <summary>Keeps and traces the notified errors and the internal service calls.</summary>
	public class ServicesManager
	{
		public List<string> Errors { get; } = new List<string>();
		public List<object[]> InternalServiceCalls { get; } = new List<object[]>();

		public void NotifyError(ArchitectureLayer.Services.ErrorLevel level, string message)
		{
			Errors.Add(message);
			Trace.WriteLine(level + " error: " + message);
		}

		public object[] ExecuteInternalService(string serviceId, params object[] arguments)
		{
			List<object> call = new List<object> { serviceId };
			call.AddRange(arguments);
			InternalServiceCalls.Add(call.ToArray());
			Trace.WriteLine("Internal service " + string.Join(", ", call));
			return null;
		}
	}

	/// <summary>Gives the elements registered by their path.</summary>
	public class ElementsProvider
	{
		private readonly Dictionary<string, object> elements = new Dictionary<string, object>();

		public void Register(string path, object element)
		{
			elements[path] = element;
		}

		public object GetElement(string path)
		{
			object element;
			elements.TryGetValue(path, out element);
			return element;
		}

		public T GetElement<T>(string path) where T : class
		{
			return GetElement(path) as T;
		}
	}
}

namespace ArchitectureLayer.Architecture.Attributes
{
	/// <summary>Marks a service the host loads by default.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class DefaultServiceAttribute : Attribute
	{
		public DefaultServiceAttribute(bool isDefault)
		{
		}
	}
}

namespace ArchitectureLayer.Services
{
	using ArchitectureLayer.Architecture;

	public enum ErrorLevel
	{
		Fatal
	}

	/// <summary>An owner of services.</summary>
	public interface IServiceOwner : IArchitectureElement
	{
	}

	/// <summary>What every service holds: its id, its owner and the owner's kernel.</summary>
	public abstract class Service
	{
		protected IArchitectureElement owner;
		protected IKernel kernel;

		protected Service(string serviceId, IArchitectureElement serviceOwner)
		{
			ServiceId = serviceId;
			owner = serviceOwner;
			kernel = serviceOwner == null ? null : serviceOwner.Kernel;
		}

		public string ServiceId { get; }
	}

	/// <summary>A service that runs at once and answers its results.</summary>
	public abstract class SynchronousService : Service
	{
		protected SynchronousService(string serviceId, IArchitectureElement serviceOwner) : base(serviceId, serviceOwner)
		{
		}

		public object[] Execute(params object[] arguments)
		{
			return DoExecute(arguments);
		}

		protected abstract object[] DoExecute(params object[] arguments);
	}

	/// <summary>A service run in three steps; nothing runs past a false BeforeRun.</summary>
	public abstract class AsynchronousService : Service
	{
		protected AsynchronousService(string serviceId, IArchitectureElement serviceOwner) : base(serviceId, serviceOwner)
		{
		}

		/// <summary>Runs the service; null when BeforeRun refused it.</summary>
		public object[] Run(params object[] arguments)
		{
			if (!BeforeRun(arguments))
			{
				return null;
			}
			OnRun(arguments);
			return AfterRun(false, arguments);
		}

		public virtual bool BeforeRun(params object[] arguments)
		{
			return true;
		}

		protected abstract void OnRun(params object[] arguments);

		public virtual object[] AfterRun(bool interupted, params object[] arguments)
		{
			return new object[] { };
		}
	}

	/// <summary>A service whose run repeats one step until it is stopped.</summary>
	public abstract class AsynchronousServiceLoop : AsynchronousService
	{
		private readonly ManualResetEvent stopped = new ManualResetEvent(false);
		private int waitTime;

		protected AsynchronousServiceLoop(string serviceId, IArchitectureElement serviceOwner) : base(serviceId, serviceOwner)
		{
		}

		protected void ChangeWaitTime(int milliseconds)
		{
			waitTime = milliseconds;
		}

		public void Stop()
		{
			stopped.Set();
		}

		protected override void OnRun(params object[] arguments)
		{
			stopped.Reset();
			do
			{
				DoOneStep();
			}
			while (!stopped.WaitOne(waitTime));
		}

		protected abstract void DoOneStep();
	}
}

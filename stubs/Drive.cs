// Stand-in for the ATV12 drive: a simulated drive behind the protocols manager, and the drive sub-device.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using ParametersManager;

namespace DD.ProtMgr.Architecture
{
	/// <summary>The port of the protocols manager, through which the drive is reached.</summary>
	public interface IProtocolsManagerPort
	{
		object[] Connect();
		void Disconnect();
		object[] ExecuteCommunicationService(string serviceId, params object[] arguments);
		void LockProtocol();
		void ReleaseProtocolLock();
	}
}

namespace DD.ProtMgr
{
	/// <summary>A simulated drive holding 16-bit registers by address, answering or not.</summary>
	public class SimulatedDrive : IProtocolsManagerPort
	{
		private const int STATUS_ADDRESS = 3201;
		private const int VELOCITY_ADDRESS = 3202;

		public Dictionary<int, ushort> Registers { get; } = new Dictionary<int, ushort>();

		public bool Online { get; set; } = true;

		public object[] Connect()
		{
			Trace.WriteLine("Drive connect: " + (Online ? "answered" : "no answer"));
			return new object[] { Online, Online ? "Connected" : "The drive does not answer" };
		}

		public void Disconnect()
		{
			Trace.WriteLine("Drive disconnect");
		}

		public void LockProtocol()
		{
		}

		public void ReleaseProtocolLock()
		{
		}

		/// <summary>
		/// IocReadObject(address, n, sizeInBytes, .., .., requestName), IocWriteObject(address, n,
		/// bytes, .., .., requestName), UpdateStatusAndVelocity(.., .., requestName, ..).
		/// </summary>
		public object[] ExecuteCommunicationService(string serviceId, params object[] arguments)
		{
			switch (serviceId)
			{
				case "IocReadObject":
					byte[] bytes = Read(Convert.ToInt32(arguments[0]), Convert.ToInt32(arguments[2]) / 2, (string)arguments[5]);
					return new object[] { bytes != null, bytes };
				case "IocWriteObject":
					return new object[] { Write(Convert.ToInt32(arguments[0]), (byte[])arguments[2], (string)arguments[5]), null };
				case "UpdateStatusAndVelocity":
					byte[] words = Read(STATUS_ADDRESS, 2, (string)arguments[2]);
					return words == null ? new object[] { false, null }
						: new object[] { true, new object[] { (uint)(words[0] << 8 | words[1]), (uint)(words[2] << 8 | words[3]) } };
				default:
					return null;
			}
		}

		/// <summary>The registers from the address on, big-endian; null offline or for an address the drive lacks.</summary>
		private byte[] Read(int address, int count, string requestName)
		{
			bool answered = Online && Enumerable.Range(address, count).All(Registers.ContainsKey);
			byte[] bytes = answered ? Enumerable.Range(address, count).SelectMany(a => new[] { (byte)(Registers[a] >> 8), (byte)Registers[a] }).ToArray() : null;
			Trace.WriteLine("Drive read " + requestName + " @" + address + " x" + count + ": " + (answered ? BitConverter.ToString(bytes) : "no answer"));
			return bytes;
		}

		private bool Write(int address, byte[] bytes, string requestName)
		{
			int count = bytes.Length / 2;
			bool answered = Online && Enumerable.Range(address, count).All(Registers.ContainsKey);
			for (int i = 0; answered && i < count; i++)
			{
				Registers[address + i] = (ushort)(bytes[2 * i] << 8 | bytes[2 * i + 1]);
			}
			Trace.WriteLine("Drive write " + requestName + " @" + address + " " + BitConverter.ToString(bytes) + ": " + (answered ? "done" : "no answer"));
			return answered;
		}
	}

	/// <summary>The drive sub-device and the services the system services call on it.</summary>
	public class DriveDevice : DeviceBrick
	{
		public DriveDevice()
		{
			services["StatesSynchro"] = arguments => new object[] { (bool)protocolsManager.ExecuteCommunicationService("UpdateStatusAndVelocity", (byte)1, (byte)0, "StatesSynchro", (ushort)0)[0] };
			services["RefreshConfigurationDevice"] = services["RefreshConfigurationBasicDevice"] = CopyParametersFromDrive;
			services["UploadDevice"] = services["UploadBasicDevice"] = CopyParametersFromDrive;
		}

		/// <summary>Copies every model parameter that has an mbAddress from the drive into its Value.</summary>
		private object[] CopyParametersFromDrive(object[] arguments)
		{
			ParametersManagerBrick model = (ParametersManagerBrick)ParametersManager;
			bool allAnswered = true;
			foreach (string path in model.AttributePaths.Where(p => p.EndsWith("|ATB#mbAddress")).ToList())
			{
				string parameter = path.Substring(0, path.Length - "|ATB#mbAddress".Length);
				object[] read = protocolsManager.ExecuteCommunicationService("IocReadObject", Convert.ToUInt32(model.GetAttribute(path).AsObject()), (byte)1, (byte)2, (byte)1, (byte)0, parameter);
				if ((bool)read[0])
				{
					byte[] bytes = (byte[])read[1];
					model.GetAttribute(parameter + "|ATB#Value").ChangeFrom(this, (ushort)(bytes[0] << 8 | bytes[1]));
				}
				allAnswered = allAnswered && (bool)read[0];
			}
			return new object[] { allAnswered };
		}
	}
}

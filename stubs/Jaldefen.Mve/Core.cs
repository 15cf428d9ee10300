// Stand-in for the MVE host (Jaldefen.Mve.Core): only what the modules and the example call.
// Ports really carry values between connected modules; there is no network editor and no property grid.

#region Using directives

using System;
using System.Collections.Generic;
using System.Threading;

#endregion

namespace Jaldefen.Mve.Core
{
	public abstract class Module
	{
		private Dictionary<string, object> inputs = new Dictionary<string, object>();
		private Dictionary<string, Module> sources = new Dictionary<string, Module>();
		private Dictionary<string, List<KeyValuePair<Module, string>>> targets = new Dictionary<string, List<KeyValuePair<Module, string>>>();

		public abstract void Execute();

		// The host's part: connects an out-port of this module to an in-port of the target module.
		public void Connect(string outPort, Module target, string inPort)
		{
			this.targets[outPort].Add(new KeyValuePair<Module, string>(target, inPort));
			target.sources[inPort] = this;
		}

		protected void AddInPort(string name, Type type, bool required, bool multiple)
		{
			this.inputs[name] = null;
		}

		protected void AddOutPort(string name, Type type, bool multiple)
		{
			this.targets[name] = new List<KeyValuePair<Module, string>>();
		}

		protected void SetOutput(string port, object value, bool keep)
		{
			foreach (KeyValuePair<Module, string> target in this.targets[port])
				target.Key.inputs[target.Value] = value;
		}

		// Executes the module connected to the in-port; its SetOutput fills the port.
		protected void UpdateInput(string port)
		{
			Module source;
			if (this.sources.TryGetValue(port, out source))
				source.Execute();
		}

		protected object GetInput(string port)
		{
			return this.inputs[port];
		}

		protected void ProgressInfo(float progress)
		{
			Console.WriteLine("{0}: {1:0}%", GetType().Name, progress * 100);
		}

		// The host stops a module's running threads when its network stops; this one never stops a network.
		protected void AddRunningThread(Thread thread)
		{
		}

		protected void RemoveRunningThread(Thread thread)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class PortInfoAttribute : Attribute
	{
		public PortInfoAttribute(string port, string description)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ModuleInfoAttribute : Attribute
	{
		public ModuleInfoAttribute(string author, string description)
		{
		}

		public string IconName { get; set; }
	}

	public class MveException : Exception
	{
		public MveException(object source, string message) : base(message)
		{
		}
	}

	public class MveInt
	{
		private int value;

		public MveInt(int value)
		{
			this.value = value;
		}

		public int Value
		{
			get { return this.value; }
		}
	}
}

#region Using directives

using System;
using System.IO;
using System.Linq;
using System.Threading;

using ShowMeshes;
using Xunit;

#endregion

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jaldefen.Mve.SimpleDirectXRenderer.Tests
{
	// Captures what the modules and the Managed DirectX stand-in write; closes the windows that a test opened.
	public abstract class FrameOutput : IDisposable
	{
		/// <summary>
		/// This is kept so that Dispose can restore the writer that was there before the test.
		/// </summary>
		private TextWriter console = Console.Out;
		private StringWriter written = new StringWriter();
		private TextWriter writer;

		protected FrameOutput()
		{
			this.writer = TextWriter.Synchronized(this.written);
			// Console.Out is shared by the whole process, which is why the assembly turns off
			// parallel tests.
			Console.SetOut(this.writer);
		}

		protected string[] Lines
		{
			get
			{
				// TextWriter.Synchronized locks the writer itself, so taking this lock keeps a
				// read from overlapping a write from a window thread.
				lock (this.writer)
					return this.written.ToString().Split('\n').Select(line => line.TrimEnd('\r')).ToArray();
			}
		}

		// the first line written that starts with the given text, waited for up to ten seconds
		protected string WaitFor(string start)
		{
			for (int i = 0; i < 100; i++)
			{
				string line = this.Lines.FirstOrDefault(l => l.StartsWith(start));
				if (line != null)
					return line;
				Thread.Sleep(100);
			}
			throw new Xunit.Sdk.XunitException("No line starts with \"" + start + "\" in:\n" + string.Join("\n", this.Lines));
		}

		public void Dispose()
		{
			Program.CloseWindows();
			Console.SetOut(this.console);
		}
	}
}

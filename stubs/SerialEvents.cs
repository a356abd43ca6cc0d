/*
 * Stand-in for the DataReceived event of a serial port on Windows. Mono's SerialPort never
 * raises it (its internal OnDataReceived exists, nothing calls it); Windows raises it on a
 * worker thread whenever bytes arrive. A background thread here raises it, one call at a time
 * and off the UI thread, for each open SerialPort field of each open form while it has bytes
 * to read. Main starts that thread, then runs the entry point of the program named first.
 */
using System;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace AvrIspFwUpdate.Stubs
{
	public static class SerialEvents
	{
		private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		private static readonly MethodInfo OnDataReceived = typeof(SerialPort).GetMethod("OnDataReceived", AnyInstance,
			null, new Type[] { typeof(SerialDataReceivedEventArgs) }, null);

		private static readonly object CharsArgs = Activator.CreateInstance(typeof(SerialDataReceivedEventArgs), AnyInstance,
			null, new object[] { SerialData.Chars }, null);

		private static Thread EventThread;

		/// <summary>
		/// Starts the thread that raises DataReceived; a second call does nothing.
		/// </summary>
		public static void Start()
		{
			if (EventThread != null)
				return;

			EventThread = new Thread(RaiseEvents);
			EventThread.IsBackground = true;
			EventThread.Start();
		}

		private static void RaiseEvents()
		{
			while (true)
			{
				foreach (SerialPort port in OpenPorts())
				{
					try
					{
						while (port.IsOpen && port.BytesToRead > 0)
							OnDataReceived.Invoke(port, new object[] { CharsArgs });
					}
					catch (Exception ex)
					{
						// A port closed between the check and the read.
						Console.Error.WriteLine("SerialEvents: " + (ex.InnerException ?? ex).Message);
					}
				}
				Thread.Sleep(5);
			}
		}

		private static SerialPort[] OpenPorts()
		{
			var ports = new System.Collections.Generic.List<SerialPort>();
			try
			{
				Form[] forms = new Form[Application.OpenForms.Count];
				((System.Collections.ICollection)Application.OpenForms).CopyTo(forms, 0);

				foreach (Form form in forms)
				{
					foreach (FieldInfo field in form.GetType().GetFields(AnyInstance))
					{
						SerialPort port = field.GetValue(form) as SerialPort;
						if (port != null && port.IsOpen)
							ports.Add(port);
					}
				}
			}
			catch (Exception)
			{
				// The list of forms changed while it was read; the next pass reads it again.
			}
			return ports.ToArray();
		}

		[STAThread]
		public static void Main(string[] args)
		{
			Start();

			MethodInfo entry = Assembly.LoadFrom(args[0]).EntryPoint;
			entry.Invoke(null, entry.GetParameters().Length == 0 ? null : new object[] { new string[0] });
		}
	}
}

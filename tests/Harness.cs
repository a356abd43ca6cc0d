using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AvrIspFwUpdate;
using AvrIspFwUpdate.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AvrIspFwUpdate.Tests
{
	/// <summary>
	/// A null-modem pair made by socat: the program's end is listed as a serial port, the device
	/// end is for the device stand-in or for the test playing the device.
	/// </summary>
	public sealed class SerialPair : IDisposable
	{
		private static int Count;

		public readonly string PortName;
		public readonly string DeviceEnd;
		private readonly Process Socat;

		public SerialPair()
		{
			int n = Interlocked.Increment(ref Count);
			PortName = "/dev/ttyUSBtest" + Process.GetCurrentProcess().Id + "-" + n;
			DeviceEnd = Path.Combine(Path.GetTempPath(), "device-end-" + Process.GetCurrentProcess().Id + "-" + n);
			Socat = Process.Start("socat", "pty,raw,echo=0,link=" + PortName + " pty,raw,echo=0,link=" + DeviceEnd);
			Harness.WaitFor(() => File.Exists(PortName) && File.Exists(DeviceEnd), "the socat pair");
		}

		public void Dispose()
		{
			if (!Socat.HasExited)
				Socat.Kill();
			Socat.WaitForExit();
			File.Delete(PortName);
			File.Delete(DeviceEnd);
		}
	}

	/// <summary>
	/// The dialog on its own STA thread, started as the program starts it, with the "Connect
	/// target" box closed; every call on a control goes through the dialog's own thread.
	/// </summary>
	public sealed class Harness : IDisposable
	{
		public readonly string WorkDir;
		public readonly Form Dialog;
		private readonly Thread UiThread;

		public Harness(bool throughMain = false)
		{
			SerialEvents.Start();
			WorkDir = Path.Combine(Path.GetTempPath(), "avrisp-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(WorkDir);
			Environment.CurrentDirectory = WorkDir;

			UiThread = new Thread(delegate ()
			{
				if (throughMain)
					typeof(UpdateDialog).Assembly.EntryPoint.Invoke(null, null);
				else
					Application.Run(new UpdateDialog());
			});
			UiThread.SetApartmentState(ApartmentState.STA);
			UiThread.Start();

			CloseBox("Connect target");
			Dialog = FindForm(f => f is UpdateDialog, "the dialog");
		}

		public bool Ended
		{
			get { return UiThread.Join(10000); }
		}

		public static void WaitFor(Func<bool> condition, string what, int timeout = 10000)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.ElapsedMilliseconds > timeout)
					throw new TimeoutException("Waited in vain for " + what);
				Thread.Sleep(20);
			}
		}

		public static Form FindForm(Func<Form, bool> match, string what, int timeout = 10000)
		{
			Form found = null;
			WaitFor(delegate ()
			{
				Form[] forms = new Form[Application.OpenForms.Count];
				((System.Collections.ICollection)Application.OpenForms).CopyTo(forms, 0);
				found = Array.Find(forms, f => f.Visible && match(f));
				return found != null;
			}, what, timeout);
			return found;
		}

		/// <summary>
		/// Waits for the message box of that caption, closes it and returns its message.
		/// </summary>
		public static string CloseBox(string caption, int timeout = 10000)
		{
			Form box = FindForm(f => f.Text == caption && f.GetType().Name == "MessageBoxForm", "the box " + caption, timeout);
			string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
			box.BeginInvoke((MethodInvoker)box.Close);
			WaitFor(() => !box.Visible, "the box " + caption + " to close");
			return text;
		}

		public T Get<T>(string name) where T : Control
		{
			return (T)Dialog.Controls.Find(name, true)[0];
		}

		/// <summary>
		/// Runs that on the dialog's thread and returns its result; fails where that thread is stuck.
		/// </summary>
		public R On<R>(Func<R> read)
		{
			IAsyncResult call = Dialog.BeginInvoke(read);
			if (!call.AsyncWaitHandle.WaitOne(10000))
				throw new TimeoutException("The dialog's thread is stuck");
			return (R)Dialog.EndInvoke(call);
		}

		public void On(MethodInvoker action)
		{
			On(delegate { action(); return true; });
		}

		public void ChoosePort(string name)
		{
			On(delegate { Get<Button>("buttonRefreshPortList").PerformClick(); Get<ComboBox>("comboBoxComPort").SelectedItem = name; });
		}

		/// <summary>
		/// Chooses that firmware entry and presses Update, without waiting, as a box may follow.
		/// </summary>
		public void Update(int firmwareIndex)
		{
			Dialog.BeginInvoke((MethodInvoker)delegate
			{
				Get<ComboBox>("comboBoxFwImg").SelectedIndex = firmwareIndex;
				Get<Button>("buttonUpdateStop").PerformClick();
			});
		}

		public bool ControlsEnabled
		{
			get { return On(() => Get<ComboBox>("comboBoxFwImg").Enabled && Get<ComboBox>("comboBoxComPort").Enabled && Get<Button>("buttonUpdateStop").Enabled && Get<Button>("buttonRefreshPortList").Enabled); }
		}

		/// <summary>
		/// The dialog's serial port: its name, or null while it is closed.
		/// </summary>
		public string OpenPort
		{
			get
			{
				System.IO.Ports.SerialPort port = (System.IO.Ports.SerialPort)typeof(UpdateDialog).GetField("serialPort", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Dialog);
				return port.IsOpen ? port.PortName : null;
			}
		}

		/// <summary>
		/// Writes an image of that many 128-byte chunks, each chunk different, to the working directory.
		/// </summary>
		public byte[] WriteImage(string name, int chunks, int seed = 0)
		{
			byte[] image = new byte[chunks * 128];
			for (int i = 0; i < image.Length; i++)
				image[i] = (byte)(i / 128 + i * 7 + seed);
			File.WriteAllBytes(Path.Combine(WorkDir, name), image);
			return image;
		}

		/// <summary>
		/// Presses Update with that firmware entry and returns the image the device received.
		/// </summary>
		public byte[] Upload(Device device, int firmwareIndex, int timeout = 10000)
		{
			byte[] received = null;
			Thread receiver = new Thread(() => received = device.ReceiveImage());
			receiver.Start();

			Update(firmwareIndex);
			Assert.StartsWith("Firmware image sent.", CloseBox("Finished", timeout));
			Assert.True(receiver.Join(5000));
			return received;
		}

		public void Dispose()
		{
			if (UiThread.IsAlive)
				Dialog.BeginInvoke((MethodInvoker)Dialog.Close);
			UiThread.Join(10000);
			Directory.Delete(WorkDir, true);
		}
	}
}

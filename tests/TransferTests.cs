/*
 * Tests transfers with the dialog sending on one end of a socat pair. Some tests use
 * Device.ReceiveImage through Harness.Upload. Others play the device by hand through Device.Read
 * and Device.Send, to control each answer and time each reply. ReadPacket reads one packet of 133
 * bytes: SOH, the number, its complement, 128 data bytes and two CRC bytes, allowing three seconds
 * per byte.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AvrIspFwUpdate.Stubs;
using Xunit;

namespace AvrIspFwUpdate.Tests
{
	/// <summary>
	/// Jobs 3, 4, 6, 7 and 8: the dialog and a device on a socat pair.
	/// </summary>
	public class TransferTests
	{
		private const byte ACK = 6;
		private const byte NACK = 21;
		private const byte EOT = 4;

		private static byte[] ReadPacket(Device line)
		{
			byte[] packet = new byte[133];
			for (int i = 0; i < packet.Length; i++)
			{
				int b = line.Read(3000);
				Assert.True(b >= 0, "packet cut short at byte " + i);
				packet[i] = (byte)b;
			}
			return packet;
		}

		[Fact]
		public void UploadSendsWholeImageInOrderAndClosesPort()
		{
			using (SerialPair pair = new SerialPair())
			using (Harness program = new Harness())
			{
				// More than 255 chunks, so the sequence number wraps.
				byte[] image = program.WriteImage("avr-isp500-iso.img", 300);
				program.ChoosePort(pair.PortName);
				// The timeout is raised to 60 seconds for 300 packets.
				Assert.Equal(image, program.Upload(new Device(pair.DeviceEnd), 0, 60000));
				Assert.True(program.ControlsEnabled);
				Assert.Null(program.OpenPort);
			}
		}

		[Fact]
		public void NackBringsSamePacketAndEotAgain()
		{
			using (SerialPair pair = new SerialPair())
			using (Harness program = new Harness())
			{
				byte[] image = program.WriteImage("avr-isp500-iso.img", 2);
				program.ChoosePort(pair.PortName);
				Device line = new Device(pair.DeviceEnd);
				ProgressBar progress = program.Get<ProgressBar>("progressBar");

				program.Update(0);
				Harness.WaitFor(() => !program.ControlsEnabled, "the controls to be disabled");
				line.Send((byte)'C');
				byte[] first = ReadPacket(line);
				// SOH, then number 1, then its complement 254.
				Assert.Equal(new byte[] { 1, 1, 254 }, first.Take(3));
				Assert.Equal(image.Take(128), first.Skip(3).Take(128));

				// A start character that was still on its way is no answer: nothing is sent.
				line.Send((byte)'C');
				// No byte within a second means no packet was resent.
				Assert.Equal(-1, line.Read(1000));

				line.Send(NACK);
				Assert.Equal(first, ReadPacket(line));
				// The test requires a value of 2 after the first packet is resent, 3 after the
				// second, and 4 of a maximum of 4 after EOT for this two-chunk image.
				Assert.Equal(2, program.On(() => progress.Value));

				line.Send(ACK);
				byte[] second = ReadPacket(line);
				Assert.Equal(new byte[] { 1, 2, 253 }, second.Take(3));
				Assert.Equal(image.Skip(128), second.Skip(3).Take(128));
				Assert.Equal(3, program.On(() => progress.Value));

				line.Send(ACK);
				Assert.Equal(EOT, line.Read(3000));
				Assert.Equal(4, program.On(() => progress.Maximum));
				Assert.Equal(4, program.On(() => progress.Value));
				// The controls must stay disabled until EOT is acknowledged.
				Assert.False(program.ControlsEnabled);

				// A NACK to EOT must bring EOT again.
				line.Send(NACK);
				Assert.Equal(EOT, line.Read(3000));
				line.Send(ACK);
				Assert.StartsWith("Firmware image sent.", Harness.CloseBox("Finished"));
			}
		}

		[Fact]
		public void TargetFoundShowsOnCAndHidesAfterSilentInterval()
		{
			using (SerialPair pair = new SerialPair())
			using (Harness program = new Harness())
			{
				program.ChoosePort(pair.PortName);
				Label label = program.Get<Label>("labelTargetFound");
				Assert.False(program.On(() => label.Visible));

				new Device(pair.DeviceEnd).Send((byte)'C');
				Harness.WaitFor(() => program.On(() => label.Visible), "Target Found!", 2000);
				Stopwatch silent = Stopwatch.StartNew();
				Harness.WaitFor(() => !program.On(() => label.Visible), "Target Found! to hide");
				// The label must hide four to six seconds after the single 'C'.
				Assert.InRange(silent.ElapsedMilliseconds, 4000, 6000);
			}
		}

		[Fact]
		public void ChoosingPortOpensItAndHidesTargetFound()
		{
			using (SerialPair first = new SerialPair())
			using (SerialPair second = new SerialPair())
			using (Harness program = new Harness())
			{
				Label label = program.Get<Label>("labelTargetFound");
				program.ChoosePort(first.PortName);
				Assert.Equal(first.PortName, program.OpenPort);
				new Device(first.DeviceEnd).Send((byte)'C');
				Harness.WaitFor(() => program.On(() => label.Visible), "Target Found!", 2000);

				program.ChoosePort(second.PortName);
				Assert.Equal(second.PortName, program.OpenPort);
				Assert.False(program.On(() => label.Visible));
			}
		}

		[Fact]
		public void MistakesShowTheirOwnMessageAndSendNothing()
		{
			using (SerialPair pair = new SerialPair())
			using (Harness program = new Harness())
			{
				program.ChoosePort(pair.PortName);
				Device line = new Device(pair.DeviceEnd);

				// Index -1 means no entry is chosen.
				program.Update(-1);
				Assert.Equal("Please choose image for uploading!", Harness.CloseBox("ERROR"));

				program.Update(0);
				// No avr-isp500-iso.img has been written yet, so opening it must fail.
				Assert.EndsWith("avr-isp500-iso.img\" could not be opened!", Harness.CloseBox("ERROR"));

				File.WriteAllBytes(Path.Combine(program.WorkDir, "avr-isp500-mass.img"), new byte[200]);
				program.Update(1);
				Assert.EndsWith("avr-isp500-mass.img\" is not valid!", Harness.CloseBox("ERROR"));
				// The test expects a second ERROR box after the "not valid" one and closes it
				// without reading its text.
				Harness.CloseBox("ERROR");

				// The device asks, and nothing comes: no transfer was begun.
				line.Send((byte)'C');
				// The test waits 1.5 seconds after the 'C' for any byte.
				Assert.Equal(-1, line.Read(1500));
				Assert.True(program.ControlsEnabled);

				// A plain empty file named like a port: choosing it must leave no port open.
				string notPort = "/dev/ttyUSBtest-" + Process.GetCurrentProcess().Id + "-not-a-port";
				File.WriteAllText(notPort, "");
				try
				{
					program.WriteImage("avr-isp500-iso.img", 1);
					program.ChoosePort(notPort);
					Assert.Null(program.OpenPort);
					program.Update(0);
					string message = Harness.CloseBox("ERROR");
					Assert.DoesNotContain("image", message);
					Assert.NotEmpty(message);
					// The file must still be empty, so Update wrote nothing to it.
					Assert.Equal(0, new FileInfo(notPort).Length);
				}
				finally
				{
					File.Delete(notPort);
				}
			}
		}

		[Fact]
		public void SilentDeviceTimesOut()
		{
			using (SerialPair pair = new SerialPair())
			using (Harness program = new Harness())
			{
				program.WriteImage("avr-isp500-iso.img", 1);
				program.ChoosePort(pair.PortName);
				Stopwatch waited = Stopwatch.StartNew();
				program.Update(0);

				// The device never sends 'C'; the timeout box must come 4.5 to 8 seconds after
				// Update.
				Assert.StartsWith("Serial communication timeout!", Harness.CloseBox("ERROR", 8000));
				Assert.InRange(waited.ElapsedMilliseconds, 4500, 8000);
				Harness.WaitFor(() => program.ControlsEnabled, "the controls to come back");
				// After the timeout the port must be closed and the controls enabled again.
				Assert.Null(program.OpenPort);
			}
		}
	}
}

/*
 * Stand-in for the device: the bootloader of the target, an XMODEM-CRC receiver on the far end
 * of a serial line (here one end of a socat pair). While waiting it sends 'C' about once a
 * second; each packet is checked for its sequence number, the complement and the CRC, and
 * answered with ACK (keeping the 128 bytes when the number is the expected one, dropping a
 * repeat) or NACK. EOT is acknowledged, the image received is written to a file and its length
 * printed, and the device waits again.
 * Usage: Device.exe DEVICE-END IMAGE-FILE
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace AvrIspFwUpdate.Stubs
{
	public class Device
	{
		private const byte XmSOH = 1;
		private const byte XmEOT = 4;
		private const byte XmACK = 6;
		private const byte XmNACK = 21;

		/* seconds without a byte after which a transfer that stopped is given up */
		private const int SilentLimit = 10;

		private readonly FileStream Output;
		private readonly BlockingCollection<int> Received = new BlockingCollection<int>();

		public Device(string deviceEnd)
		{
			FileStream input = new FileStream(deviceEnd, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
			Output = new FileStream(deviceEnd, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);

			Thread reader = new Thread(delegate ()
			{
				byte[] buf = new byte[256];
				int n;
				try
				{
					while ((n = input.Read(buf, 0, buf.Length)) > 0)
						for (int i = 0; i < n; i++)
							Received.Add(buf[i]);
				}
				catch (IOException)
				{
					// The other end of the line is gone.
				}
				Received.CompleteAdding();
			});
			reader.IsBackground = true;
			reader.Start();
		}

		/// <summary>
		/// The next byte from the line, or -1 after timeout milliseconds without one.
		/// </summary>
		public int Read(int timeout)
		{
			int b;
			if (Received.TryTake(out b, timeout))
				return b;
			if (Received.IsCompleted)
				throw new EndOfStreamException("The serial line was closed.");
			return -1;
		}

		public void Send(byte b)
		{
			Output.WriteByte(b);
			Output.Flush();
		}

		/// <summary>
		/// Receives one whole image, from the first 'C' to the ACK of EOT.
		/// </summary>
		public byte[] ReceiveImage()
		{
			List<byte> image = new List<byte>();
			byte expected = 1;
			bool started = false;
			int silent = 0;

			while (true)
			{
				int b = Read(1000);
				if (b < 0)
				{
					if (!started)
						Send((byte)'C');
					else if (++silent >= SilentLimit)
					{
						image.Clear();
						expected = 1;
						started = false;
					}
					continue;
				}
				silent = 0;

				if (b == XmEOT && started)
				{
					Send(XmACK);
					return image.ToArray();
				}
				if (b != XmSOH)
					continue;

				byte[] packet = new byte[132];
				int got = 0;
				while (got < packet.Length && (b = Read(1000)) >= 0)
					packet[got++] = (byte)b;

				UInt16 crc = 0;
				for (int i = 2; i < 130; i++)
					crc = CrcUpdate(crc, packet[i]);

				bool valid = got == packet.Length && (byte)~packet[0] == packet[1] &&
					packet[130] == (byte)(crc >> 8) && packet[131] == (byte)(crc & 0xFF);

				if (valid && packet[0] == expected)
				{
					started = true;
					for (int i = 2; i < 130; i++)
						image.Add(packet[i]);
					expected++;
					Send(XmACK);
				}
				else if (valid && started && packet[0] == (byte)(expected - 1))
					Send(XmACK);
				else
					Send(XmNACK);
			}
		}

		private static UInt16 CrcUpdate(UInt16 crc, byte data)
		{
			crc ^= (UInt16)(data << 8);
			for (int i = 0; i < 8; i++)
				crc = (crc & 0x8000) != 0 ? (UInt16)((crc << 1) ^ 0x1021) : (UInt16)(crc << 1);
			return crc;
		}

		public static void Main(string[] args)
		{
			Device device = new Device(args[0]);
			while (true)
			{
				byte[] image = device.ReceiveImage();
				File.WriteAllBytes(args[1], image);
				Console.WriteLine("Device: received " + image.Length + " bytes, written to " + args[1]);
			}
		}
	}
}

/*
 * Sends a chosen firmware image to a device over a serial port using XMODEM with 128-byte blocks
 * and a CRC-16 trailer. ReadFirmwareImageFile splits the image into a linked list of 128-byte
 * chunks. The Update click only arms the transfer; serialPort_DataReceived then runs a state
 * machine from Idle through WaitingReceiver and Active to Finished, reading one byte per event.
 * CState, CurrentChunk and XmSequenceNumber are shared between the UI thread and the serial event
 * thread. timerTimeout is restarted on each byte that moves the transfer on; if it fires while a
 * transfer is pending, the state drops to Idle, the port closes and the controls are re-enabled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;

namespace AvrIspFwUpdate
{
	public partial class UpdateDialog : Form
	{

		/// <summary>
		/// Shown once by the constructor, before the port list is filled.
		/// </summary>
		private string WelcomeMessage = "Please disconnect your device from USB and from any target boards.\n\n" +
			"For AVR-ISP500-TINY/ISO and MOD-RFID devices press and hold the device button.\n" +
			"For AVR-ISP500 put a jumper between pins 1 and 3 of the ICSP10 connector.\n\n" +
			"Then plug the device to the USB port of this PC.";

		#region Variables

		private const byte XmSOH = 1; /* start XMODEM packet */
		private const byte XmEOT = 4; /* XMODEM end of transfer character */
		private const byte XmACK = 6; /* XMODEM acknowledge character */
		private const byte XmNACK = 21; /* XMODEM NACK character */

		/// <summary>
		/// In Idle a 'C' only shows the found label; WaitingReceiver has the image loaded and waits
		/// for 'C' to send the first block; Active has blocks in flight; Finished has sent EOT and
		/// waits for its ACK.
		/// </summary>
		enum XmStatus
		{
			Idle,
			WaitingReceiver,
			Active,
			Finished
		};

		/* stores state of xmodem transfer */
		private XmStatus CState = XmStatus.Idle;

		/* Stores the loaded firmware image chunks. */
		private LinkedList<byte[]> FirmwareImage;

		/* Stores the index of the current 128 byte firmware image chunk. */
		private LinkedListNode<byte[]> CurrentChunk = null;

		/* keeps track of sequence number of packet sent */
		private byte XmSequenceNumber = 0;


		#endregion

		#region Functions

		/// <summary>
		/// InitializeComponent must come first. The refresh call selects the last port, and through
		/// the combo handlers that opens it, so 'C' polls can light the label before Update is
		/// pressed.
		/// </summary>
		public UpdateDialog()
		{

			InitializeComponent();

			MessageBox.Show(WelcomeMessage, "Connect target", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

			buttonRefreshPortList_Click(null, null);
			timerTimeout.Enabled = true;
		}

		private void tableLayoutPanel2_Paint(object sender, PaintEventArgs e)
		{
		}
			
		private void buttonExit_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Example: crc 0 and data 0x01 give 0x0100; seven shifts reach 0x8000, and the eighth
		/// gives 0x10000 ^ 0x1021, cast to 0x1021.
		/// </summary>
		private UInt16 crc_xmodem_update(UInt16 crc, byte data)
		{
			// CRC-16 with polynomial 0x1021, MSB first; the cast in each step drops bit 16.
			crc = (UInt16)(crc ^ (data << 8));

			for (int i = 0; i < 8; i++)
			{
				if ((crc & 0x8000) == 0)
					crc = (UInt16)(crc << 1);
				else
					crc = (UInt16)((crc << 1) ^ 0x1021);
			}

			return crc;
		}

		private void XmSendChunk(byte[] data)
		{
			// Layout: SOH, sequence, its one's complement, 128 data bytes, then CRC high and low
			// bytes, 133 in all; data must hold exactly 128 bytes to fill it.
			byte[] buf = new byte[3 + 128 + 2];

			buf[0] = XmSOH;
			buf[1] = XmSequenceNumber;
			// For sequence 1 the complement byte is 0xFE.
			buf[2] = (byte)(~XmSequenceNumber);

			data.CopyTo(buf, 3);

			// The CRC starts at zero and covers the 128 data bytes only, not the header.
			UInt16 crc = 0;
			for (int i = 3; i < 128 + 3; i++)
			{
				crc = crc_xmodem_update(crc, buf[i]);
			}

			buf[131] = (byte)(crc >> 8);
			buf[132] = (byte)(crc & 0xFF);

			serialPort.Write(buf, 0, 133);
		}

		/// <summary>
		/// Nothing is sent here; the first block goes out when DataReceived sees the receiver's 'C'
		/// in WaitingReceiver.
		/// </summary>
		private void buttonUpdateStop_Click(object sender, EventArgs e)
		{

			try
			{
				if (false == serialPort.IsOpen)
				{
					serialPort.Open();
				}

				FirmwareImage = ReadFirmwareImageFile();

				if (null == FirmwareImage)
				{
					MessageBox.Show("Please choose image for uploading!", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}

				// The controls stay disabled until the final ACK or a timeout re-enables them, so
				// the port and image cannot change mid-transfer.
				CState = XmStatus.WaitingReceiver;
				comboBoxFwImg.Enabled = false;
				comboBoxComPort.Enabled = false;

				buttonUpdateStop.Enabled = false;
				buttonRefreshPortList.Enabled = false;

				CurrentChunk = FirmwareImage.First;
				XmSequenceNumber = 1;

				progressBar.Minimum = 0;
				// Example with 4 chunks: Maximum 6, Value starts at 1, the first send makes 2, and
				// four ACKs reach 6.
				progressBar.Maximum = FirmwareImage.Count + 2;
				progressBar.Value = 1;

				// Stop then Start restarts the 5-second interval from zero; the same pair is used
				// wherever a byte counts as progress.
				timerTimeout.Stop();
				timerTimeout.Start();

			}
			catch (FileNotFoundException fe)
			{
				// Raised by File.OpenRead when a mapped or custom file name does not exist.
				MessageBox.Show("Firmware image file \"" + fe.FileName + "\" could not be opened!", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Also called with null arguments from the constructor. Setting SelectedIndex fires the
		/// combo handlers, which reopen the port on the chosen name.
		/// </summary>
		private void buttonRefreshPortList_Click(object sender, EventArgs e)
		{
			comboBoxComPort.Items.Clear();
			comboBoxComPort.Items.AddRange(SerialPort.GetPortNames());

			int comCnt = comboBoxComPort.Items.Count;

			if (comCnt > 0)
			{
				comboBoxComPort.SelectedIndex = comCnt - 1;
			}
		}

		/// <summary>
		/// Wired to five combo events, so one change can run this several times; each run closes
		/// and reopens the port. Open failures are ignored here and show up when Update retries
		/// Open.
		/// </summary>
		private void comboBoxComPort_SelectedIndexChanged(object sender, EventArgs e)
		{

			try
			{
				if (serialPort.IsOpen)
					serialPort.Close();
			}
			catch (SystemException)
			{ }

			if (null == comboBoxComPort.SelectedItem)
				return;

			// The port is closed first because SerialPort does not allow PortName to change while
			// open.
			serialPort.PortName = comboBoxComPort.SelectedItem.ToString();

			try
			{
				serialPort.Open();
			}
			catch (Exception)
			{ }

			labelTargetFound.Visible = false;
		}

		/// <summary>
		/// A Forms timer ticks on the UI thread. In Idle a tick only resets the label and controls,
		/// which makes the found label vanish after 5 seconds without a 'C'.
		/// </summary>
		private void timerTimeout_Tick(object sender, EventArgs e)
		{
			if (CState != XmStatus.Idle)
			{
				CState = XmStatus.Idle;
				MessageBox.Show("Serial communication timeout!\nPlease check target.", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);

				/* close serial port */
				try
				{
					if (serialPort.IsOpen)
						serialPort.Close();
				}
				catch (SystemException)
				{ }
			}
			progressBar.Invoke((EventHandler)delegate { progressBar.Value = 0; });
			labelTargetFound.Invoke((EventHandler)delegate { labelTargetFound.Visible = false; });

			comboBoxComPort.Invoke((EventHandler)delegate { comboBoxComPort.Enabled = true; });
			comboBoxFwImg.Invoke((EventHandler)delegate { comboBoxFwImg.Enabled = true; });

			buttonRefreshPortList.Invoke((EventHandler)delegate { buttonRefreshPortList.Enabled = true; });
			buttonUpdateStop.Invoke((EventHandler)delegate { buttonUpdateStop.Enabled = true; });
		}

		/// <summary>
		/// This runs on a serial-port thread, so controls and the timer are touched only through
		/// Invoke, on the form, whose handle exists. Each call reads a single byte.
		/// </summary>
		private void serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			switch (CState)
			{
				case XmStatus.Idle:
					{
						progressBar.Invoke((EventHandler)delegate { progressBar.Value = 0; });


						// A 'C' restarts the timer, so the label stays visible while the receiver
						// keeps polling.
						if (serialPort.ReadByte() != 'C')
							this.Invoke((EventHandler)delegate { labelTargetFound.Visible = false; });
						else
						{
							this.Invoke((EventHandler)delegate { timerTimeout.Stop(); timerTimeout.Start(); });

							this.Invoke((EventHandler)delegate { labelTargetFound.Visible = true; });
						}
						break;
					}

				case XmStatus.WaitingReceiver:
					{
						if (serialPort.ReadByte() == 'C')
						{
							this.Invoke((EventHandler)delegate { timerTimeout.Stop(); timerTimeout.Start(); });

							CState = XmStatus.Active;

							this.Invoke((EventHandler)delegate { labelTargetFound.Visible = true; });
							// Sends the first chunk with sequence number 1, set by the Update
							// click.
							XmSendChunk(CurrentChunk.Value);

							progressBar.Invoke((EventHandler)delegate { progressBar.Value += 1; });
						}

						break;
					}

				case XmStatus.Active:
					{
						int b = serialPort.ReadByte();
						if (b == XmACK)
						{
							this.Invoke((EventHandler)delegate { timerTimeout.Stop(); timerTimeout.Start(); });

							// Only ACK advances; after NACK CurrentChunk and its sequence number are
							// unchanged, so the same packet goes out again.
							CurrentChunk = CurrentChunk.Next;

							// The sequence byte wraps: the block after 255 is numbered 0, not 1.
							if (XmSequenceNumber == 255)
							{
								XmSequenceNumber = 0;
							}
							else
							{
								XmSequenceNumber++;
							}

							progressBar.Invoke((EventHandler)delegate { progressBar.Value += 1; });
						}
						else if (b == XmNACK)
						{
							this.Invoke((EventHandler)delegate { timerTimeout.Stop(); timerTimeout.Start(); });
						}
						else
						{
							// Any other byte, such as a buffered 'C', answers no packet: nothing is sent.
							break;
						}

						// Reached after ACK or NACK; a null chunk after the last ACK means the
						// whole image was accepted, so EOT follows.
						if (CurrentChunk == null)
						{
							CState = XmStatus.Finished;
							serialPort.Write(new byte[] { XmEOT }, 0, 1);
						}
						else
						{
							XmSendChunk(CurrentChunk.Value);
						}

						break;
					}

				case XmStatus.Finished:
					{
						// ACK ends the transfer; NACK sends EOT again; any other byte is ignored.
						int b = serialPort.ReadByte();

						if (b == XmACK)
						{
							// Setting Idle first means a later timer tick only resets the controls
							// instead of reporting a timeout.
							CState = XmStatus.Idle;

							progressBar.Invoke((EventHandler)delegate { progressBar.Value = 0; });

							comboBoxComPort.Invoke((EventHandler)delegate { comboBoxComPort.Enabled = true; });
							comboBoxFwImg.Invoke((EventHandler)delegate { comboBoxFwImg.Enabled = true; });

							buttonRefreshPortList.Invoke((EventHandler)delegate { buttonRefreshPortList.Enabled = true; });
							buttonUpdateStop.Invoke((EventHandler)delegate { buttonUpdateStop.Enabled = true; });

							/* close serial port */
							try
							{
								if (serialPort.IsOpen)
									serialPort.Close();
							}
							catch (SystemException)
							{ }

							MessageBox.Show("Firmware image sent.\nIf update was successful then target LED should be green now.", "Finished", MessageBoxButtons.OK, MessageBoxIcon.Information);
						}
						else if (b == XmNACK)
						{
							this.Invoke((EventHandler)delegate { timerTimeout.Stop(); timerTimeout.Start(); });

							serialPort.Write(new byte[] { XmEOT }, 0, 1);
						}

						break;
					}
			}
		}

		/// <summary>
		/// Returns null when nothing is selected or the file length is invalid; built-in names are
		/// opened relative to the working directory.
		/// </summary>
		private LinkedList<byte[]> ReadFirmwareImageFile()
		{
			LinkedList<Byte[]> img = new LinkedList<Byte[]>();

			string fname;
			int sel = comboBoxFwImg.SelectedIndex;

			if (sel >= 0)
			{
				switch (sel)
				{
					case 0:
						fname = "avr-isp500-iso.img";
						break;
					case 1:
						fname = "avr-isp500-mass.img";
						break;
					case 2:
						fname = "avr-isp500-tiny.img";
						break;
					case 3:
						fname = "avr-isp500.img";
						break;
					case 4:
						fname = "mod-rfid125-usbstick.img";
						break;
					case 5:
						fname = "mod-rfid125-box.img";
						break;
					case 6:
						fname = "mod-rfid1356-stick.img";
						break;
					case 7:
						fname = "mod-rfid1356-box.img";
						break;
					default:
						// Custom entries hold the full path picked in the file dialog.
						fname = (string)comboBoxFwImg.Items[sel];
						break;
				}
			}
			else
			{
				return null;
			}

			FileStream fwFile = File.OpenRead(fname);
			int chunkLen;
			do
			{
				Byte[] chunk = new Byte[128];
				// Example: a 256-byte file reads 128, 128, then 0, which passes with two chunks; a
				// 300-byte file ends on a 44-byte read and is rejected.
				chunkLen = fwFile.Read(chunk, 0, 128);

				// The file length must be a nonzero multiple of 128; an empty file or a partial
				// final chunk rejects the whole image.
				if (((0 != chunkLen) || (0 == img.Count)) && (128 != chunkLen))
				{
					fwFile.Close();
					MessageBox.Show("Firmware image file \"" + fname + "\" is not valid!", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return null;
				}

				if (chunkLen == 128)
				{
					img.AddLast(chunk);
				}
			} while (128 == chunkLen);

			fwFile.Close();

			return img;
		}
		#endregion

		/// <summary>
		/// Picking the last entry opens the file dialog; the chosen path goes in just before it and
		/// is selected, which fires this handler again at a non-last index. Cancel falls back to
		/// index 0.
		/// </summary>
		private void comboBoxFwImg_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (comboBoxFwImg.SelectedIndex == (comboBoxFwImg.Items.Count - 1))
			{
				if (openFileDialog.ShowDialog() == DialogResult.OK)
				{
					string fname = openFileDialog.FileName;

					comboBoxFwImg.Items.Insert(comboBoxFwImg.Items.Count - 1, fname);
					comboBoxFwImg.SelectedIndex = comboBoxFwImg.Items.Count - 2;
				}
				else
				{
					comboBoxFwImg.SelectedIndex = 0;
				}
			}
		}

		/// <summary>
		/// Closes the port when the form goes away; close errors are ignored.
		/// </summary>
		private void UpdateDialog_FormClosed(object sender, FormClosedEventArgs e)
		{
			try
			{
				if (serialPort.IsOpen)
					serialPort.Close();
			}
			catch (SystemException)
			{ }
		}
	}
}

/*
 * Checks that each firmware entry uploads the file it stands for, built-in or chosen by the user.
 * Harness runs the dialog on its own thread, a socat pair carries the line, and Device plays the
 * receiver. Harness.Upload runs Device.ReceiveImage on a thread, presses Update, and returns the
 * bytes received for comparison with what WriteImage wrote.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AvrIspFwUpdate.Stubs;
using Xunit;

namespace AvrIspFwUpdate.Tests
{
	/// <summary>
	/// Job 5: the built-in entries and a custom image, each uploaded to the device stand-in.
	/// </summary>
	public class FirmwareTests
	{
		[Fact]
		public void EachBuiltInEntrySendsTheFileOfItsName()
		{
			// Entry index i must name names[i], so the order here is the order the list is
			// expected to have.
			string[] names = { "avr-isp500-iso.img", "avr-isp500-mass.img", "avr-isp500-tiny.img", "avr-isp500.img",
				"mod-rfid125-usbstick.img", "mod-rfid125-box.img", "mod-rfid1356-stick.img", "mod-rfid1356-box.img" };
			using (SerialPair pair = new SerialPair())
			using (Harness program = new Harness())
			{
				// Seed i makes each file's bytes distinct (byte 0 of image i is i), so sending the
				// wrong file fails the comparison.
				byte[][] images = names.Select((name, i) => program.WriteImage(name, 1, i)).ToArray();
				program.ChoosePort(pair.PortName);
				// One Device serves all eight uploads; after acknowledging EOT its next
				// ReceiveImage sends 'C' again.
				Device device = new Device(pair.DeviceEnd);
				for (int i = 0; i < names.Length; i++)
					Assert.Equal(images[i], program.Upload(device, i));
			}
		}

		[Fact]
		public void CustomEntryAddsChosenFileAndCancelGoesBackToFirst()
		{
			using (SerialPair pair = new SerialPair())
			using (Harness program = new Harness())
			{
				string custom = Path.Combine(program.WorkDir, "custom.img");
				byte[] image = program.WriteImage("custom.img", 3);
				ComboBox entries = program.Get<ComboBox>("comboBoxFwImg");
				// Mono's file dialog opens in the Desktop folder when the folder it used last is gone.
				Directory.CreateDirectory(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop));

				// BeginInvoke, not On, because choosing index 8 opens a modal file dialog that
				// would block the dialog's thread until it closes.
				program.Dialog.BeginInvoke((MethodInvoker)delegate { entries.SelectedIndex = 8; });
				Form files = Harness.FindForm(f => f.AcceptButton != null && !(f is UpdateDialog), "the file dialog");
				files.BeginInvoke((MethodInvoker)delegate
				{
					// The editable combo box is the file name field; a full path there makes
					// accept pick that file.
					files.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = custom;
					((Button)files.AcceptButton).PerformClick();
				});
				// The custom entry is index 8 too until the chosen file goes in before it.
				Harness.WaitFor(() => program.On(() => entries.Items.Count) == 10, "the chosen file to go in");
				// The chosen file takes index 8 and the custom entry moves to 9.
				Assert.Equal(8, program.On(() => entries.SelectedIndex));
				Assert.Equal(custom, program.On(() => entries.Items[8]));
				Assert.Equal("Add Custom Firmware Image...", program.On(() => entries.Items[9]));
				program.ChoosePort(pair.PortName);
				Assert.Equal(image, program.Upload(new Device(pair.DeviceEnd), 8));

				program.Dialog.BeginInvoke((MethodInvoker)delegate { entries.SelectedIndex = 9; });
				files = Harness.FindForm(f => f.AcceptButton != null && !(f is UpdateDialog), "the file dialog");
				// Cancelling must select entry 0 and add nothing, so the count stays at 10.
				files.BeginInvoke((MethodInvoker)delegate { ((Button)files.CancelButton).PerformClick(); });
				Harness.WaitFor(() => program.On(() => entries.SelectedIndex) == 0, "the first entry to be selected");
				Assert.Equal(10, program.On(() => entries.Items.Count));
			}
		}
	}
}

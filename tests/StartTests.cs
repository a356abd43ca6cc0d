/*
 * Tests the program started through its own entry point, reading the port list and the open port
 * from the dialog through Harness. AssertPortsListed requires the list to match
 * SerialPort.GetPortNames in the same order, with the last name selected and open.
 */
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AvrIspFwUpdate.Tests
{
	/// <summary>
	/// Jobs 1, 2 and 9: the program started through its own entry point.
	/// </summary>
	public class StartTests
	{
		private static void AssertPortsListed(Harness program)
		{
			string[] ports = SerialPort.GetPortNames();
			ComboBox list = program.Get<ComboBox>("comboBoxComPort");
			Assert.Equal(ports, program.On(() => list.Items.Cast<object>().Select(p => p.ToString()).ToArray()));
			// With three port names, the selected index must be 2 and the open port the third
			// name.
			Assert.Equal(ports.Length - 1, program.On(() => list.SelectedIndex));
			Assert.Equal(ports.Last(), program.OpenPort);
		}

		[Fact]
		public void StartShowsInstructionsThenDialogWithPortsListed()
		{
			using (SerialPair pair = new SerialPair())
			using (Harness program = new Harness(throughMain: true))
			{
				Assert.EndsWith("firmware update", program.Dialog.Text);
				AssertPortsListed(program);
			}
		}

		[Fact]
		public void UpdateListListsPortsAgain()
		{
			// The Harness is built before the pair, so the pair's port is absent from the first
			// list and only the refresh can bring it in.
			using (Harness program = new Harness(throughMain: true))
			using (SerialPair pair = new SerialPair())
			{
				program.On(() => program.Get<Button>("buttonRefreshPortList").PerformClick());
				Assert.Contains(pair.PortName, program.On(() => program.Get<ComboBox>("comboBoxComPort").Items.Cast<object>().ToArray()));
				AssertPortsListed(program);
			}
		}

		[Fact]
		public void ExitClosesDialogAndMainReturns()
		{
			using (SerialPair pair = new SerialPair())
			using (Harness program = new Harness(throughMain: true))
			{
				program.ChoosePort(pair.PortName);
				Assert.Equal(pair.PortName, program.OpenPort);

				program.On(() => program.Get<Button>("buttonExit").PerformClick());
				// Ended joins the UI thread for up to 10 seconds, so it is true only once the
				// entry point has returned.
				Assert.True(program.Ended);
				Assert.Null(program.OpenPort);
			}
		}
	}
}

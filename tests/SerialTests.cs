/*
 * Drives the form through the Ui helper to open the listed serial port at 9600 baud and address
 * 03, then reads a reply into textBox82 from tab 3. It then reopens the port three times, checking
 * the same reply each time. Finally it disconnects.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace COMMTests
{
    public class SerialTests
    {
        /// <summary>
        /// socat links /dev/ttyUSB0 to the stand-in; frames carry the address from cbAddress.
        /// </summary>
        [Fact]
        public void SerialPortConnectsAtTheChosenAddressAndReconnects()
        {
            using (Ui ui = new Ui())
            {
                ComboBox port = ui.Get<ComboBox>("cbPort");
                // The port must be listed before it is selected.
                Assert.Contains("/dev/ttyUSB0", port.Items.Cast<string>());
                port.SelectedItem = "/dev/ttyUSB0";
                ui.Get<ComboBox>("cbBaudrate").SelectedItem = "9600";
                ui.Get<ComboBox>("cbAddress").SelectedItem = "03";
                ui.Click("btnConnect");
                Assert.Equal("DISCONNECT", ui.Text("btnConnect"));
                ui.Tab(3);
                ui.Click("button69");
                Assert.Equal("53 49 4D 2D 46 57 20 31 2E 30", ui.Text("textBox82"));
                // The received frame starts 02 03 00, where 03 is the address chosen in cbAddress.
                Assert.Contains("Recv: 02 03 00", ui.TakeLog());
                for (int i = 0; i < 3; i++)
                {
                    // Calling the handler directly reopens the port; clearing textBox82 first
                    // proves each read is fresh.
                    ui.Call("cbPort_SelectedIndexChanged");
                    Assert.Contains("/dev/ttyUSB0 opened", ui.TakeLog());
                    ui.Set("textBox82", "");
                    ui.Click("button69");
                    Assert.Equal("53 49 4D 2D 46 57 20 31 2E 30", ui.Text("textBox82"));
                }
                ui.Click("btnConnect");
                // The caption returning to CONNECT shows the port closed.
                Assert.Equal("CONNECT", ui.Text("btnConnect"));
            }
        }
    }
}

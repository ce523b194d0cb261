using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace COMMTests
{
    public class PcscTests
    {
        /// <summary>
        /// pcscd with vsmartcard's virtual reader; the stand-in is its card.
        /// </summary>
        [Fact]
        public void PcscReaderRunsCommandsAndTheWindowSendsApdus()
        {
            using (Ui ui = new Ui())
            {
                ui.Click("checkBox1");
                ComboBox port = ui.Get<ComboBox>("cbPort");
                Assert.Contains("Virtual PCD 00 00", port.Items.Cast<string>());
                port.SelectedItem = "Virtual PCD 00 00";
                ui.Click("btnConnect");
                Assert.Equal("DISCONNECT", ui.Text("btnConnect"));
                ui.Tab(3);
                ui.Click("button69");
                Assert.Equal("53 49 4D 2D 46 57 20 31 2E 30", ui.Text("textBox82"));

                ui.Click("toolStripMenuItem1");
                Form pcsc = ui.Get<Form>("pcsc_form");
                Assert.StartsWith("3B 80 80 01 01", pcsc.Controls["textAtr"].Text);
                pcsc.Controls["textApdu"].Text = "00 84 00 00 08";
                Ui.Press(pcsc.Controls["buttonSend"]);
                string[] reply = pcsc.Controls["textReply"].Text.Split(' ');
                // GET CHALLENGE for 8 bytes: eight random bytes plus 90 00 make ten tokens, of
                // which only the status is fixed.
                Assert.Equal(10, reply.Length);
                Assert.Equal("90 00", reply[8] + " " + reply[9]);
                pcsc.Close();

                ui.Click("btnConnect");
                ui.Click("checkBox1");
                Assert.Empty(port.Items);
            }
        }
    }
}

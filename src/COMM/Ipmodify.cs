/*
 * Shows the network settings of one found device in editable boxes. On Save it writes them back
 * into the CFGBody it was given and sends that body over the given Udp link, prefixed with the
 * ASCII tag CNFG. The form waits for no answer: it sends once and closes.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace COMM
{
    /// <summary>
    /// Edits the IP address, subnet mask, gateway and port of a found device and sends them to it
    /// as "CNFG" + CFGBody.
    /// </summary>
    public class Ipmodify : Form
    {
        private RFID.Udp udp;
        private RFID.SEC.CFGBody body;
        private TextBox textIP, textMask, textGateway, textPort;

        public Ipmodify(RFID.Udp udp, RFID.SEC.CFGBody body)
        {
            this.udp = udp;
            this.body = body;
            Text = "IP edit";
            ClientSize = new System.Drawing.Size(260, 160);
            textIP = Field("IP", 10, body.LocalIP);
            textMask = Field("Subnet mask", 40, body.SubnetMask);
            textGateway = Field("Gateway", 70, body.Gateway);
            FormMain.Cap(this, "Port", 10, 100);
            textPort = FormMain.Box(this, "textPort", 100, 100, 150);
            textPort.Text = body.LocalPort.ToString();
            FormMain.Btn(this, "buttonSave", "Save", 165, 130, buttonSave_Click);
        }

        private TextBox Field(string caption, int y, byte[] address)
        {
            FormMain.Cap(this, caption, 10, y);
            TextBox box = FormMain.Box(this, "text" + caption, 100, y, 150);
            // Address bytes show as decimal numbers joined with dots, the same form Save splits
            // and parses back.
            box.Text = string.Join(".", address);
            return box;
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            try
            {
                // Each dot-separated piece becomes one byte. A piece that is not a number throws
                // FormatException, which is caught below and shows a message instead of sending.
                body.LocalIP = textIP.Text.Split('.').Select(byte.Parse).ToArray();
                body.SubnetMask = textMask.Text.Split('.').Select(byte.Parse).ToArray();
                body.Gateway = textGateway.Text.Split('.').Select(byte.Parse).ToArray();
                body.LocalPort = ushort.Parse(textPort.Text);
            }
            catch (FormatException)
            {
                MessageBox.Show("Address or port is wrong");
                return;
            }
            // The packet is the four ASCII bytes of CNFG followed by the body as bytes from
            // SEC.StructToBytes.
            byte[] cmd = Encoding.ASCII.GetBytes("CNFG").Concat(RFID.SEC.StructToBytes(body)).ToArray();
            udp.Send(cmd, cmd.Length);
            Close();
        }
    }
}

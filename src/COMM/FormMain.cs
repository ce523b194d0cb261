/*
 * Runs a Windows Forms console for a card reader through one shared RFID.Api instance. Its buttons
 * cover ISO14443 A/B, ISO15693, contact IC card slots, ISO18000P3M3 tags, ST SR tags and version
 * queries. A connection is opened over a serial port, a PC/SC reader or TCP, and the caption of
 * btnConnect ("CONNECT" or "DISCONNECT") is the connection state that the mode checkboxes and the
 * port list check. Most handlers parse hex text from a control, call one Api method with callBack
 * as the logging delegate, then show the reply or clear the field when the status is nonzero. TCP
 * devices are found by a UDP request: a background task collects the replies into cfgbodyList, and
 * timer2 moves them into comboBox20 on the UI thread.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Management;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace COMM
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Single device connection used by every handler and handed to the PC/SC and block-lock
        /// windows; btnConnect_Click closes it through api.Close.
        /// </summary>
        private RFID.Api api = new RFID.Api();
        /// <summary>
        /// UDP channel used for device discovery, and also passed to each Ipmodify window.
        /// </summary>
        private RFID.Udp udp = new RFID.Udp();
        /// <summary>
        /// Filled by search_client on a background task and read by timer2_Tick; button76_Click
        /// clears it at the start of each search.
        /// </summary>
        private System.Collections.Generic.List<RFID.SEC.CFGBody> cfgbodyList = new System.Collections.Generic.List<RFID.SEC.CFGBody>();
        /// <summary>
        /// search_client sets this false when it starts and true once udp.Receive returns null;
        /// volatile so timer2_Tick on the UI thread sees a write made on the task thread.
        /// </summary>
        private volatile bool udp_rev_end;
        /// <summary>
        /// Each of these three fields holds only the window opened last; every click builds a new
        /// instance and overwrites the reference.
        /// </summary>
        private Ipmodify ipmodify;
        private Pcsc_form pcsc_form;
        private BlockPermaLock blockPermaLock;

        public FormMain()
        {
            InitializeComponent();
            // Starts in serial mode with the serial port list loaded, matching the default connect
            // path in connected_pcsc_opt.
            flush_serial_port();
        }

        /// <summary>
        /// Appends the message to the log box of the selected tab and to the log file.
        /// </summary>
        private void callBack(string message)
        {
            // The selected tab index picks the log box in this order, so messages land only on the
            // first five tabs; a sixth tab index would throw IndexOutOfRangeException. button10,
            // button13, button36, button55 and button67 clear these same boxes.
            TextBox[] logs = { textBox26, textBox29, textBox50, textBox66, textBox78 };
            logs[tabControl.SelectedIndex].AppendText(message);
            // Every message also goes to the file log through the Logger singleton, whichever tab
            // is showing.
            Logger.Instance.WriteLog(message);
        }

        private void flush_serial_port()
        {
            cbPort.Items.Clear();
            cbPort.Items.AddRange(SerialPort.GetPortNames());
            // With no ports the combo stays empty, and a later connect passes an empty cbPort.Text
            // as the port name.
            if (cbPort.Items.Count > 0)
                cbPort.SelectedIndex = 0;
        }

        private void flush_pcsc_port(bool list)
        {
            cbPort.Items.Clear();
            // With list false (PC/SC mode just turned off) the combo is left empty; serial ports
            // come back only when cbSerial_Click calls flush_serial_port.
            if (list)
                cbPort.Items.AddRange(RFID.Api.PcscReaders());
            if (cbPort.Items.Count > 0)
                cbPort.SelectedIndex = 0;
        }

        /// <summary>
        /// Opens the port selected in cbPort: a PC/SC reader in checkBox1 mode, else a serial port
        /// at cbBaudrate with the RS485 address in cbAddress.
        /// </summary>
        private void connected_pcsc_opt()
        {
            int status;
            // checkBox1 picks PC/SC. Otherwise int.Parse throws FormatException when the baud text
            // is not a decimal number, and the address text is converted to one byte by
            // RFID.Util.hexToByte.
            if (checkBox1.Checked == true)
                status = api.OpenPcsc(cbPort.Text);
            else
                status = api.OpenSerial(cbPort.Text, int.Parse(cbBaudrate.Text), RFID.Util.hexToByte(cbAddress.Text));
            // The port text is used only in the log line; the status decides the button caption.
            connected(status, cbPort.Text);
        }

        /// <summary>
        /// Opens TCP to the device selected in comboBox20.
        /// </summary>
        private void connected_tcp_opt()
        {
            // comboBox20 is filled only by a UDP search (button76_Click and timer2_Tick), so
            // nothing can be opened before one has run.
            if (comboBox20.SelectedItem == null)
            {
                callBack("Please search devices first.\r\n");
                return;
            }
            // Each item carries the CFGBody received during discovery: the item text is the dotted
            // IP and LocalPort from the body is the TCP port.
            RFID.SEC.CFGBody body = ((RFID.ComboxItemValue)comboBox20.SelectedItem).Values;
            connected(api.OpenTcp(comboBox20.Text, body.LocalPort), comboBox20.Text + ":" + body.LocalPort);
        }

        private void connected(int status, string port)
        {
            // A status of 0 means success throughout this form. This caption change is what the
            // mode checkboxes and cbPort_SelectedIndexChanged test to know that a port is open.
            btnConnect.Text = status == 0 ? "DISCONNECT" : "CONNECT";
            callBack(port + (status == 0 ? " opened\r\n" : " open failed\r\n"));
        }

        private void btnConnect_Click(object sender, EventArgs e)
        {
            if (btnConnect.Text == "CONNECT")
            {
                // checkBox4 selects TCP; the choice between PC/SC and serial is made inside
                // connected_pcsc_opt.
                if (checkBox4.Checked == true)
                    connected_tcp_opt();
                else
                    connected_pcsc_opt();
            }
            else
            {
                // Closes whichever transport is open, then resets the caption so the next click
                // connects again.
                api.Close();
                btnConnect.Text = "CONNECT";
                callBack("Port closed\r\n");
            }
        }

        /// <summary>
        /// Same rules as active_14443B_send, for a type A card.
        /// </summary>
        private int active_14443A_send()
        {
            int rxlen;
            byte[] recvbuf = new byte[100];
            // Returns the Api status unchanged so auto_list_scan can stop at the first card found.
            int status = api.piccActivateA(out rxlen, recvbuf, null);
            if (status == 0)
            {
                callBack("One card be detected:\r\nISO14443A standard\r\n");
                callBack("Card message:" + RFID.Util.bytesToHexString(recvbuf, rxlen) + "\r\n");
                callBack(DateTime.Now.ToString() + "\r\n\r\n");
            }
            return status;
        }

        /// <summary>
        /// Asks any ISO15693 tag for its system information (flag 02, no UID) and reports its UID.
        /// </summary>
        private int active_15693_send()
        {
            int retlen;
            byte[] outbuf = new byte[100];
            // Flag 0x02 with a null UID, the unaddressed form; the reply is laid out as
            // button35_Click reads it.
            int status = api.ISO15693_Get_SysInfor(0x02, null, out retlen, outbuf, null);
            if (status == 0)
            {
                callBack("One card be detected:\r\nISO15693 standard\r\n");
                // Takes the first 11 reply bytes and drops six hex characters. button35_Click
                // treats bytes 3 to 10 as the UID, so the rest is the UID when bytesToHexString
                // writes two digits per byte.
                callBack("UID:" + RFID.Util.bytesToHexString(outbuf, 11).Substring(6) + "\r\n");
                callBack(DateTime.Now.ToString() + "\r\n\r\n");
            }
            return status;
        }

        private void button35_Click(object sender, EventArgs e)
        {
            int retlen;
            byte[] outbuf = new byte[100];
            byte[] uid = null;
            // A blank flag is rejected before any parsing.
            if (comboBox8.Text.Trim() == "")
            {
                callBack("flag is null\r\n");
                return;
            }
            byte flag;
            // Items 0 and 1 carry their flag byte in a ComboxItem. Any other index, including -1
            // when text is typed in, is parsed from the text as a hex byte.
            if (comboBox8.SelectedIndex != 0 && comboBox8.SelectedIndex != 1)
            {
                flag = RFID.Util.hexToByte(comboBox8.Text.Trim());
            }
            else
                flag = ((RFID.ComboxItem)comboBox8.SelectedItem).Values;
            

            // 0x22 is the only flag this handler sends with a UID, so that flag requires
            // comboBox11; every other flag passes uid as null.
            if (flag == 0x22)
            {
                if (comboBox11.Text != "")
                {
                    uid = RFID.Util.hexStringtoBytes(comboBox11.Text);
                }
                else
                {
                    callBack("UID number is null\r\n");
                    return;
                }
            }
            int status = api.ISO15693_Get_SysInfor(flag, uid, out retlen, outbuf, new RFID.Api.CallbackDelegate(callBack));
            if (status == 0)
            {
                // Reply layout read here: three leading bytes, the UID in bytes 3 to 10, lock
                // status bytes at 11 and 12, then bytes 13 to 15. The UID is written back into
                // comboBox11 so a later 0x22 request can address the same tag.
                byte[] DSFIDBuf = new byte[] { outbuf[0], outbuf[1], outbuf[2] };
                byte[] uidbuf = new byte[] { outbuf[3], outbuf[4], outbuf[5], outbuf[6], outbuf[7], outbuf[8], outbuf[9], outbuf[10] };
                comboBox11.Text = RFID.Util.bytesToHexString(uidbuf, uidbuf.Length);
                byte DSFIDLockStatus = outbuf[11];
                textBox49.Text = DSFIDLockStatus.ToString("X2");

                byte AFILockStatus = outbuf[12];
                textBox48.Text = AFILockStatus.ToString("X2");

                byte[] BlockSize = new byte[] { outbuf[13], outbuf[14] };
                byte ICRef = outbuf[15];
            }
            else
            {
                // Failure clears both lock fields so values from an earlier tag are not left
                // showing.
                textBox48.Text = "";
                textBox49.Text = "";
            }
            return;
        }

        private void button36_Click(object sender, EventArgs e)
        {
            textBox50.Text = "";
        }

        private int active_14443B_send()
        {
            int rxlen;
            int status;

            byte[] recvbuf = new byte[100];
            status = api.piccActivateB(0, 0, 0, out rxlen, recvbuf, null);
            if (status == 0)
            {
                callBack("One card be detected:\r\nISO14443B standard\r\n");
                callBack("Card message:" + RFID.Util.bytesToHexString(recvbuf, rxlen) + "\r\n");
                callBack(DateTime.Now.ToString() + "\r\n\r\n");
            }
            return status;
        }

        private void button9_Click(object sender, EventArgs e)
        {

            int rxlen;
            int status;

            byte[] recvbuf = new byte[100];
            // Same activation as active_14443B_send, but with the callback passed and the result
            // shown in textBox30 and textBox31 instead of the log.
            status = api.piccActivateB(0, 0, 0, out rxlen, recvbuf, new RFID.Api.CallbackDelegate(callBack));
            if (status == 0)
            {
                textBox30.Text = RFID.Util.bytesToHexString(recvbuf, rxlen);
                textBox31.Text = "ISO14443B";
            }
            else
            {
                textBox30.Text = "";
                textBox31.Text = "";
            }



            return;
        }

        private void button11_Click(object sender, EventArgs e)
        {
            uint rxlen;
            byte[] rxbuf = new byte[100];
            byte[] txbuf = RFID.Util.hexStringtoBytes(textBox28.Text);
            // Text that is not valid hex returns here silently, with no log line, unlike the TPCL
            // buttons.
            if (txbuf == null)
            {
                return;
            }
            api.piccAPDU((uint)txbuf.Length, txbuf, out rxlen, rxbuf, new RFID.Api.CallbackDelegate(callBack));
            return;
        }

        private void button12_Click(object sender, EventArgs e)      //TPCL
        {
            uint rxlen;
            byte[] rxbuf = new byte[100];
            byte[] cmd = RFID.Util.hexStringtoBytes(textBox27.Text);
            // Like button11_Click, invalid text stops here without a message.
            if (cmd == null)
            {
                return;
            }
            api.piccTPCL((uint)cmd.Length, cmd, out rxlen, rxbuf, new RFID.Api.CallbackDelegate(callBack));
            return;
        }

        private void button10_Click(object sender, EventArgs e)
        {
            textBox26.Text = "";
        }

        private void button50_Click(object sender, EventArgs e)      //TPCL
        {
            uint rxlen;
            byte[] rxbuf = new byte[100];
            byte[] cmd = RFID.Util.hexStringtoBytes(textBox65.Text);
            // Empty or unparsable text both end in the "APDU is null" message.
            if (cmd != null)
            {
                api.piccTPCL((uint)cmd.Length, cmd, out rxlen, rxbuf, new RFID.Api.CallbackDelegate(callBack));
            }
            else
            {
                callBack("APDU is null\r\n");
            }
            return;
        }

        private void button52_Click(object sender, EventArgs e)
        {
            uint rxlen;

            // This TPCL button uses a 300-byte reply buffer; the others use 100.
            byte[] rxbuf = new byte[300];
            byte[] txbuf = null;
            // An empty box skips parsing, so both empty and non-hex text reach the "APDU is null"
            // branch.
            if (textBox32.Text != "")
            {
                txbuf = RFID.Util.hexStringtoBytes(textBox32.Text);
            }
            if (txbuf != null)
            {
                api.piccTPCL((uint)txbuf.Length, txbuf, out rxlen, rxbuf, new RFID.Api.CallbackDelegate(callBack));
            }
            else
            {
                callBack("APDU is null\r\n");
            }
            return;
        }

        private void button51_Click(object sender, EventArgs e)
        {
            uint rxlen;
            byte[] rxbuf = new byte[100];
            byte[] txbuf = null;
            if (textBox12.Text != "")
            {
                txbuf = RFID.Util.hexStringtoBytes(textBox12.Text);
            }
            if (txbuf != null)
            {
                api.piccTPCL((uint)txbuf.Length, txbuf, out rxlen, rxbuf, new RFID.Api.CallbackDelegate(callBack));
            }
            else
            {
                callBack("APDU is null\r\n");
            }
            return;
        }

        private void button15_Click(object sender, EventArgs e)     //卡座检测
        {
            byte res;
            // comboBox5's selected ComboxItem gives the card slot used by every IC-card button;
            // with no selection the cast value is null and reading Values throws
            // NullReferenceException.
            api.iccCheck_Pres(((RFID.ComboxItem)comboBox5.SelectedItem).Values, out res, new RFID.Api.CallbackDelegate(callBack));
            return;
        }

        private void button14_Click(object sender, EventArgs e) //设置IC卡初始速率
        {
            // Slot from comboBox5, initial rate from comboBox6's ComboxItem value.
            api.iccSetInitBaudrate(((RFID.ComboxItem)comboBox5.SelectedItem).Values, ((RFID.ComboxItem)comboBox6.SelectedItem).Values, new RFID.Api.CallbackDelegate(callBack));
            return;
        }

        private void button16_Click(object sender, EventArgs e) //IC卡上电复位
        {
            byte[] recvbuf = new byte[100];
            int retlen;

            int status = api.iccPowerUp(((RFID.ComboxItem)comboBox5.SelectedItem).Values, out retlen, recvbuf, new RFID.Api.CallbackDelegate(callBack));
            if (status == 0)
            {
                // Shows the power-up reply as formatted hex only on success; on failure the old
                // text stays.
                textBox35.Text = RFID.Util.bytesToHexFormatString(recvbuf, retlen);
            }

            return;
        }

        /// <summary>
        /// An empty field is rejected before parsing, and text that is not hex after it.
        /// </summary>
        private void button17_Click(object sender, EventArgs e)
        {
            // Reply buffer is 80 bytes for this contact-card APDU.
            byte[] recvbuf = new byte[80];
            if (textBox36.Text == "")
            {
                callBack("APDU is null\n");
                return;
            }
            uint recvlen;
            byte[] apdu_send = RFID.Util.hexStringtoBytes(textBox36.Text);
            if (apdu_send == null)
            {
                callBack("APDU is null\n");
                return;
            }
            api.iccAPDU(((RFID.ComboxItem)comboBox5.SelectedItem).Values, apdu_send.Length, apdu_send, out recvlen, recvbuf, new RFID.Api.CallbackDelegate(callBack));
            return;
        }

        private void button13_Click(object sender, EventArgs e)
        {
            textBox29.Text = "";
        }

        private void 查看ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AboutBox aboutbox = new AboutBox();
            // Setting Owner keeps the modal About box tied to this form.
            aboutbox.Owner = this;
            aboutbox.ShowDialog();
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Environment.Exit ends the process at once, so the form's closing events do not run.
            Environment.Exit(0);
        }

        private void button53_Click(object sender, EventArgs e) //auto scan
        {
            // The interval comes from trackBar1 at start; trackBar1_ValueChanged keeps it in step
            // while scanning.
            timer1.Enabled = true;
            timer1.Interval = trackBar1.Value;
            timer1.Start();

            // Only one of start (button53) and stop (button54) is enabled at a time.
            button53.Enabled = false;
            button54.Enabled = true;
        }

        private void auto_list_scan()
        {
            // Order is type A, then type B, then ISO15693; the first protocol to answer ends the
            // scan, so at most one card is reported per tick.
            if (checkBox8.Checked == true)
            {
                int status = active_14443A_send();
                if (status == 0)
                {
                    return;
                }
            }

            if (checkBox5.Checked == true)
            {
                int status = active_14443B_send();
                if (status == 0)
                {
                    return;
                }
            }
            if (checkBox6.Checked == true)
            {
                int status = active_15693_send();
                if (status == 0)
                {
                    return;
                }
            }
            // "No Cards!" is logged only when at least one protocol is enabled and every enabled
            // one failed; with none enabled, a tick does nothing.
            if (checkBox8.Checked == true || checkBox5.Checked == true || checkBox6.Checked == true)
            {
                callBack("No Cards!\r\n" + DateTime.Now.ToString() + "\r\n\r\n");
            }
        }

        private void button54_Click(object sender, EventArgs e)
        {
            timer1.Stop();

            button53.Enabled = true;
            button54.Enabled = false;
        }

        private void button55_Click(object sender, EventArgs e)
        {
            textBox66.Text = "";
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Each timer1 tick runs one full scan.
            auto_list_scan();
        }

        private void trackBar1_ValueChanged(object sender, EventArgs e)
        {

            // Takes effect on a running scan; the label shows the value in milliseconds.
            timer1.Interval = trackBar1.Value;
            label104.Text = trackBar1.Value.ToString() + "ms";
        }

        private void checkBox3_Click(object sender, EventArgs e)
        {
            // checkBox3 sets all three protocol boxes to its own state, so one click turns them
            // all on or all off.
            if (checkBox3.Checked == true)
            {
                checkBox5.Checked = true;
                checkBox6.Checked = true;
                checkBox8.Checked = true;
            }
            else
            {
                checkBox5.Checked = false;
                checkBox6.Checked = false;
                checkBox8.Checked = false;
            }
        }

        private void cbSerial_Click(object sender, EventArgs e)
        {
            // The click has already toggled Checked, so while a port is open it is flipped back
            // and the mode is unchanged.
            if (btnConnect.Text != "CONNECT")
            {
                cbSerial.Checked = !cbSerial.Checked;
                callBack("Please disconnect current port first.\r\n");
                return;
            }

            // Serial mode enables baud and address, reloads serial ports and clears the PC/SC and
            // TCP modes. Unchecking only disables the two fields and selects no other mode.
            if (cbSerial.Checked == true)
            {
                cbBaudrate.Enabled = true;
                cbAddress.Enabled = true;
                cbPort.Items.Clear();
                flush_serial_port();
                button77.Enabled = button76.Enabled = false;
                checkBox1.Checked = checkBox4.Checked = false;
            }
            else
            {
                cbBaudrate.Enabled = false;
                cbAddress.Enabled = false;
            }
        }

        private void checkBox1_Click(object sender, EventArgs e)
        {
            // Same revert as cbSerial_Click when a port is open.
            if (btnConnect.Text != "CONNECT")
            {
                checkBox1.Checked = !checkBox1.Checked;
                callBack("Please disconnect current port first.\r\n");
                return;
            }
            else
            {
                // PC/SC mode clears serial and TCP modes and disables their controls.
                if (checkBox1.Checked == true)
                {
                    cbBaudrate.Enabled = false;
                    cbAddress.Enabled = false;
                    button76.Enabled = button77.Enabled = false;
                    cbSerial.Checked = false;
                    checkBox4.Checked = false;
                }
            }
            // Also runs after unchecking, so leaving PC/SC mode empties the port list.
            flush_pcsc_port(checkBox1.Checked);
        }

        private void toolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // The window gets the shared api, so it works over the connection opened here.
            pcsc_form = new Pcsc_form(api);
            pcsc_form.Show();
        }

        private void button56_Click(object sender, EventArgs e) //访问协议激活
        {
            int retlen;
            byte[] atq = new byte[30];
            byte res, xpc_mb;
            int status = api.ISO18000P3M3_Activate(out retlen, atq, out res, out xpc_mb, new RFID.Api.CallbackDelegate(callBack));
            if (status == 0)
            {
                // On success the activation reply goes to textBox68; the res and xpc_mb outputs
                // are not shown.
                textBox68.Text = RFID.Util.bytesToHexString(atq, retlen);
            }
            else
                textBox68.Text = "";
            return;
        }

        private void button58_Click(object sender, EventArgs e) //实现确认握手
        {
            byte[] res = new byte[30];
            int reslen;
            byte[] pc_epc = new byte[12];
            int status = api.ISO18000P3M3_Ack(res, out reslen, new RFID.Api.CallbackDelegate(callBack));
            if (status == 0)
            {
                // The reply starts with two bytes shown in textBox71, then 12 bytes copied to
                // pc_epc; the 30-byte buffer covers the 14 bytes read.
                textBox71.Text = RFID.Util.bytesToHexString(res, 2);
                Array.Copy(res, 2, pc_epc, 0, 12);
                textBox69.Text = RFID.Util.bytesToHexString(pc_epc, pc_epc.Length);
            }
            else
            {
                textBox71.Text = "";
                textBox69.Text = "";
            }
            return;
        }

        private void button57_Click(object sender, EventArgs e)
        {
            byte[] rn16 = new byte[20];
            int status = api.ISO18000P3M3_ReqRn(rn16, new RFID.Api.CallbackDelegate(callBack));
            if (status == 0)
            {
                // Only the first two bytes of the 20-byte buffer are shown.
                textBox70.Text = RFID.Util.bytesToHexString(rn16, 2);
            }
            else
                textBox70.Text = "";
        }

        private void button59_Click(object sender, EventArgs e)
        {
            int retlen;
            byte[] recvbuf = new byte[2048];
            // comboBox13's item text is parsed as hex and its first two bytes are passed as
            // separate arguments, so every item must decode to at least two bytes. comboBox12's
            // index and textBox79's hex are passed as-is.
            byte[] num = RFID.Util.hexStringtoBytes(comboBox13.SelectedItem.ToString());
            int status = api.ISO18000P3M3_Read((byte)comboBox12.SelectedIndex, RFID.Util.hexStringtoBytes(textBox79.Text.Trim()), num[0], num[1], recvbuf, out retlen, new RFID.Api.CallbackDelegate(callBack));
            if (status == 0)
            {
                textBox72.Text = RFID.Util.bytesToHexFormatString(recvbuf, retlen);
            }
            else
                textBox72.Text = "";
            return;
        }

        private void button67_Click(object sender, EventArgs e)
        {
            textBox78.Text = "";
        }

        private void button60_Click(object sender, EventArgs e)
        {
            if (textBox67.Text.Trim() == "")
                return;
            // Non-hex text becomes an empty array here, so the length check below rejects it too.
            byte[] data = RFID.Util.hexStringtoBytes(textBox67.Text.Trim()) ?? new byte[0];
            if (data.Length > 256)
            {
                callBack("write data is too long\n");
                return;
            }
            // Data must be an even count of bytes from 2 to 256.
            if ((data.Length % 2 != 0) || (data.Length == 0))
            {
                callBack("write data lenght is wrong\n");
                return;
            }
            // Count of 16-bit words minus one: 6 bytes give 6/2-1 = 2, and 256 bytes give 127.
            byte num = (byte)(data.Length / 2 - 1);
            // comboBox16's index is the same selector that button65_Click sends with the access
            // password.
            int status = api.ISO18000P3M3_Write((byte)comboBox16.SelectedIndex, (byte)comboBox12.SelectedIndex, RFID.Util.hexStringtoBytes(textBox79.Text.Trim()),num,data, new RFID.Api.CallbackDelegate(callBack));
        }

        private void button65_Click(object sender, EventArgs e)
        {

            // With non-hex text the ?. yields null, and null != 4 is true, so both bad text and a
            // wrong length are rejected; "00000000" passes as four bytes.
            if (RFID.Util.hexStringtoBytes(textBox73.Text.Trim())?.Length != 4)
            {
                callBack("Password is error!\r\n");
                return;
            }
            int status = api.ISO18000P3M3_Access((byte)comboBox16.SelectedIndex, RFID.Util.hexStringtoBytes(textBox73.Text.Trim()), new RFID.Api.CallbackDelegate(callBack));
        }

        private void button64_Click(object sender, EventArgs e)
        {
            // Mask and action must each decode to exactly two bytes.
            if ((RFID.Util.hexStringtoBytes(comboBox18.Text)?.Length != 2) || (RFID.Util.hexStringtoBytes(comboBox19.Text)?.Length != 2))
            {
                callBack("Pmask or Paction is error!\r\n");
                return;
            }
            api.ISO18000P3M3_Lock(RFID.Util.hexStringtoBytes(comboBox18.Text), RFID.Util.hexStringtoBytes(comboBox19.Text), new RFID.Api.CallbackDelegate(callBack));
        }

        private void button63_Click(object sender, EventArgs e)
        {
            // Blank password or recommissioning text returns without a message; malformed values
            // are logged below.
            if (textBox73.Text.Trim() == "" || comboBox17.Text == "")
                return;
            // The password must be four bytes and the recommissioning value one byte.
            if ((RFID.Util.hexStringtoBytes(textBox73.Text.Trim())?.Length != 4) || (RFID.Util.hexStringtoBytes(comboBox17.Text)?.Length != 1))
            {
                callBack("Password or Recommissioning bits is error!\r\n");
                return;
            }
            api.ISO18000P3M3_Kill((byte)comboBox15.SelectedIndex, RFID.Util.hexStringtoBytes(textBox73.Text.Trim()), RFID.Util.hexToByte(comboBox17.Text), new RFID.Api.CallbackDelegate(callBack));
        }

        private void button62_Click(object sender, EventArgs e)
        {
            byte[] handle;
            handle = RFID.Util.hexStringtoBytes(textBox81.Text.Trim());
            // The handle must decode to exactly two bytes.
            if (handle == null || handle.Length != 2)
            {
                callBack("handle data error\r\n");
                return;
            }
            api.ISO18000P3M3_SetHandle(handle, new RFID.Api.CallbackDelegate(callBack));
        }

        private void button61_Click(object sender, EventArgs e)
        {

        }

        private void button66_Click(object sender, EventArgs e)
        {
            // Unlike button59_Click, which sends the first two bytes of this value as separate
            // arguments, the whole decoded array is passed. A null SelectedItem throws before the
            // address check.
            byte[] num = RFID.Util.hexStringtoBytes(comboBox13.SelectedItem.ToString());

            // Only the start address is checked here.
            if (textBox79.Text.Trim() == "")
            {
                callBack("Start addr can not be empty\r\n");
            }
            else
                api.ISO18000P3M3_BlockErase((byte)comboBox12.SelectedIndex, RFID.Util.hexStringtoBytes(textBox79.Text.Trim()), num, new RFID.Api.CallbackDelegate(callBack));
        }

        private void button68_Click(object sender, EventArgs e)
        {
            // A fresh window on each click, sharing the open api connection.
            blockPermaLock = new BlockPermaLock(api);
            blockPermaLock.Show();
        }

        private void button69_Click(object sender, EventArgs e)
        {
            byte[] recvbuf = new byte[100];
            int retlen;

            int status = api.GetFWVersion(recvbuf, out retlen, new RFID.Api.CallbackDelegate(callBack));
            if (status == 0)
            {
                // Firmware version reply shown as formatted hex; cleared on failure.
                textBox82.Text = RFID.Util.bytesToHexFormatString(recvbuf, retlen);
            }
            else
                textBox82.Text = "";
        }

        private void button70_Click(object sender, EventArgs e)
        {
            byte[] recvbuf = new byte[100];
            int retlen;

            int status = api.GetHWVersion(recvbuf, out retlen, new RFID.Api.CallbackDelegate(callBack));
            if (status == 0)
            {
                // Same pattern as button69_Click, for the hardware version.
                textBox83.Text = RFID.Util.bytesToHexFormatString(recvbuf, retlen);
            }
            else
                textBox83.Text = "";
        }

        private void button71_Click(object sender, EventArgs e)
        {
            byte[] uid = new byte[100];
            int retlen;

            int status = api.GetHidIclass_uid(uid, out retlen, new RFID.Api.CallbackDelegate(callBack));
            if (status == 0)
            {
                // The UID returned by GetHidIclass_uid is shown as formatted hex; the field is
                // cleared on failure.
                textBox84.Text = RFID.Util.bytesToHexFormatString(uid, retlen);
            }
            else
                textBox84.Text = "";
        }
        private void button74_Click(object sender, EventArgs e)
        {
            byte[] uid = new byte[100];
            int retlen;

            int status = api.ST_SR_active(uid, out retlen, new RFID.Api.CallbackDelegate(callBack));
            if (status == 0)
            {
                // The ST SR activation reply is shown; the field is cleared on failure.
                textBox87.Text = RFID.Util.bytesToHexFormatString(uid, retlen);
            }
            else
                textBox87.Text = "";
        }

        private void button72_Click(object sender, EventArgs e)
        {
            byte[] sta_reg = new byte[100];
            int retlen;
            // comboBox14's selected text is converted to one byte, the same value button73_Click
            // passes to ST_SR_write.
            int status = api.ST_SR_read(RFID.Util.hexToByte(comboBox14.SelectedItem.ToString()), sta_reg, out retlen, new RFID.Api.CallbackDelegate(callBack));
            if (status == 0)
            {
                textBox86.Text = RFID.Util.bytesToHexFormatString(sta_reg, retlen);
            }
            else
            {
                textBox86.Text = "";
            }
        }

        private void button73_Click(object sender, EventArgs e)
        {
            int status = api.ST_SR_write(RFID.Util.hexToByte(comboBox14.SelectedItem.ToString()), RFID.Util.hexStringtoBytes(textBox85.Text.Trim()), new RFID.Api.CallbackDelegate(callBack));
            // Only a nonzero status is reported here.
            if (status != 0)
            {
                callBack("write err!\r\n");
            }
        }

        private void cbPort_SelectedIndexChanged(object sender, EventArgs e)
        {
            // When a port is open and PC/SC mode is off, choosing another entry calls
            // connected_pcsc_opt at once, which with checkBox1 clear opens the new selection as a
            // serial port.
            if(!btnConnect.Text.Equals("CONNECT") && checkBox1.Checked == false)
            {
                connected_pcsc_opt();
            }
        }

        private void tabControl_DrawItem(object sender, DrawItemEventArgs e)
        {
            Font TabFont ;
            Brush BackBrush ;
            Brush ForeBrush ;

            // Both states use bold text and the same foreground; only the background differs,
            // white for the selected tab and light grey for the others.
            if (e.Index == this.tabControl.SelectedIndex)
            {
                TabFont = new Font(e.Font, FontStyle.Bold);
                BackBrush = new SolidBrush(Color.FromArgb(255, 255, 255, 255));
                ForeBrush = new SolidBrush(Color.FromArgb(255, 57, 78, 136));
            }
            else
            {
                TabFont = new Font(e.Font, FontStyle.Bold);
                BackBrush = new SolidBrush(Color.FromArgb(255, 227, 227, 227));
                ForeBrush = new SolidBrush(Color.FromArgb(255, 57, 78, 136));
            }

            string TabName = this.tabControl.TabPages[e.Index].Text + " ";
            StringFormat sf = new StringFormat();         
            e.Graphics.FillRectangle(BackBrush, e.Bounds);
            Rectangle r = e.Bounds;
            // The text box is moved 4 pixels down, made 4 shorter and 4 wider: bounds (0,0,80,20)
            // become (0,4,84,16).
            r = new Rectangle(r.X, r.Y + 4, r.Width + 4, r.Height - 4);
            e.Graphics.DrawString(TabName, TabFont, ForeBrush, r, sf);
            // Fonts, brushes and the format are created on every paint, so each is disposed here.
            TabFont.Dispose();
            BackBrush.Dispose();
            ForeBrush.Dispose();
            sf.Dispose();
        }

        private void button75_Click(object sender, EventArgs e)
        {
            if (textBox79.Text.Trim() == "")
            {
                callBack("Start addr can not be empty\r\n");
            }
            else
            {
                // Same length rule as button60_Click, with a start offset of 0; the data text is
                // parsed again for the call.
                byte[] data = RFID.Util.hexStringtoBytes(textBox67.Text.Trim()) ?? new byte[0];
                if (data.Length > 256)
                {
                    callBack("write data is too long\n");
                    return;
                }
                if ((data.Length % 2 != 0) || (data.Length == 0))
                {
                    callBack("write data lenght is wrong\n");
                    return;
                }
                byte num = (byte)(data.Length / 2 - 1);
                api.ISO18000P3M3_BlockWrite((byte)comboBox12.SelectedIndex, RFID.Util.hexStringtoBytes(textBox79.Text.Trim()),0,num ,RFID.Util.hexStringtoBytes(textBox67.Text.Trim()), new RFID.Api.CallbackDelegate(callBack));
            }
        }

        private void button78_Click(object sender, EventArgs e)
        {
            // Opens TCP straight away, skipping btnConnect_Click's mode check; connected still
            // updates the caption.
            connected_tcp_opt();
        }

        private void checkBox4_Click(object sender, EventArgs e)
        {
            if (btnConnect.Text != "CONNECT")
            {
                checkBox4.Checked = !checkBox4.Checked;
                callBack("Please disconnect current port first.\r\n");
                return;
            }

            // TCP mode enables the search and IP-modify buttons and clears the other modes;
            // unchecking leaves those buttons as they are.
            if (checkBox4.Checked == true)
            {
                button77.Enabled = button76.Enabled = true;
                cbSerial.Checked = checkBox1.Checked = false;
            }
        }

        private void button76_Click(object sender, EventArgs e)
        {
            if(udp != null)
            {
                // "SERH" is the discovery request; the length passed, "CNFG".Length, is also 4,
                // the request's byte count.
                udp.Send(Encoding.ASCII.GetBytes("SERH"), "CNFG".Length);
                // Old results are cleared before the receive task starts, so the combo shows only
                // devices from this search.
                cfgbodyList.Clear();
                comboBox20.Items.Clear();
                // The blocking receive loop runs off the UI thread; timer2 moves results into the
                // combo.
                Task.Factory.StartNew(search_client);
                timer2.Start();
            }
        }


        private void search_client()
        {
            udp_rev_end = false;
            if (udp != null)
            {
                byte[] buf = null;
                // The loop ends only when udp.Receive returns null; each datagram is turned into a
                // CFGBody by RFID.SEC.BytesToStuct.
                while((buf = udp.Receive()) != null)
                {
                    RFID.SEC.CFGBody temp = (RFID.SEC.CFGBody) RFID.SEC.BytesToStuct(buf, typeof(RFID.SEC.CFGBody));
                    cfgbodyList.Add(temp);
                }
            }
            udp_rev_end = true;
        }

        private void button77_Click(object sender, EventArgs e)
        {
            // Needs a listed device; the window gets the shared udp and that device's CFGBody.
            if(comboBox20.SelectedItem != null)
            {
                ipmodify = new Ipmodify(udp, ((RFID.ComboxItemValue)comboBox20.SelectedItem).Values);
                ipmodify.Show();
            }
        }

        private bool IsIpContains(string check_ip)
        {
            // Devices are matched by their displayed IP text, so two replies from one address
            // yield one entry.
            foreach(RFID.ComboxItemValue item in comboBox20.Items)
            {
                if(item.Text == check_ip)
                {
                    return true;
                }
            }
            return false;
        }
        private void timer2_Tick(object sender, EventArgs e)
        {
            foreach(RFID.SEC.CFGBody temp in cfgbodyList)
            {
                string show_ip = temp.LocalIP[0].ToString() + "." + temp.LocalIP[1].ToString() + "." + temp.LocalIP[2].ToString() + "." + temp.LocalIP[3].ToString();
                RFID.ComboxItemValue item = new RFID.ComboxItemValue(show_ip, temp);
                if(!IsIpContains(show_ip))
                {
                    comboBox20.Items.Add(item);
                }
            }
            // Selects the newest entry each tick; with an empty list this sets -1, which leaves
            // nothing selected.
            comboBox20.SelectedIndex = comboBox20.Items.Count - 1;
            // Polling goes on until search_client has finished; "Not found devices." is logged
            // only when no entry was listed.
            if(udp_rev_end == true)
            {
                if (comboBox20.Items.Count == 0)
                {
                    callBack("Not found devices.\r\n");
                }
                timer2.Stop();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer's component container, then lets Form release the rest.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
    }

}

/*
 * Collects the arguments for one BlockPermaLock exchange in a small form and, on Send, passes them
 * to the shared Api and prints the returned status and reply bytes on one line. Nothing is kept
 * between clicks; every send reads the boxes afresh.
 */
using System;
using System.Windows.Forms;

namespace COMM
{
    /// <summary>
    /// Sends the ISO18000-3M3 BlockPermaLock command: lock the blocks set in the mask, or read their
    /// permalock bits back.
    /// </summary>
    public class BlockPermaLock : Form
    {
        private RFID.Api api;
        private ComboBox comboReadLock, comboBank;
        private TextBox textBlockPtr, textBlockRange, textMask, textResult;

        public BlockPermaLock(RFID.Api api)
        {
            this.api = api;
            Text = "BlockPermaLock";
            ClientSize = new System.Drawing.Size(330, 200);
            comboReadLock = FormMain.Combo(this, "comboReadLock", 110, 10, 100, false, "Lock", "Read");
            FormMain.Cap(this, "Bank", 10, 40);
            comboBank = FormMain.Combo(this, "comboBank", 110, 40, 100, false, "Reserved", "EPC", "TID", "User");
            // Item order matches the bank numbers sent, Reserved 0 to User 3, so index 3
            // preselects User.
            comboBank.SelectedIndex = 3;
            FormMain.Cap(this, "Block pointer", 10, 70);
            textBlockPtr = FormMain.Box(this, "textBlockPtr", 110, 70, 100);
            textBlockPtr.Text = "00";
            FormMain.Cap(this, "Block range", 10, 100);
            textBlockRange = FormMain.Box(this, "textBlockRange", 110, 100, 100);
            textBlockRange.Text = "01";
            FormMain.Cap(this, "Mask", 10, 130);
            textMask = FormMain.Box(this, "textMask", 110, 130, 100);
            FormMain.Btn(this, "buttonSend", "Send", 230, 9, buttonSend_Click);
            textResult = FormMain.Box(this, "textResult", 10, 165, 310);
        }

        private void buttonSend_Click(object sender, EventArgs e)
        {
            byte[] recvbuf = new byte[100];
            int retlen;
            // Both combo indexes go out as bytes: Lock is 0 and Read is 1, as readLock expects.
            // The hex boxes are converted by RFID.Util on every click.
            int status = api.ISO18000P3M3_BlockPermaLock((byte)comboReadLock.SelectedIndex, (byte)comboBank.SelectedIndex,
                RFID.Util.hexStringtoBytes(textBlockPtr.Text), RFID.Util.hexToByte(textBlockRange.Text),
                RFID.Util.hexStringtoBytes(textMask.Text), recvbuf, out retlen, null);
            // The status prints in hex, and ERR_TRANSPORT (-1) shows as FFFFFFFF because X2 only
            // sets a minimum width. At most 100 reply bytes show, the size of recvbuf.
            textResult.Text = "Status " + status.ToString("X2") + ": " + RFID.Util.bytesToHexFormatString(recvbuf, retlen);
        }
    }
}

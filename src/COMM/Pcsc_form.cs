/*
 * Uses the Api's existing PC/SC connection. On opening, the form queries the card state and ATR
 * once. Each Send transmits the hex APDU typed by the user and shows either the raw reply or the
 * PC/SC error code.
 */
using System;
using System.Windows.Forms;

namespace COMM
{
    /// <summary>
    /// Sends a raw APDU through the PC/SC connection that the main window opened and shows the
    /// card's ATR and the reply.
    /// </summary>
    public class Pcsc_form : Form
    {
        private RFID.Api api;
        private TextBox textAtr, textApdu, textReply;

        public Pcsc_form(RFID.Api api)
        {
            this.api = api;
            Text = "PC/SC";
            ClientSize = new System.Drawing.Size(420, 100);
            FormMain.Cap(this, "ATR", 10, 10);
            textAtr = FormMain.Box(this, "textAtr", 60, 10, 350);
            FormMain.Cap(this, "APDU", 10, 40);
            textApdu = FormMain.Box(this, "textApdu", 60, 40, 255);
            FormMain.Btn(this, "buttonSend", "Send", 325, 39, buttonSend_Click);
            FormMain.Cap(this, "Reply", 10, 70);
            textReply = FormMain.Box(this, "textReply", 60, 70, 350);

            // 33 bytes is the longest ATR that ISO 7816-3 allows; atrlen comes back as the length
            // actually filled.
            byte[] atr = new byte[33];
            int atrlen;
            MIREVIK.PCSC.SCARD_STATUS state;
            int status = api.PcscState(atr, out atrlen, out state);
            textAtr.Text = status == 0 ? RFID.Util.bytesToHexFormatString(atr, atrlen) + " (" + state + ")" : "No PC/SC card: " + status.ToString("X8");
        }

        private void buttonSend_Click(object sender, EventArgs e)
        {
            byte[] apdu = RFID.Util.hexStringtoBytes(textApdu.Text);
            // A null or empty result is never sent to the card.
            if (apdu == null || apdu.Length == 0)
            {
                textReply.Text = "APDU is null";
                return;
            }
            // The reply can hold 300 bytes; PcscTransmit sets len to the bytes received, or 0 on
            // error.
            byte[] reply = new byte[300];
            int len;
            int status = api.PcscTransmit(apdu, reply, out len);
            textReply.Text = status == 0 ? RFID.Util.bytesToHexFormatString(reply, len) : "SCardTransmit error " + status.ToString("X8");
        }
    }
}

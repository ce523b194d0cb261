using RFID;
using Xunit;

namespace COMMTests
{
    /// <summary>
    /// What works with no reader: the handlers' own checks, the hex rules and the frame rules.
    /// </summary>
    public class OfflineTests
    {
        [Fact]
        public void EmptyFieldsAreReportedInTheTabsLog()
        {
            using (Ui ui = new Ui())
            {
                ui.Tab(1);
                ui.Click("button17");
                Assert.Contains("APDU is null", ui.TakeLog());
                ui.Click("button52");
                Assert.Contains("APDU is null", ui.TakeLog());
                ui.Tab(2);
                ui.Get<System.Windows.Forms.ComboBox>("comboBox8").SelectedIndex = 1;
                ui.Click("button35");
                Assert.Contains("UID number is null", ui.TakeLog());
            }
        }

        [Fact]
        public void CommandWithNoPortOpenFails()
        {
            using (Ui ui = new Ui())
            {
                ui.Tab(3);
                ui.Set("textBox82", "old");
                ui.Click("button69");
                // The handler clears the old result before it finds the port closed, so no stale
                // value is left shown.
                Assert.Equal("", ui.Text("textBox82"));
                Assert.Contains("Port is not open", ui.TakeLog());
            }
        }

        [Fact]
        public void HexTextRules()
        {
            Assert.Equal(new byte[] { 0x0A, 0x1B }, Util.hexStringtoBytes(" 0a 1B"));
            Assert.Empty(Util.hexStringtoBytes(""));
            // An odd digit count or a non-hex digit gives null, while empty text gives an empty
            // array.
            Assert.Null(Util.hexStringtoBytes("0A1"));
            Assert.Null(Util.hexStringtoBytes("0G"));
            // The second argument is a byte count, so 0xFF, the third byte, is left out.
            Assert.Equal("0A1B", Util.bytesToHexString(new byte[] { 0x0A, 0x1B, 0xFF }, 2));
            Assert.Equal("0A 1B", Util.bytesToHexFormatString(new byte[] { 0x0A, 0x1B }, 2));
        }

        [Fact]
        public void FramesCarryLengthBccAndEnd()
        {
            byte[] frame = Api.Frame(0x01, 0x20, new byte[] { 0x02 });
            // Traced layout: 02 start, address 01, command 20, length 00 01, data 02, then a check
            // byte XORing address, command, length and data (the zero length byte changes
            // nothing), then 03 end.
            Assert.Equal(new byte[] { 0x02, 0x01, 0x20, 0x00, 0x01, 0x02, 0x01 ^ 0x20 ^ 0x01 ^ 0x02, 0x03 }, frame);
            Assert.Equal(new byte[] { 0x02 }, Api.Unframe(frame, frame.Length));
            frame[6] ^= 0xFF;
            Assert.Null(Api.Unframe(frame, frame.Length));
            // A length one short, which cuts off the 03 end, is refused as well.
            Assert.Null(Api.Unframe(frame, frame.Length - 1));
        }
    }
}

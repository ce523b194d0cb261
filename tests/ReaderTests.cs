using System.Windows.Forms;
using Xunit;

namespace COMMTests
{
    /// <summary>
    /// Every reader job over the network, against the stand-in that stubs/start.sh starts.
    /// </summary>
    public class ReaderTests
    {
        [Fact]
        public void SearchConnectVersionsAndDisconnect()
        {
            using (Ui ui = new Ui())
            {
                ui.ConnectNetwork();
                ui.Tab(3);
                ui.Click("button69");
                Assert.Equal("53 49 4D 2D 46 57 20 31 2E 30", ui.Text("textBox82"));
                ui.Click("button70");
                Assert.Equal("53 49 4D 2D 48 57 20 32 2E 31", ui.Text("textBox83"));
                Assert.Contains("Status: 00 OK", ui.TakeLog());
                ui.Click("btnConnect");
                Assert.Equal("CONNECT", ui.Text("btnConnect"));
                ui.Click("button69");
                Assert.Equal("", ui.Text("textBox82"));
            }
        }

        [Fact]
        public void Iso14443B()
        {
            using (Ui ui = new Ui())
            {
                ui.ConnectNetwork();
                ui.Tab(0);
                ui.Click("button9");
                Assert.Equal("50923A1C0F00000000007171", ui.Text("textBox30"));
                Assert.Equal("ISO14443B", ui.Text("textBox31"));
                ui.Set("textBox28", "00D6000002CAFE");
                ui.Click("button11");
                ui.Set("textBox27", "00B0000002");
                ui.Click("button12");
                string log = ui.TakeLog();
                Assert.Contains("CA FE 90 00", log);
                ui.Set("textBox27", "00120000");
                ui.Click("button12");
                Assert.Contains("6D 00", ui.TakeLog());
            }
        }

        [Fact]
        public void Iso15693SystemInformation()
        {
            using (Ui ui = new Ui())
            {
                ui.ConnectNetwork();
                ui.Tab(2);
                ui.Click("button35");
                Assert.Equal("E004010012345678", ui.Text("comboBox11"));
                Assert.Equal("00", ui.Text("textBox49"));
                ui.Get<ComboBox>("comboBox8").SelectedIndex = 1;
                ui.Click("button35");
                Assert.Equal("00", ui.Text("textBox48"));
                ui.Set("comboBox11", "E004010012345679");
                ui.Click("button35");
                Assert.Equal("", ui.Text("textBox48"));
            }
        }

        [Fact]
        public void ContactSlots()
        {
            using (Ui ui = new Ui())
            {
                ui.ConnectNetwork();
                ui.Tab(1);
                ui.Click("button15");
                // The presence reply frame (address 0, status 0, data 01) says a card sits in slot
                // 0; slot 1 below gets data 00.
                Assert.Contains(Hex(RFID.Api.Frame(0, 0, new byte[] { 1 })), ui.TakeLog());
                ui.Click("button14");
                Assert.Contains("Status: 00 OK", ui.TakeLog());
                ui.Click("button16");
                Assert.Equal("3B 80 80 01 01", ui.Text("textBox35"));
                ui.Set("textBox36", "0084000008");
                ui.Click("button17");
                Assert.Contains("90 00", ui.TakeLog());
                // Nine digits do not make whole bytes, so the hex parser gives null and the
                // handler reports it like an empty field.
                ui.Set("textBox36", "008400000");
                ui.Click("button17");
                Assert.Contains("APDU is null", ui.TakeLog());
                ui.Get<ComboBox>("comboBox5").SelectedIndex = 1;
                ui.Set("textBox35", "");
                ui.Click("button15");
                Assert.Contains(Hex(RFID.Api.Frame(0, 0, new byte[] { 0 })), ui.TakeLog());
                ui.Click("button16");
                Assert.Equal("", ui.Text("textBox35"));
                Assert.Contains("Status: 01 Error", ui.TakeLog());
            }
        }

        /// <summary>
        /// The whole life of the tag, ending with its kill, so it stays one test.
        /// </summary>
        [Fact]
        public void Iso18000P3M3()
        {
            using (Ui ui = new Ui())
            {
                ui.ConnectNetwork();
                ui.Tab(4);
                ui.Click("button56");
                // Activation gives a random 2-byte handle, so only its four hex digits can be
                // checked.
                Assert.Equal(4, ui.Text("textBox68").Length);
                ui.Click("button58");
                // ACK answers with the EPC bank after its 2-byte CRC: PC 3000, then the 12-byte
                // EPC.
                Assert.Equal("3000", ui.Text("textBox71"));
                Assert.Equal("E20034120102030405060708", ui.Text("textBox69"));
                ui.Click("button57");
                Assert.Equal(4, ui.Text("textBox70").Length);

                // Write, block write and block erase all target two words at word address 2 of the
                // bank chosen here; the later lock shows it is the User bank.
                ui.Get<ComboBox>("comboBox12").SelectedIndex = 3;
                ui.Get<ComboBox>("comboBox13").SelectedIndex = 1;
                ui.Set("textBox79", "0002");
                ui.Set("textBox67", "12345678");
                ui.Click("button60");
                ui.Click("button59");
                Assert.Equal("12 34 56 78", ui.Text("textBox72"));
                ui.Set("textBox67", "ABCDEF01");
                ui.Click("button75");
                ui.Click("button59");
                Assert.Equal("AB CD EF 01", ui.Text("textBox72"));
                ui.Click("button66");
                ui.Click("button59");
                Assert.Equal("00 00 00 00", ui.Text("textBox72"));
                // Three bytes, five digits, and five digits for block write are all refused by the
                // window before anything is sent.
                ui.Set("textBox67", "123456");
                ui.Click("button60");
                Assert.Contains("write data lenght is wrong", ui.TakeLog());
                ui.Set("textBox67", "12345");
                ui.Click("button60");
                Assert.Contains("write data lenght is wrong", ui.TakeLog());
                ui.Click("button75");
                Assert.Contains("write data lenght is wrong", ui.TakeLog());

                // Seven digits are refused by the window for both access and kill. Eight zeros are
                // sent, but lock answers 03 because the tag is not yet secured, and access answers
                // 03 because the access password is 55667788.
                ui.Set("textBox73", "0000000");
                ui.Click("button65");
                Assert.Contains("Password is error!", ui.TakeLog());
                ui.Click("button63");
                Assert.Contains("Password or Recommissioning bits is error!", ui.TakeLog());
                ui.Set("textBox73", "00000000");
                ui.Click("button64");
                Assert.Contains("Status: 03 Error", ui.TakeLog());
                ui.Click("button65");
                Assert.Contains("Status: 03 Error", ui.TakeLog());
                ui.Set("textBox73", "55667788");
                ui.Click("button65");
                Assert.Contains("Status: 00 OK", ui.TakeLog());
                ui.Set("comboBox18", "0003");
                ui.Set("comboBox19", "0002");
                ui.Click("button64");
                Assert.Contains("Status: 00 OK", ui.TakeLog());
                // Reactivating drops the secured state, so the write to the User bank is refused
                // with 03.
                ui.Click("button56");
                ui.Set("textBox67", "1111");
                ui.Click("button60");
                Assert.Contains("Status: 03 Error", ui.TakeLog());
                ui.Set("comboBox18", "00");
                ui.Click("button64");
                Assert.Contains("Pmask or Paction is error!", ui.TakeLog());
                ui.Set("comboBox18", "000");
                ui.Click("button64");
                Assert.Contains("Pmask or Paction is error!", ui.TakeLog());

                ui.Set("textBox81", "12");
                ui.Click("button62");
                Assert.Contains("handle data error", ui.TakeLog());
                ui.Set("textBox81", "123");
                ui.Click("button62");
                Assert.Contains("handle data error", ui.TakeLog());
                ui.Set("textBox81", "1234");
                ui.Click("button62");
                Assert.Contains("Status: 00 OK", ui.TakeLog());

                // Access again, since reactivation dropped the secured state and permalocking
                // needs it.
                ui.Click("button65");
                ui.Click("button68");
                Form lockForm = ui.Get<Form>("blockPermaLock");
                lockForm.Controls["textMask"].Text = "8000";
                Ui.Press(lockForm.Controls["buttonSend"]);
                // Writing mask 8000 marks words 0 to 7 of that bank as permalocked and returns no
                // data; the read option below gives the mask back as 80 00.
                Assert.Equal("Status 00: ", lockForm.Controls["textResult"].Text);
                ((ComboBox)lockForm.Controls["comboReadLock"]).SelectedIndex = 1;
                Ui.Press(lockForm.Controls["buttonSend"]);
                Assert.Equal("Status 00: 80 00", lockForm.Controls["textResult"].Text);
                lockForm.Close();

                // The kill password is the first four bytes of the Reserved bank, 11223344, so one
                // digit off answers 03.
                ui.Set("textBox73", "11223345");
                ui.Click("button63");
                Assert.Contains("Status: 03 Error", ui.TakeLog());
                ui.Set("textBox73", "11223344");
                ui.Click("button63");
                Assert.Contains("Status: 00 OK", ui.TakeLog());
                ui.Click("button56");
                Assert.Equal("", ui.Text("textBox68"));
            }
        }

        [Fact]
        public void IclassAndStSr()
        {
            using (Ui ui = new Ui())
            {
                ui.ConnectNetwork();
                ui.Tab(3);
                ui.Click("button71");
                Assert.Equal("51 2C 6A 00 F7 FF 12 E0", ui.Text("textBox84"));
                ui.Click("button74");
                Assert.Equal("3A 21 43 65 87 09 02 D0", ui.Text("textBox87"));
                ui.Get<ComboBox>("comboBox14").SelectedIndex = 5;
                ui.Set("textBox85", "DEADBEEF");
                ui.Click("button73");
                ui.Click("button72");
                Assert.Equal("DE AD BE EF", ui.Text("textBox86"));
                ui.Set("textBox85", "DEAD");
                ui.Click("button73");
                Assert.Contains("write err!", ui.TakeLog());
            }
        }

        [Fact]
        public void AutoScanReportsTheCheckedType()
        {
            using (Ui ui = new Ui())
            {
                ui.ConnectNetwork();
                ui.Tab(3);
                string[] types = { "checkBox8", "checkBox5", "checkBox6" };
                string[] shown = { "ISO14443A", "ISO14443B", "ISO15693" };
                for (int i = 0; i < types.Length; i++)
                {
                    // Only one type is checked at a time; each is unchecked after its scan so the
                    // next result cannot come from an earlier type.
                    ui.Click(types[i]);
                    ui.Click("button53");
                    ui.Pump(() => ui.Text("textBox66").Contains("standard"));
                    ui.Click("button54");
                    Assert.Contains(shown[i] + " standard", ui.TakeLog());
                    ui.Click(types[i]);
                }
                ui.Click("button53");
                // The scan runs with no type checked and logs nothing.
                ui.Pump(() => false);
                ui.Click("button54");
                Assert.Equal("", ui.TakeLog());
                ui.Get<TrackBar>("trackBar1").Value = 1200;
                Assert.Equal(1200, ui.Get<Timer>("timer1").Interval);
                Assert.Equal("1200ms", ui.Text("label104"));
            }
        }

        [Fact]
        public void IpEditorChangeIsSeenInTheNextSearch()
        {
            using (Ui ui = new Ui())
            {
                ui.Click("checkBox4");
                ui.Search();
                ui.Click("button77");
                Form editor = ui.Get<Form>("ipmodify");
                editor.Controls["textSubnet mask"].Text = "255.255.255.0";
                Ui.Press(editor.Controls["buttonSave"]);
                ui.Search();
                Assert.Equal(new byte[] { 255, 255, 255, 0 }, ((RFID.ComboxItemValue)ui.Get<ComboBox>("comboBox20").SelectedItem).Values.SubnetMask);
            }
        }

        /// <summary>
        /// Formats as spaced hex, as the log does, so a whole frame can be found in it.
        /// </summary>
        private static string Hex(byte[] b)
        {
            return RFID.Util.bytesToHexFormatString(b, b.Length);
        }
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;

namespace COMM
{
    partial class FormMain
    {
        private System.ComponentModel.IContainer components = null;

        private MenuStrip menuStrip1;
        private ToolStripMenuItem exitToolStripMenuItem, toolStripMenuItem1, 查看ToolStripMenuItem;
        private TabControl tabControl;
        private Timer timer1, timer2;
        private TrackBar trackBar1;
        private Label label104;
        private CheckBox cbSerial, checkBox1, checkBox3, checkBox4, checkBox5, checkBox6, checkBox8;
        private ComboBox cbPort, cbBaudrate, cbAddress, comboBox5, comboBox6, comboBox8, comboBox11, comboBox12, comboBox13,
            comboBox14, comboBox15, comboBox16, comboBox17, comboBox18, comboBox19, comboBox20;
        private Button btnConnect, button9, button10, button11, button12, button13, button14, button15, button16, button17,
            button35, button36, button50, button51, button52, button53, button54, button55, button56, button57, button58,
            button59, button60, button62, button63, button64, button65, button66, button67, button68, button69,
            button70, button71, button72, button73, button74, button75, button76, button77, button78;
        private TextBox textBox12, textBox26, textBox27, textBox28, textBox29, textBox30, textBox31, textBox32, textBox35,
            textBox36, textBox48, textBox49, textBox50, textBox65, textBox66, textBox67, textBox68, textBox69, textBox70,
            textBox71, textBox72, textBox73, textBox78, textBox79, textBox81, textBox82, textBox83, textBox84, textBox85,
            textBox86, textBox87;

        internal static T Put<T>(T c, Control parent, string name, string text, int x, int y, int width) where T : Control
        {
            c.Name = name;
            c.Text = text;
            c.Location = new Point(x, y);
            c.Width = width;
            parent.Controls.Add(c);
            return c;
        }

        internal static Button Btn(Control parent, string name, string text, int x, int y, EventHandler click)
        {
            Button b = Put(new Button(), parent, name, text, x, y, 85);
            b.Click += click;
            return b;
        }

        internal static TextBox Box(Control parent, string name, int x, int y, int width)
        {
            return Put(new TextBox(), parent, name, "", x, y, width);
        }

        private static TextBox Log(Control parent, string name)
        {
            TextBox t = Put(new TextBox(), parent, name, "", 420, 6, 360);
            t.Multiline = true;
            t.ScrollBars = ScrollBars.Vertical;
            t.Height = 360;
            return t;
        }

        internal static ComboBox Combo(Control parent, string name, int x, int y, int width, bool editable, params object[] items)
        {
            ComboBox c = Put(new ComboBox(), parent, name, "", x, y, width);
            c.DropDownStyle = editable ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
            c.Items.AddRange(items);
            if (items.Length > 0)
                c.SelectedIndex = 0;
            return c;
        }

        internal static void Cap(Control parent, string text, int x, int y)
        {
            Put(new Label { AutoSize = true }, parent, "", text, x, y + 3, 80);
        }

        private static CheckBox Check(Control parent, string name, string text, int x, int y, EventHandler click)
        {
            CheckBox c = Put(new CheckBox { AutoSize = true }, parent, name, text, x, y, 80);
            if (click != null)
                c.Click += click;
            return c;
        }

        private TabPage Page(string text)
        {
            TabPage p = new TabPage(text);
            tabControl.TabPages.Add(p);
            return p;
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            timer1 = new Timer(components);
            timer1.Tick += timer1_Tick;
            timer2 = new Timer(components) { Interval = 100 };
            timer2.Tick += timer2_Tick;
            SuspendLayout();
            Text = "COMM";
            Name = "FormMain";
            ClientSize = new Size(820, 545);

            menuStrip1 = new MenuStrip { Name = "menuStrip1" };
            exitToolStripMenuItem = new ToolStripMenuItem("Exit", null, exitToolStripMenuItem_Click) { Name = "exitToolStripMenuItem" };
            toolStripMenuItem1 = new ToolStripMenuItem("PC/SC", null, toolStripMenuItem1_Click) { Name = "toolStripMenuItem1" };
            查看ToolStripMenuItem = new ToolStripMenuItem("About", null, 查看ToolStripMenuItem_Click) { Name = "查看ToolStripMenuItem" };
            menuStrip1.Items.AddRange(new ToolStripItem[] { new ToolStripMenuItem("File", null, exitToolStripMenuItem),
                toolStripMenuItem1, new ToolStripMenuItem("Help", null, 查看ToolStripMenuItem) });
            MainMenuStrip = menuStrip1;

            cbSerial = Check(this, "cbSerial", "Serial", 10, 30, cbSerial_Click);
            cbSerial.Checked = true;
            checkBox1 = Check(this, "checkBox1", "PC/SC", 80, 30, checkBox1_Click);
            checkBox4 = Check(this, "checkBox4", "Network", 150, 30, checkBox4_Click);
            cbPort = Combo(this, "cbPort", 240, 30, 200, false);
            cbPort.SelectedIndexChanged += cbPort_SelectedIndexChanged;
            cbBaudrate = Combo(this, "cbBaudrate", 450, 30, 80, false, "9600", "19200", "38400", "57600", "115200");
            cbBaudrate.SelectedIndex = 4;
            cbAddress = Combo(this, "cbAddress", 540, 30, 50, false, "00", "01", "02", "03", "04", "05", "06", "07");
            btnConnect = Put(new Button(), this, "btnConnect", "CONNECT", 600, 29, 100);
            btnConnect.Click += btnConnect_Click;
            button76 = Btn(this, "button76", "Search", 10, 60, button76_Click);
            comboBox20 = Combo(this, "comboBox20", 100, 61, 140, false);
            button77 = Btn(this, "button77", "IP edit", 250, 60, button77_Click);
            button78 = Btn(this, "button78", "Connect TCP", 340, 60, button78_Click);
            button76.Enabled = button77.Enabled = false;

            tabControl = Put(new TabControl(), this, "tabControl", "", 5, 95, 810);
            tabControl.Height = 445;
            tabControl.DrawMode = TabDrawMode.OwnerDrawFixed;
            tabControl.DrawItem += tabControl_DrawItem;

            TabPage p = Page("ISO14443B");
            button9 = Btn(p, "button9", "Activate", 10, 10, button9_Click);
            textBox30 = Box(p, "textBox30", 100, 11, 300);
            Cap(p, "Card type", 10, 40);
            textBox31 = Box(p, "textBox31", 100, 41, 100);
            button11 = Btn(p, "button11", "APDU", 10, 70, button11_Click);
            textBox28 = Box(p, "textBox28", 100, 71, 300);
            button12 = Btn(p, "button12", "TPCL", 10, 100, button12_Click);
            textBox27 = Box(p, "textBox27", 100, 101, 300);
            textBox26 = Log(p, "textBox26");
            button10 = Btn(p, "button10", "Clear", 420, 372, button10_Click);

            p = Page("Contact card");
            Cap(p, "Slot", 10, 10);
            comboBox5 = Combo(p, "comboBox5", 100, 10, 100, false, new RFID.ComboxItem("Slot 0", 0), new RFID.ComboxItem("Slot 1", 1),
                new RFID.ComboxItem("Slot 2", 2), new RFID.ComboxItem("Slot 3", 3));
            Cap(p, "Baud rate", 10, 40);
            comboBox6 = Combo(p, "comboBox6", 100, 40, 100, false, new RFID.ComboxItem("9600", 0), new RFID.ComboxItem("19200", 1),
                new RFID.ComboxItem("38400", 2), new RFID.ComboxItem("115200", 3));
            button14 = Btn(p, "button14", "Set baud", 210, 39, button14_Click);
            button15 = Btn(p, "button15", "Presence", 10, 70, button15_Click);
            button16 = Btn(p, "button16", "Power up", 10, 100, button16_Click);
            textBox35 = Box(p, "textBox35", 100, 101, 300);
            button17 = Btn(p, "button17", "APDU", 10, 130, button17_Click);
            textBox36 = Box(p, "textBox36", 100, 131, 300);
            button52 = Btn(p, "button52", "TPCL", 10, 160, button52_Click);
            textBox32 = Box(p, "textBox32", 100, 161, 300);
            textBox29 = Log(p, "textBox29");
            button13 = Btn(p, "button13", "Clear", 420, 372, button13_Click);

            p = Page("ISO15693");
            Cap(p, "Flag", 10, 10);
            comboBox8 = Combo(p, "comboBox8", 100, 10, 100, true, new RFID.ComboxItem("02", 0x02), new RFID.ComboxItem("22", 0x22));
            Cap(p, "UID", 10, 40);
            comboBox11 = Combo(p, "comboBox11", 100, 40, 300, true);
            button35 = Btn(p, "button35", "System info", 10, 70, button35_Click);
            Cap(p, "DSFID lock", 10, 100);
            textBox49 = Box(p, "textBox49", 100, 101, 60);
            Cap(p, "AFI lock", 10, 130);
            textBox48 = Box(p, "textBox48", 100, 131, 60);
            button51 = Btn(p, "button51", "TPCL", 10, 160, button51_Click);
            textBox12 = Box(p, "textBox12", 100, 161, 300);
            textBox50 = Log(p, "textBox50");
            button36 = Btn(p, "button36", "Clear", 420, 372, button36_Click);

            p = Page("Scan / Other");
            checkBox3 = Check(p, "checkBox3", "All", 10, 10, checkBox3_Click);
            checkBox8 = Check(p, "checkBox8", "ISO14443A", 70, 10, null);
            checkBox5 = Check(p, "checkBox5", "ISO14443B", 170, 10, null);
            checkBox6 = Check(p, "checkBox6", "ISO15693", 270, 10, null);
            trackBar1 = Put(new TrackBar { Minimum = 100, Maximum = 2000, SmallChange = 100, LargeChange = 100, TickFrequency = 100 }, p, "trackBar1", "", 10, 40, 300);
            trackBar1.ValueChanged += trackBar1_ValueChanged;
            label104 = Put(new Label { AutoSize = true }, p, "label104", "", 320, 45, 80);
            trackBar1.Value = 500;
            button53 = Btn(p, "button53", "Start scan", 10, 90, button53_Click);
            button54 = Btn(p, "button54", "Stop scan", 100, 90, button54_Click);
            button54.Enabled = false;
            button69 = Btn(p, "button69", "FW version", 10, 130, button69_Click);
            textBox82 = Box(p, "textBox82", 100, 131, 300);
            button70 = Btn(p, "button70", "HW version", 10, 160, button70_Click);
            textBox83 = Box(p, "textBox83", 100, 161, 300);
            button71 = Btn(p, "button71", "iClass UID", 10, 190, button71_Click);
            textBox84 = Box(p, "textBox84", 100, 191, 300);
            button74 = Btn(p, "button74", "SR active", 10, 220, button74_Click);
            textBox87 = Box(p, "textBox87", 100, 221, 300);
            Cap(p, "SR block", 10, 250);
            comboBox14 = Combo(p, "comboBox14", 100, 250, 60, false, "00", "01", "02", "03", "04", "05", "06", "07", "08", "09", "0A", "0B", "0C", "0D", "0E", "0F");
            button72 = Btn(p, "button72", "SR read", 10, 280, button72_Click);
            textBox86 = Box(p, "textBox86", 100, 281, 300);
            button73 = Btn(p, "button73", "SR write", 10, 310, button73_Click);
            textBox85 = Box(p, "textBox85", 100, 311, 300);
            button50 = Btn(p, "button50", "TPCL", 10, 340, button50_Click);
            textBox65 = Box(p, "textBox65", 100, 341, 300);
            textBox66 = Log(p, "textBox66");
            button55 = Btn(p, "button55", "Clear", 420, 372, button55_Click);

            p = Page("ISO18000-3M3");
            button56 = Btn(p, "button56", "Activate", 10, 10, button56_Click);
            textBox68 = Box(p, "textBox68", 100, 11, 300);
            button58 = Btn(p, "button58", "ACK", 10, 40, button58_Click);
            textBox71 = Box(p, "textBox71", 100, 41, 60);
            textBox69 = Box(p, "textBox69", 170, 41, 230);
            button57 = Btn(p, "button57", "ReqRN", 10, 70, button57_Click);
            textBox70 = Box(p, "textBox70", 100, 71, 60);
            Cap(p, "Memory", 10, 100);
            comboBox12 = Combo(p, "comboBox12", 100, 100, 90, false, "Reserved", "EPC", "TID", "User");
            textBox79 = Box(p, "textBox79", 200, 101, 60);
            textBox79.Text = "0000";
            comboBox13 = Combo(p, "comboBox13", 270, 100, 70, false, "0001", "0002", "0004", "0008");
            button59 = Btn(p, "button59", "Read", 10, 130, button59_Click);
            textBox72 = Box(p, "textBox72", 100, 131, 300);
            button60 = Btn(p, "button60", "Write", 10, 160, button60_Click);
            textBox67 = Box(p, "textBox67", 100, 161, 300);
            comboBox16 = Combo(p, "comboBox16", 100, 190, 90, false, "Plain", "Secured");
            button75 = Btn(p, "button75", "Block write", 200, 189, button75_Click);
            button66 = Btn(p, "button66", "Block erase", 290, 189, button66_Click);
            Cap(p, "Password", 10, 220);
            textBox73 = Box(p, "textBox73", 100, 221, 90);
            button65 = Btn(p, "button65", "Access", 200, 219, button65_Click);
            button68 = Btn(p, "button68", "PermaLock", 290, 219, button68_Click);
            button63 = Btn(p, "button63", "Kill", 10, 250, button63_Click);
            comboBox15 = Combo(p, "comboBox15", 100, 250, 90, false, "Plain", "Secured");
            comboBox17 = Combo(p, "comboBox17", 200, 250, 50, false, "00", "01", "02", "03", "04", "05", "06", "07");
            button64 = Btn(p, "button64", "Lock", 10, 280, button64_Click);
            comboBox18 = Combo(p, "comboBox18", 100, 280, 90, true, "0000", "0003", "000C", "0030", "00C0", "0300", "03FF");
            comboBox19 = Combo(p, "comboBox19", 200, 280, 90, true, "0000", "0001", "0002", "0003", "000A", "00AA", "02AA");
            button62 = Btn(p, "button62", "Set handle", 10, 310, button62_Click);
            textBox81 = Box(p, "textBox81", 100, 311, 90);
            textBox78 = Log(p, "textBox78");
            button67 = Btn(p, "button67", "Clear", 420, 372, button67_Click);

            Controls.Add(menuStrip1);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}

using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using COMM;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace COMMTests
{
    /// <summary>
    /// The real FormMain, shown, driven through the handlers its controls are wired to.
    /// </summary>
    public class Ui : IDisposable
    {
        public readonly FormMain Form = new FormMain();

        public Ui()
        {
            Form.Show();
        }

        public T Get<T>(string name)
        {
            return (T)typeof(FormMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        /// <summary>
        /// Clicks a button, check box or menu item as a user would: OnClick raises the wired handler.
        /// </summary>
        public void Click(string name)
        {
            Press(Get<object>(name));
        }

        public static void Press(object c)
        {
            c.GetType().GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty });
        }

        public void Call(string handler)
        {
            typeof(FormMain).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { null, EventArgs.Empty });
        }

        public void Set(string name, string text)
        {
            Get<Control>(name).Text = text;
        }

        public string Text(string name)
        {
            return Get<Control>(name).Text;
        }

        public void Tab(int index)
        {
            Get<TabControl>("tabControl").SelectedIndex = index;
        }

        /// <summary>
        /// Clears the selected tab's log (the same box callBack writes to) and returns what was in it.
        /// </summary>
        public string TakeLog()
        {
            string log = null;
            foreach (Control c in Get<TabControl>("tabControl").SelectedTab.Controls)
                if (c is TextBox && ((TextBox)c).Multiline)
                {
                    log = c.Text;
                    c.Text = "";
                }
            return log;
        }

        /// <summary>
        /// Lets the form's timers run until the condition holds (or 5 s pass).
        /// </summary>
        public void Pump(Func<bool> until)
        {
            for (DateTime end = DateTime.Now.AddSeconds(5); !until() && DateTime.Now < end; Thread.Sleep(20))
                Application.DoEvents();
        }

        /// <summary>
        /// Network mode: search (button76, timer2), then Connect TCP (button78).
        /// </summary>
        public void ConnectNetwork()
        {
            Click("checkBox4");
            Search();
            Click("button78");
            Assert.Equal("DISCONNECT", Text("btnConnect"));
        }

        public void Search()
        {
            Click("button76");
            Pump(() => !Get<System.Windows.Forms.Timer>("timer2").Enabled);
            Assert.Equal("127.0.0.1", Text("comboBox20"));
        }

        public void Dispose()
        {
            if (Text("btnConnect") != "CONNECT")
                Click("btnConnect");
            Form.Dispose();
        }
    }
}

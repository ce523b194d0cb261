/*
 * Builds a small About window with FormMain's helpers, showing a description and the running
 * assembly's version; OK is also the AcceptButton, so Enter closes it too.
 */
using System.Windows.Forms;

namespace COMM
{
    /// <summary>
    /// The program's name and version.
    /// </summary>
    public class AboutBox : Form
    {
        public AboutBox()
        {
            Text = "About COMM";
            ClientSize = new System.Drawing.Size(300, 90);
            FormMain.Cap(this, "COMM, 13.56 MHz RFID reader test tool", 10, 10);
            FormMain.Cap(this, "Version " + GetType().Assembly.GetName().Version, 10, 30);
            AcceptButton = FormMain.Btn(this, "buttonOK", "OK", 205, 55, (s, e) => Close());
        }
    }
}

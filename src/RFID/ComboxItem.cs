namespace RFID
{
    /// <summary>
    /// A combo box entry that shows Text and carries a byte value.
    /// </summary>
    public class ComboxItem
    {
        public string Text;
        public byte Values;

        public ComboxItem(string text, byte values)
        {
            Text = text;
            Values = values;
        }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// A combo box entry that shows Text and carries the configuration of a found device.
    /// </summary>
    public class ComboxItemValue
    {
        public string Text;
        public SEC.CFGBody Values;

        public ComboxItemValue(string text, SEC.CFGBody values)
        {
            Text = text;
            Values = values;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}

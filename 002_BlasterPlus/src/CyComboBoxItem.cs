namespace BlasterPlus
{
    /// <summary>
    /// One choice of a CyDropDownComboBox: the text that its list shows, and the value, written in
    /// the box's entry type, that DataValue parses.
    /// </summary>
    public class CyComboBoxItem
    {
        private string m_text;
        private string m_value;

        public CyComboBoxItem(string text, string value)
        {
            m_text = text;
            m_value = value;
        }

        public string Text
        {
            get { return m_text; }
        }

        public string Value
        {
            get { return m_value; }
        }

        public override string ToString()
        {
            return m_text;
        }
    }
}

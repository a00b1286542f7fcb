/*
 * A drop-down list that draws its own items, filters keystrokes by an entry type and a length, and
 * exposes the selected item's value as an integer. Only the public constructor runs Initialize,
 * which sets the list style, owner drawing, width and padding and attaches the key and selection
 * handlers; the protected constructors leave those unset. DataValue parses the selected
 * CyComboBoxItem's Value text as binary, decimal or hexadecimal according to DataEntryType, and
 * its setter formats an integer the same way into SelectedValue. Each selection change raises
 * DataValueChanged, whose handlers are kept in the private DataValueChangedEvent.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Linq;

namespace BlasterPlus
{
    /// <summary>
    /// CyDropDownComboBox
    /// </summary>
    public class CyDropDownComboBox : ComboBox, CyIValueReflector
    {
        /// <summary>
        /// Created by InitializeComponent and released in Dispose when disposing is true.
        /// </summary>
        private IContainer components;

        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose, not on the finalizer
            // path where disposing is false.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        protected CyDropDownComboBox()
        {
            // Builds only the component container: Length stays 0, DataEntryType stays Binary (the
            // enum's first member), and no key filtering or change notification is attached.
            InitializeComponent();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="container"></param>
        protected CyDropDownComboBox(IContainer container)
        {
            // Registering with the container lets the container dispose this control when it is
            // itself disposed; a null container throws here before any setup.
            container.Add(this);

            InitializeComponent();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CyDropDownComboBox(int length, EntryType entryType)
        {
            InitializeComponent();
            // This is the only constructor that applies the entry settings and attaches the
            // handlers.
            Initialize(length, entryType);
        }

        /// <summary>
        /// Method for initializing the structural members.
        /// </summary>
        private void Initialize(int length, EntryType entryType)
        {
            // DropDownList forbids free typing, so Text is the text of the selected item, and that
            // is what the length test in the key handler measures.
            this.DropDownStyle = ComboBoxStyle.DropDownList;
            // With owner drawing on, the list relies on OnDrawItem below to paint every item.
            this.DrawMode = DrawMode.OwnerDrawVariable;
            this.Length = length;
            this.DataEntryType = entryType;
            this.Width = 50;
            this.Margin = new Padding(0);
            this.Padding = new Padding(0);
            // Handlers are attached only here, and Initialize runs once per instance, so each
            // handler fires once per event.
            this.KeyDown += new KeyEventHandler(CyDropDownComboBox_KeyDown);
            this.KeyPress += new KeyPressEventHandler(CyDropDownComboBox_KeyPress);
            this.SelectedIndexChanged += new EventHandler(CyDropDownComboBox_SelectedIndexChanged);
        }

        /// <summary>
        /// Tells DataValueChanged's subscribers of each new selection.
        /// </summary>
        private void CyDropDownComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The private event is null while no handler is subscribed, hence the check before
            // raising it.
            if (DataValueChangedEvent != null)
            {
                DataValueChangedEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Custom drawing method.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            // This compares for equality, so the focus rectangle appears only when Focus is the
            // sole state flag, not when it is combined with Selected or another flag.
            if (e.State == DrawItemState.Focus)
            {
                e.DrawFocusRectangle();
            }

            int index = e.Index;

            // Index is -1 when there is no item to paint, such as an empty selection box; the
            // background is already drawn, so returning leaves a blank cell.
            if (index < 0 || index >= this.Items.Count)
            {
                return;
            }

            object o = this.Items[index];
            // A null entry shows as the text (null) instead of throwing on ToString.
            string s = (o == null) ? "(null)" : o.ToString();

            using (SolidBrush brush = new SolidBrush(e.ForeColor))
            {
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
                // Text is drawn from the top-left corner of the item bounds in the event's fore
                // color, which is the highlight text color for a selected item.
                e.Graphics.DrawString(s, e.Font, brush, e.Bounds.Location);
            }
        }

        /// <summary>
        /// Updates the colors when the enabled state is changed.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);

            // The base call runs first, so Enabled already holds the new state: disabled shows
            // gray text on the control color, and enabled restores the window colors.
            if (!this.Enabled)
            {
                this.ForeColor = SystemColors.GrayText;
                this.BackColor = SystemColors.Control;
            }
            else
            {
                this.ForeColor = SystemColors.ControlText;
                this.BackColor = SystemColors.Window;
            }
        }

        /// <summary>
        /// Gets or sets DataEntryType of CyDropDownComboBox.
        /// </summary>
        public EntryType DataEntryType
        {
            get
            {
                return m_entryType;
            }
            set
            {
                m_entryType = value;
            }
        }

        /// <summary>
        /// Gets or sets Length of CyDropDownComboBox.
        /// </summary>
        public int Length
        {
            get
            {
                return m_length;
            }
            set
            {
                m_length = value;
            }
        }

        /// <summary>
        /// Local member variable for data entry type.
        /// </summary>
        private EntryType m_entryType;

        /// <summary>
        /// Local member variable for length.
        /// </summary>
        private int m_length;

        private void CyDropDownComboBox_KeyPress(Object sender, KeyPressEventArgs e)
        {
            // Every character that reaches KeyPress is passed on in upper case.
            e.KeyChar = Char.ToUpper(e.KeyChar);
        }

        private void CyDropDownComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Paging, arrow, Home and End keys return before Handled is set, so they keep moving
            // the selection as usual.
            if (e.KeyCode == Keys.Prior || e.KeyCode == Keys.Next || e.KeyCode == Keys.Up ||
                e.KeyCode == Keys.Down || e.KeyCode == Keys.Home || e.KeyCode == Keys.End)
            {
                return;
            }

            // Every other key is marked handled; whether its character still reaches KeyPress
            // depends on the SuppressKeyPress value set below.
            e.Handled = true;
            // keyLength is the most characters allowed; Decimal gets one extra, so Length 3 allows
            // up to 4 digits.
            int keyLength = m_length;

            if (this.DataEntryType == EntryType.Decimal)
            {
                keyLength = m_length + 1;
            }

            // KeyValue holds key codes, so letters come in as A-Z whatever the case; in the range
            // NumPad1-F11, NumPad1-NumPad9 are number-pad digits 1-9, which count as the digits
            // they type.
            if ((((e.KeyValue >= (int)Keys.D0) && (e.KeyValue <= (int)Keys.D9)) ||
                 ((e.KeyValue >= (int)Keys.A) && (e.KeyValue <= (int)Keys.Z)) ||
                 ((e.KeyValue >= (int)Keys.NumPad1) && (e.KeyValue <= (int)Keys.F11))))
            {
                
                // Once Text already holds keyLength characters, any further digit or letter is
                // swallowed; with Length 2 in HexaDecimal mode, a selected item showing 1F blocks
                // a third key.
                if (this.Text.Length >= keyLength)
                {
                    e.SuppressKeyPress = true;
                    return;
                }

                //Sequence to do the data entry validation based upon entry type is applied     
                if (DataEntryType == EntryType.Binary)
                {
                    // Binary accepts the top-row 0 and 1 keys and NumPad1; every other digit or
                    // letter is suppressed.
                    if ((e.KeyValue == (int)Keys.D0) || (e.KeyValue == (int)Keys.D1) || (e.KeyCode == Keys.NumPad1))
                    {
                        e.SuppressKeyPress = false;
                    }
                    else
                    {
                        e.SuppressKeyPress = true;
                    }
                }

                if (DataEntryType == EntryType.Decimal)
                {
                    string strTemp = "0123456789";
                    // The cast works because the D0-D9 key codes equal the character codes of 0-9;
                    // letter codes (65-90) never match, so letters are suppressed.
                    if (strTemp.Contains((char)e.KeyValue) || ((e.KeyCode >= Keys.NumPad0) && (e.KeyCode <= Keys.NumPad9)))
                    {
                        e.SuppressKeyPress = false;
                    }
                    else
                    {
                        e.SuppressKeyPress = true;
                    }
                }

                if (DataEntryType == EntryType.HexaDecimal)
                {
                    // Uppercase A-F key codes (65-70) match the string; the lowercase letters
                    // share codes 97-102 with NumPad1-NumPad6, which the number-pad test accepts
                    // anyway.
                    string strTemp = "0123456789ABCDEFabcdef";
                    if (strTemp.Contains((char)e.KeyValue) || ((e.KeyCode >= Keys.NumPad0) && (e.KeyCode <= Keys.NumPad9)))
                    {
                        e.SuppressKeyPress = false;
                    }
                    else
                    {
                        e.SuppressKeyPress = true;
                    }
                }
            }
        }

        /// <summary>
        /// Event handler
        /// </summary>
        /// <param name="e"></param>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // The selection runs from 0 to the text's length, so the whole displayed value is
            // highlighted when focus arrives.
            this.SelectionStart = 0;
            this.SelectionLength = this.Text.Length;
        }

        /// <summary>
        /// Enumerator for entry type.
        /// </summary>
        public enum EntryType { Binary, Decimal, HexaDecimal }

        /// <summary>
        /// Event handler.
        /// </summary>
        private event EventHandler DataValueChangedEvent;

        /// <summary>
        /// Gets or sets DataValue of CyDropDownComboBox.
        /// </summary>
        public Int32 DataValue
        {
            get
            {
                // No selection, or an item of another type, leaves s empty, which yields 0.
                CyComboBoxItem item = this.SelectedItem as CyComboBoxItem;
                string s = string.Empty;
                if (item != null)
                {
                    s = item.Value;
                }
                if (s.Length > 0)
                {
                    // Value is parsed by entry type: Binary 101 gives 5, Decimal 42 gives 42, and
                    // HexaDecimal 1F gives 31; text that does not parse throws from the conversion
                    // call.
                    if (m_entryType == EntryType.Binary)
                        return Convert.ToInt32(s, 2);
                    if (m_entryType == EntryType.Decimal)
                        return Int32.Parse(s);
                    if (m_entryType == EntryType.HexaDecimal)
                        return Int32.Parse(s, System.Globalization.NumberStyles.HexNumber);
                }
                return 0;
            }
            set
            {
                // Formatting mirrors the getter: Binary 5 becomes 101 with no leading zeros,
                // Decimal 31 becomes 31, and HexaDecimal pads uppercase digits to Length, so 31
                // with Length 4 becomes 001F.
                if (m_entryType == EntryType.Binary)
                {
                    this.SelectedValue = Convert.ToString(value, 2);
                    return;
                }
                if (m_entryType == EntryType.Decimal)
                {
                    this.SelectedValue = value.ToString();
                    return;
                }
                if (m_entryType == EntryType.HexaDecimal)
                {
                    this.SelectedValue = value.ToString("X" + m_length.ToString());
                    return;
                }
            }
        }

        /// <summary>
        /// Event
        /// </summary>
        public event EventHandler DataValueChanged
        {
            add
            {
                // Subscriptions are forwarded to the private event, which the selection-change
                // handler raises.
                DataValueChangedEvent += value;
            }
            remove
            {
                DataValueChangedEvent -= value;
            }
        }
    }
}

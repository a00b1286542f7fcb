/*
 * Provides a masked text box for entering one number as binary, decimal, BCD or hexadecimal, with
 * a one-character literal prefix followed by a fixed count of digit positions. Key filtering in
 * KeyDown and upper-casing in KeyPress limit what reaches the mask, and TextChanged clamps the
 * parsed value to an optional maximum and raises DataValueChanged. DataValue turns between the
 * integer and the text in both directions, so every value flows through the Text property. One
 * static button and choice list are shared by all instances and are moved onto whichever box gains
 * focus with suggestions enabled.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;

namespace BlasterPlus
{
    /// <summary>
    /// Each instance keeps its own entry type, digit count, limit and last reported value. The
    /// suggestion button, choice list and selected box are static and so are shared by every
    /// instance.
    /// </summary>
    public class CyMaskedEditBox : MaskedTextBox, CyIValueReflector
    {
        public enum EntryType { Binary, Decimal, HexaDecimal, BCD};

        private EntryType m_entryType;
        private int m_length;
        private static Button m_suggestValues;
        private static CySettingOptions m_choiceList;
        private static CyMaskedEditBox m_selectedItem;
        private bool m_enableSuggestValues;
        /// <summary>
        /// Upper limit applied in TextChanged; -1 turns the limit off.
        /// </summary>
        private int m_maxvalue;
        /// <summary>
        /// Value recorded in KeyDown before a keystroke, compared in TextChanged to decide whether
        /// DataValueChanged is raised.
        /// </summary>
        private int m_prevval;

        /// <summary>
        /// Builds the shared suggestion button and choice list once for all instances. Both start
        /// hidden and are added to a form only when a box first needs them.
        /// </summary>
        static CyMaskedEditBox()
        {
            m_suggestValues = new Button();
            m_suggestValues.Image = global::BlasterPlus.Properties.Resources.popout;
            m_suggestValues.Width = 15;
            m_suggestValues.Height = 15;
            m_suggestValues.Visible = false;
            m_suggestValues.Margin = new Padding(0);
            m_suggestValues.Padding = new Padding(0);
            m_suggestValues.Click += new EventHandler(m_suggestValues_Click);
            m_suggestValues.BackColor = Color.Transparent;
            m_suggestValues.LostFocus += new EventHandler(m_suggestValues_LostFocus);


            m_choiceList = new CySettingOptions();
            m_choiceList.Visible = false;

        }

        /// <summary>
        /// A blank or all-white-space bits string leaves the box unlimited (-1). Otherwise the
        /// limit comes from CyCommonLib.MaxValue.
        /// </summary>
        public CyMaskedEditBox(int length, string bits, EntryType entryType)
        {
            Initialize(length, entryType);
            m_enableSuggestValues = false;
            if (bits.Trim().Length == 0)
            {
                m_maxvalue = -1;
                return;
            }
            m_maxvalue = CyCommonLib.MaxValue(bits);
        }

        /// <summary>
        /// Initialize runs SetMask, so the mask supplied by the provider is replaced by the one
        /// built from length and entry type.
        /// </summary>
        public CyMaskedEditBox(int length, EntryType entryType, MaskedTextProvider maskedTextProvider)
            : base(maskedTextProvider)
        {
            Initialize(length, entryType);
            m_enableSuggestValues = false;
            m_maxvalue = -1;
        }

        /// <summary>
        /// The mask passed to the base is overwritten by SetMask inside Initialize.
        /// </summary>
        public CyMaskedEditBox(int length, EntryType entryType, string mask)
            : base(mask)
        {
            Initialize(length, entryType);
            m_enableSuggestValues = false;
            m_maxvalue = -1;
        }

        public CyMaskedEditBox()
        {
            Initialize(2, EntryType.HexaDecimal);
            m_maxvalue = CyCommonLib.MaxValue("8:0");
            m_enableSuggestValues = false;
        }

        public EntryType DataEntryType
        {
            get
            {
                return m_entryType;
            }
            set
            {
                m_entryType = value;
                SetMask();
            }

        }

        public int Length
        {
            get
            {
                return m_length;
            }
            set
            {
                m_length = value;
                SetMask();
            }
        }

        /// <summary>
        /// The prefix letter is not a MaskedTextBox mask element, so it shows as a literal at
        /// position 0. It is followed by m_length required positions: 'A' (alphanumeric) for hex,
        /// '0' (digit) otherwise. For example, hex with length 2 gives "xAA" and decimal with
        /// length 3 gives "d000".
        /// </summary>
        void SetMask()
        {
            if (m_entryType == EntryType.HexaDecimal)
            {
                this.Mask = "x" + new string('A', m_length);
            }
            if ((m_entryType == EntryType.Decimal) || (m_entryType == EntryType.BCD))
            {
                this.Mask = "d" + new string('0', m_length);
            }
            if (m_entryType == EntryType.Binary)
            {
                this.Mask = "b" + new string('0', m_length);
            }
        }

        /// <summary>
        /// Setting Length and then DataEntryType calls SetMask twice. The second call, made with
        /// the real entry type, sets the final mask.
        /// </summary>
        private void Initialize(int length, EntryType entryType)
        {
            // Mono's Text, read while TextChanged runs, still holds the prompt character of each
            // empty position; blanks there parse as trailing white space in DataValue.
            this.PromptChar = ' ';
            this.Length = length;
            this.DataEntryType = entryType;
            this.Width = 50;
            this.Height = 15;
            this.BorderStyle = BorderStyle.Fixed3D;
            this.Margin = new Padding(0);
            this.Padding = new Padding(0);
            SkipLiterals = false;
            AsciiOnly = false;
            this.KeyDown += new KeyEventHandler(CyMaskedEditBox_KeyDown);
            this.KeyPress += new KeyPressEventHandler(CyMaskedEditBox_KeyPress);
            // TextChanged does the clamping and change notification. KeyDown has to run before it
            // so that m_prevval holds the value as it was before the edit.
            this.TextChanged += new EventHandler(CyMaskedEditBox_TextChanged);
            this.BeepOnError = true;
            this.HidePromptOnLeave = true;

        }

        void CyMaskedEditBox_TextChanged(object sender, EventArgs e)
        {
            // Writing DataValue rewrites Text, which raises TextChanged again; that nested pass
            // then sees a value that is no longer above the limit.
            if ((this.DataValue > m_maxvalue) && (m_maxvalue != -1))
            {
                this.DataValue = m_maxvalue;
            }
            // A value that differs from the one recorded before the keystroke is told once, by
            // whichever pass sees it first.
            if (this.DataValue != m_prevval)
            {
                m_prevval = this.DataValue;
                if (DataValueChangedEvent != null)
                {
                    DataValueChangedEvent(this, EventArgs.Empty);
                }
            }
        }

        void PrefixDataType()
        {
            Graphics g = this.CreateGraphics();

            this.ClientSize = new Size(this.ClientSize.Width, this.ClientSize.Height);
            
            g.Dispose();
        }

        /// <summary>
        /// Upper-casing lets hex letters typed in lower case still fill the 'A' mask positions as
        /// A–F.
        /// </summary>
        void CyMaskedEditBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.KeyChar = Char.ToUpper(e.KeyChar);
        }

        void CyMaskedEditBox_KeyDown(object sender, KeyEventArgs e)
        {
            // The value is recorded before the keystroke is applied. Alphanumeric key codes are
            // filtered per entry type, number-pad digits counting as digits, while other keys such
            // as Back and the arrows pass through untouched.
            m_prevval = DataValue;
            if (((e.KeyValue >= (int)Keys.D0) && (e.KeyValue <= (int)Keys.D9))
                || ((e.KeyValue >= (int)Keys.A) && (e.KeyValue <= (int)Keys.Z))
                || ((e.KeyValue > (int)Keys.NumPad1) && (e.KeyValue <= (int)Keys.F11))
                )
            {
                if (DataEntryType == EntryType.Binary)
                {
                    // The D0 and D1 key codes equal the character codes of '0' and '1', so only
                    // the top-row 0 and 1 keys pass for binary.
                    if ((e.KeyValue == '0') || (e.KeyValue == '1'))
                        e.SuppressKeyPress = false;
                    else
                        e.SuppressKeyPress = true;
                }
                if ((DataEntryType == EntryType.Decimal) || (DataEntryType == EntryType.BCD))
                {
                    string numString = "0123456789";
                    // Keys.D0–D9 share their codes with the characters '0'–'9', so the Contains
                    // test matches top-row digit keys.
                    if (numString.Contains((char)e.KeyValue) || ((e.KeyCode >= Keys.NumPad0) && (e.KeyCode <= Keys.NumPad9)))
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
                    string hexaString = "0123456789ABCDEFabcdef";
                    // Keys.A–F share their codes with 'A'–'F', so those letter keys pass here
                    // along with digits.
                    if (hexaString.Contains((char)e.KeyValue) || ((e.KeyCode >= Keys.NumPad0) && (e.KeyCode <= Keys.NumPad9)))
                    {
                        e.SuppressKeyPress = false;
                        return;
                    }
                    else
                    {
                        e.SuppressKeyPress = true;
                    }
                }
            }

        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            if (this.Enabled)
            {
                // Position 0 holds the literal prefix, so the selection starts at the first digit.
                this.SelectionStart = 1;
                this.SelectionLength = this.Text.Length;

            }
            if (m_enableSuggestValues)
            {
                // A list left open by an earlier box is closed, and the button image reset, before
                // the button moves to this box.
                if (m_choiceList.Visible)
                {
                    m_suggestValues.Image = global::BlasterPlus.Properties.Resources.popout;
                    m_choiceList.Visible = false;
                }

                // The position is taken from the parent's offset and this box's client size,
                // mapped to the screen and then into the form's client space. The shared button is
                // added to the form the first time only.
                Point p = this.PointToScreen(new Point(this.Parent.Left + this.ClientRectangle.Width - 6, this.Parent.Top - this.ClientRectangle.Height - 6));
                Point p1 = this.FindForm().PointToClient(p);
                if (!this.FindForm().Controls.Contains(m_suggestValues))
                {
                    this.FindForm().Controls.Add(m_suggestValues);
                }
                m_suggestValues.Top = p1.Y;
                m_suggestValues.Left = p1.X;
                this.Select(0, m_length);
                m_suggestValues.Visible = true;
                m_suggestValues.BringToFront();
                // Records which box the shared button belongs to, so the click handler knows which
                // form should hold the choice list.
                m_selectedItem = this;

            }

        }

        /// <summary>
        /// The button stays visible when focus moved onto the button itself; otherwise a click on
        /// it could never reach the click handler.
        /// </summary>
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            this.Select(0, m_length);
            if (!m_suggestValues.Focused)
            {
                m_suggestValues.Visible = false;                
            }
        }

        /// <summary>
        /// Toggles the shared list. An open list is hidden and the button shows the popout image. A
        /// closed list is shown below the button with the popin image, after being added to the
        /// selected box's form if it is not already there.
        /// </summary>
        static void m_suggestValues_Click(object sender, EventArgs e)
        {
            if (m_choiceList.Visible)
            {
                m_suggestValues.Image = global::BlasterPlus.Properties.Resources.popout;
                m_choiceList.Visible = false;
                return;
            }
            else
            {
                m_suggestValues.Image = global::BlasterPlus.Properties.Resources.popin;
                m_choiceList.Visible = true;
            }
            if( ! m_selectedItem.FindForm().Controls.Contains(m_choiceList))
            {
                m_selectedItem.FindForm().Controls.Add(m_choiceList);
            }
            m_choiceList.Top = m_suggestValues.Bottom;
            m_choiceList.Left = m_suggestValues.Left;
            m_choiceList.Visible = true;
            m_choiceList.BringToFront();

        }

        /// <summary>
        /// Hides the button and list unless focus moved into the list, so that choosing an item
        /// does not close the list first.
        /// </summary>
        static void m_suggestValues_LostFocus(object sender, EventArgs e)
        {
            if (!m_choiceList.Focused)
            {
                m_suggestValues.Image = global::BlasterPlus.Properties.Resources.popout;
                m_suggestValues.Visible = false;
                m_choiceList.Visible = false;
            }
        }

        /// <summary>
        /// Shrinks the font by 10% per pass until the measured text fits both the width and the
        /// height, for example 10pt, then 9pt, then 8.1pt. Each replaced font is disposed,
        /// including the one passed in, so the caller must use only the returned font.
        /// </summary>
        Font FindBestFitFont(Graphics g, string text, Font font, Size proposedSize)
        {
            for(;;)
            {
                SizeF size = g.MeasureString(text, font);
                if (size.Height <= proposedSize.Height &&
                    size.Width <= proposedSize.Width)
                    return font;
                Font oldFont = font;
                font = new Font(font.Name, (float)(font.Size * .9), font.Style);
                oldFont.Dispose();
            }
        }

        /// <summary>
        /// Raised only from TextChanged; outside code subscribes through the public
        /// DataValueChanged accessors.
        /// </summary>
        private event EventHandler DataValueChangedEvent;
        public int DataValue
        {
            get
            {
                // Text includes the prefix character, so a length of 1 or less means no digits and
                // gives 0. BCD digits are parsed as hex, so the BCD text "42" reads as 0x42 = 66.
                // Blank digit positions are skipped, so "1 3" reads as 13.
                if (this.Text.Trim().Length >1)
                {
                    string digits = this.Text.Substring(1).Replace(" ", "");
                    if (m_entryType == EntryType.Binary)
                    {
                        // Throws FormatException on any character that is not a digit of the
                        // chosen base.
                        return Convert.ToInt32(digits, 2);
                    }
                    if (m_entryType == EntryType.Decimal)
                    {
                        return Int32.Parse(digits);
                    }
                    if (m_entryType == EntryType.HexaDecimal)
                    {
                        return Int32.Parse(digits, System.Globalization.NumberStyles.HexNumber);
                    }
                    if(m_entryType == EntryType.BCD)
                    {
                        return Int32.Parse(digits, System.Globalization.NumberStyles.HexNumber);
                    }
                }
                return 0;
            }

            set
            {
                // With no digits in Text the current value counts as -1, so any non-negative value
                // is written.
                int currentVal = -1;
                if (this.Text.Length > 1)
                {
                    currentVal = DataValue;
                }

                if (currentVal != value)
                {
                    if (m_entryType == EntryType.Binary)
                    {
                        this.Text = Convert.ToString(value, 2);
                    }
                    if (m_entryType == EntryType.Decimal)
                    {
                        this.Text = value.ToString();
                    }
                    if (m_entryType == EntryType.HexaDecimal)
                    {
                        // BCD is formatted like hex, so its digits read back through the hex parse
                        // in the getter; for example, 10 with length 2 is written "0A".
                        this.Text = value.ToString("X" + m_length.ToString());
                    }
                    if (m_entryType == EntryType.BCD)
                    {
                        this.Text = value.ToString("X" + m_length.ToString());
                    }
                }
                
            }

        }


        /// <summary>
        /// Forwards subscriptions to the private event, so only this class can raise it.
        /// </summary>
        public event EventHandler DataValueChanged
        {
            add
            {
                DataValueChangedEvent += value;
            }

            remove
            {
                DataValueChangedEvent -= value;
            }

        }

    }
}

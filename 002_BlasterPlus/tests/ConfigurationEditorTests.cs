/*
 * Checks the editors that hold configuration values. Masked edit boxes turn typed text into a
 * number by their entry type and hold it within a bit field. Drop-down boxes map a number to one
 * of their bound items. The main window packs its editors' values into a configuration image.
 */
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace BlasterPlus.Tests
{
    /// <summary>
    /// The rules of the configuration editors: their limits and entry types, and the value that
    /// each kind gives.
    /// </summary>
    public class ConfigurationEditorTests
    {
        [Fact]
        public void EditBoxesReadTheirEntryTypeAndHoldValuesAtTheFieldsLimit()
        {
            // Four digits over the 16-bit field 15:0. Setting 0xAB fills the text to four hex
            // digits behind an x, and the value reads back unchanged.
            CyMaskedEditBox hex = new CyMaskedEditBox(4, "15:0", CyMaskedEditBox.EntryType.HexaDecimal);
            hex.DataValue = 0xAB;
            Assert.Equal("x00AB", hex.Text);
            Assert.Equal(0xAB, hex.DataValue);

            CyMaskedEditBox bcd = new CyMaskedEditBox(4, "15:0", CyMaskedEditBox.EntryType.BCD);
            // In BCD each typed digit is one nibble, so the digits 0, 1, 4, 2 read as 0x0142.
            bcd.Text = "0142";
            Assert.Equal(0x142, bcd.DataValue);

            // The field 7:0 has eight bits, so the value tops out at 255. Typing 300 gives 255
            // rather than failing, and the space in "1 3" is passed over to give 13.
            CyMaskedEditBox decimalBox = new CyMaskedEditBox(3, "7:0", CyMaskedEditBox.EntryType.Decimal);
            decimalBox.Text = "30";
            Assert.Equal(30, decimalBox.DataValue);
            decimalBox.Text = "300";
            Assert.Equal(255, decimalBox.DataValue);
            decimalBox.Text = "1 3";
            Assert.Equal(13, decimalBox.DataValue);

            CyMaskedEditBox masked = new CyMaskedEditBox(3, CyMaskedEditBox.EntryType.Decimal, "d000");
            masked.Text = "42";
            Assert.Equal(42, masked.DataValue);

            // A blank field sets no limit, so 999 stays 999 where the 7:0 box above gave 255.
            CyMaskedEditBox unlimited = new CyMaskedEditBox(3, " ", CyMaskedEditBox.EntryType.Decimal);
            unlimited.Text = "999";
            Assert.Equal(999, unlimited.DataValue);

            CyMaskedEditBox bit = new CyMaskedEditBox(1, "0", CyMaskedEditBox.EntryType.Binary);
            bit.Text = "1";
            Assert.Equal(1, bit.DataValue);

            CyMaskedEditBox bits = new CyMaskedEditBox(3, "2:0", CyMaskedEditBox.EntryType.Binary);
            bits.Text = "101";
            Assert.Equal(5, bits.DataValue);
        }

        [Fact]
        public void EditBoxesTakeNumberPadDigitsAndTellOfChanges()
        {
            CyMaskedEditBox box = new CyMaskedEditBox(3, "7:0", CyMaskedEditBox.EntryType.Decimal);
            KeyEventArgs key = new KeyEventArgs(Keys.NumPad5);
            // OnKeyDown is protected, so it is reached by reflection. A key the box refused would
            // come back with SuppressKeyPress set.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { key });
            Assert.False(key.SuppressKeyPress);

            int changes = 0;
            box.DataValueChanged += (sender, e) => changes++;
            // Writing the text raises DataValueChanged once, even though the 300 is cut to 255 on
            // the way.
            box.Text = "300";
            Assert.Equal(1, changes);
            Assert.Equal(255, box.DataValue);
        }

        [Fact]
        public void DropDownsSelectAndGiveTheirItemsValue()
        {
            using (Form form = new Form())
            {
                CyDropDownComboBox decimalBox = DropDown(form, CyDropDownComboBox.EntryType.Decimal, "2", "3", "11");
                decimalBox.DataValue = 3;
                Assert.Equal("3", decimalBox.Text);
                Assert.Equal(3, decimalBox.DataValue);

                // Hex items are matched by value, so 10 selects "0A" at index 1.
                CyDropDownComboBox hexBox = DropDown(form, CyDropDownComboBox.EntryType.HexaDecimal, "09", "0A");
                hexBox.DataValue = 10;
                Assert.Equal(1, hexBox.SelectedIndex);
                Assert.Equal(10, hexBox.DataValue);

                CyDropDownComboBox binaryBox = DropDown(form, CyDropDownComboBox.EntryType.Binary, "10", "11");
                int changes = 0;
                binaryBox.DataValueChanged += (sender, e) => changes++;
                binaryBox.DataValue = 3;
                Assert.Equal(3, binaryBox.DataValue);
                Assert.Equal(1, changes);
            }
        }

        [Fact]
        public void MainFrmEditorsStartAtTheirDefaultsAndGiveTheirValues()
        {
            using (MainFrm frm = new MainFrm())
            {
                Assert.Equal(0x1209, frm.EditorValue("VID"));
                Assert.Equal(0x6500, frm.EditorValue("PID"));
                Assert.Equal(0x0100, frm.EditorValue("DEVICE_RELEASE"));
                Assert.Equal(4, frm.EditorValue("PORT_COUNT"));
                Assert.Equal(50, frm.EditorValue("POWER_ON_TIME"));
                Assert.Equal(0xF, frm.EditorValue("REMOVABLE_PORTS"));

                ((TextBoxArray)frm.m_configEditors["REMOVABLE_PORTS"])[0].DataValue = 0;
                // Clearing the first port's box takes bit 3 out of the mask, so 0xF becomes 0x7.
                Assert.Equal(0x7, frm.EditorValue("REMOVABLE_PORTS"));

                long configurationBytes;
                byte[] image = frm.BuildConfigurationImage(out configurationBytes);
                Assert.Equal(9, configurationBytes);
                Assert.Equal(45, image.Length);
                // Nine configured bytes start at offset 5 of the 45-byte image, each value
                // little-endian: VID 0x1209 as 09 12, PID 0x6500 as 00 65, release 0x0100 as 00
                // 01, then port count 4, power-on time 50 and the removable mask 0x07.
                Assert.Equal(new byte[] { 0x09, 0x12, 0x00, 0x65, 0x00, 0x01, 4, 50, 0x07 }, new System.ArraySegment<byte>(image, 5, 9));
            }
        }

        /// <summary>
        /// Adding the box to the form gives it the binding context that DataSource needs to fill
        /// its items. Each item uses the same string as its text and its value.
        /// </summary>
        private static CyDropDownComboBox DropDown(Form form, CyDropDownComboBox.EntryType entryType, params string[] values)
        {
            CyDropDownComboBox comboBox = new CyDropDownComboBox(2, entryType);
            form.Controls.Add(comboBox);
            comboBox.DisplayMember = "Text";
            comboBox.ValueMember = "Value";
            comboBox.DataSource = System.Array.ConvertAll(values, value => new CyComboBoxItem(value, value));
            return comboBox;
        }
    }
}

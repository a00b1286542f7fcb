/*
 * Keeps a list of masked edit boxes of the Binary entry type and adds or removes each one in the
 * host panel's controls at the same time. Each new box is numbered through its Tag and given a key
 * filter that lets only the 0 and 1 keys through. RemoveAll empties both collections from the last
 * box backward.
 */
using System;
using System.Collections.Generic;

namespace BlasterPlus
{
    public class TextBoxArray :  System.Collections.CollectionBase
    {
        private readonly System.Windows.Forms.Panel m_Host;
        CyMessageManager m_messageManager;

        public TextBoxArray(System.Windows.Forms.Panel host, CyMessageManager messageManager)
        {
            m_Host = host;
            m_messageManager = messageManager;
        }


        public CyMaskedEditBox AddNewTextBox()
        {
            CyMaskedEditBox newTextBox = new CyMaskedEditBox(1, "", CyMaskedEditBox.EntryType.Binary);
            List.Add(newTextBox);
            m_Host.Controls.Add(newTextBox);
            // Tag is set after the box joins the list, so the first box gets 1, not 0.
            newTextBox.Tag = Count;
            newTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(textBox_KeyDown);
            return newTextBox;
        }

        public CyMaskedEditBox this[int Index]
        {
            get { return (CyMaskedEditBox)(List[Index]); }
        }

        public void RemoveAll()
        {
            // An ArgumentOutOfRangeException ends the loop after it is reported, leaving any
            // remaining boxes in place.
            while (Count > 0)
            {
                try
                {
                    // Removes and disposes the control before removing it from the list, because
                    // this[Count - 1] reads the list.
                    m_Host.Controls.Remove(this[Count - 1]);
                    this[Count - 1].Dispose();
                    List.RemoveAt(Count - 1);
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    if (m_messageManager != null)
                    {
                        m_messageManager.ShowError("Error while rendering the application user interface. Restart the application.\r\n" + ex.Message);
                        m_messageManager.MakeLogEntry("EXCEPTION", ex.ToString());
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Replaces the manager that RemoveAll uses for errors. A null manager turns the reporting
        /// off.
        /// </summary>
        internal void SetMessageManager(CyMessageManager messageManager)
        {
            m_messageManager = messageManager;
        }



        private void textBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Only the main-row 0 and 1 keys pass; all other keys, including navigation and
            // Backspace, are suppressed.
            if ((e.KeyValue == (int)System.Windows.Forms.Keys.D0) || (e.KeyValue == (int)System.Windows.Forms.Keys.D1))
            {
                e.SuppressKeyPress = false;
                return;
            }
            e.SuppressKeyPress = true;
        }
    }
}

/*
 * Describes one configurable setting, filled once from the attributes of an XML element and then
 * read through plain properties. The constructor needs every attribute it reads to be present, and
 * it normalises most values by trimming and changing their case, so later string comparisons must
 * use the same case. Whether a disable value exists is worked out from the stored text, not kept
 * as a separate flag.
 */
using System;
using System.Xml.Linq;

namespace BlasterPlus
{
    public class CyHX3Setting
    {
        private string m_settingname;
        private string m_displaycaption;
        private string m_offset;
        private string m_bits;
        private string m_defaultvalue;
        private string m_initvalue;
        private int m_size = 0;
        private string m_elementtype;
        private string m_inputtype;
        private string m_available;
        private string m_info;
        private string m_disableValue;

        public string Settingname
        {
            get { return m_settingname; }
            set { m_settingname = value; }
        }

        public string Displaycaption
        {
            get { return m_displaycaption; }
            set { m_displaycaption = value; }
        }

        public string Offset
        {
            get { return m_offset; }
            set { m_offset = value; }
        }

        public string Bits
        {
            get { return m_bits; }
            set { m_bits = value; }
        }

        public string Defaultvalue
        {
            get { return m_defaultvalue; }
            set { m_defaultvalue = value; }
        }

        public string Initvalue
        {
            get { return m_initvalue; }
            set { m_initvalue = value; }
        }

        public string Disablevalue
        {
            get { return m_disableValue; }
            set { m_disableValue = value; }
        }

        /// <summary>
        /// Disablevalue is upper-cased by the constructor, so "NA" or "na" in the XML both mean no
        /// disable value; any other text, including an empty one, counts as present.
        /// </summary>
        public bool DisableValuePresent
        {
            get { 
                return(Disablevalue != "NA"); 
            }
        }

        public int Size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        public string Elementtype 
        { 
            get 
            { 
                return m_elementtype; 
            } 
            set 
            {
                m_elementtype = value ;
            } 
        }

        public string Inputtype 
        { 
            get
            { 
                return m_inputtype; 
            } 
            set 
            { 
                m_inputtype = value; 
            } 
        }

        public string Available 
        { 
            get 
            {
                return m_available; 
            } 
            set 
            { 
                m_available = value; 
            } 
        }

        public string Info
        {
            get { return m_info; }
            set { m_info = value; }
        }

        /// <summary>
        /// Each attribute must exist: a missing one makes Attribute return null, so reading .Value
        /// throws NullReferenceException and the int cast for size throws ArgumentNullException.
        /// </summary>
        public CyHX3Setting(XElement settingInfo)
        {
            Settingname = settingInfo.Attribute("name").Value.Trim();
            // The caption and info text are stored exactly as written, with no trimming or case
            // change, because they are shown to the user.
            Displaycaption = settingInfo.Attribute("displaycaption").Value;
            Available = settingInfo.Attribute("available").Value.ToLower().Trim();
            Inputtype = settingInfo.Attribute("input").Value.ToLower().Trim();
            Elementtype = settingInfo.Attribute("elementtype").Value.ToLower().Trim();
            // Default and disable values are upper-cased while the other codes are lower-cased, so
            // a hex default such as "0x1f" is stored as "0X1F".
            Defaultvalue = settingInfo.Attribute("defaultvalue").Value.ToUpper().Trim();
            Disablevalue = settingInfo.Attribute("disablevalue").Value.ToUpper().Trim();
            // The explicit XAttribute-to-int conversion parses the text and throws FormatException
            // if it is not a whole number.
            Size = (int)settingInfo.Attribute("size");
            Offset = settingInfo.Attribute("offset").Value.ToLower().Trim();
            Bits = settingInfo.Attribute("bits").Value.ToLower().Trim();
            Info = settingInfo.Attribute("info").Value;
        }
    }
}

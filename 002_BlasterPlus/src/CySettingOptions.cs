using System.Windows.Forms;

namespace BlasterPlus
{
    /// <summary>
    /// The list of suggested values that CyMaskedEditBox's suggest button shows below the box.
    /// </summary>
    public class CySettingOptions : ListBox
    {
    }
}

// Stand-in for LMVScrollBar of the outside LM.CLibrary control library, which no registry
// serves. ListBoxMacroName only declares a field of this type and calls none of its members,
// so a plain UserControl is enough for the library to build and run.
using System.Windows.Forms;

namespace LM.CLibrary.Controls
{
    public class LMVScrollBar : UserControl
    {
    }
}

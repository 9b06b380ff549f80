/*
 * A Label that carries public MacroID and PowerType values, with no behaviour of its own.
 */
using System.Windows.Forms;
using LM.CLibrary.Controls;

namespace Common
{
    public class MacroNameLabel : Label
    {
        public int MacroID;
        public int PowerType;
    }
}

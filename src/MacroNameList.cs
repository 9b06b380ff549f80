using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// What the keyboard and mouse readers of HIDCommonClass collect from the devices' macro
    /// reports: the macro data bytes, the macro names and the keyboard's info data.
    /// </summary>
    public static class MacroNameList
    {
        public static List<byte> myMacroData = new List<byte>();
        public static List<MacroNameStruct> myMacroName = new List<MacroNameStruct>();
        public static List<byte> myInfoData = new List<byte>();
        public static List<byte> myMouseMacroData = new List<byte>();
        public static List<MacroNameStruct> myMouseMacroName = new List<MacroNameStruct>();
    }

    /// <summary>
    /// One macro name read from a device: its ID, power type, size and name.
    /// </summary>
    public struct MacroNameStruct
    {
        public int Size;
        public int MacroID;
        public int PowerType;
        public string Name;
    }

    /// <summary>
    /// A vendor and product ID pair, as held in HIDCommonClass.IntVidPid.
    /// </summary>
    public class intvp
    {
        public int vid;
        public int pid;
    }
}

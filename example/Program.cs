using System;
using System.Drawing;
using System.Windows.Forms;
using Common;

namespace Example
{
    /// <summary>
    /// The main window of a program that uses the library: it finds the keyboard and the mouse,
    /// hands device changes on, and lists the keyboard's macro names once its read is done.
    /// </summary>
    public class MainForm : Form
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private readonly HIDCommonClass hid = new HIDCommonClass();
        private readonly Label keyboardLabel = new Label { Dock = DockStyle.Top };
        private readonly Label mouseLabel = new Label { Dock = DockStyle.Top };
        private readonly ListBoxMacroName macroNames = new ListBoxMacroName { Dock = DockStyle.Fill, canDoubleClick = true };

        public MainForm()
        {
            Text = "Common example";
            ClientSize = new Size(320, 400);
            // The Fill list is added first so it is docked last and gets only the room the two top
            // labels leave; the keyboard label, added last, sits at the very top.
            Controls.Add(macroNames);
            Controls.Add(mouseLabel);
            Controls.Add(keyboardLabel);
            // Raised on the keyboard reader thread.
            hid.KeyRead_event += () => BeginInvoke(new Action(ShowMacroNames));
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The window handle is handed to the library before either device is searched for.
            hid.frmMainHandle = Handle;
            keyboardLabel.Text = hid.ExitfindMyDevice() ? "Keyboard found: " + hid._deviceType : "No keyboard";
            mouseLabel.Text = hid.ExitfindMyDeviceMouse() ? "Mouse found: " + hid.mouseType : "No mouse";
        }

        private void ShowMacroNames()
        {
            // Cleared first, so a repeated read lists each macro once.
            macroNames.Items.Clear();
            foreach (MacroNameStruct macro in MacroNameList.myMacroName)
            {
                macroNames.Items.Add(new ListBoxItem { Title = macro.Name, MacroID = macro.MacroID });
            }
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_DEVICECHANGE)
            {
                // Device changes reach the library before the form's own handling.
                hid.OnDeviceChange(m);
            }
            base.WndProc(ref m);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Both flags are set before the joins so each reader can end; the null checks cover a
            // reader that was never started.
            hid.endthread = true;
            hid.endthreadMouse = true;
            if (hid.myThread != null) hid.myThread.Join();
            if (hid.myMouseThread != null) hid.myMouseThread.Join();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}

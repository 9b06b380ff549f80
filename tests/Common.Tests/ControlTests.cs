/*
 * Exercises custom WinForms list boxes and labels by hosting each one in a form, rendering it with
 * DrawToBitmap over a known background colour, and checking coloured pixel areas. Draw, Pixels and
 * the colour predicates turn a rendering into point sets that the tests assert on by area. Shown
 * must run first so the control has a parent form and a handle, and each test that uses it
 * disposes that form in finally. Two nested subclasses expose protected members, and Press raises
 * the non-public OnKeyPress by reflection, so key handling runs without real keyboard input.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Common.Tests
{
    /// <summary>
    /// The controls are shown in a form (on Xvfb here) and drawn into bitmaps whose pixels are
    /// read back.
    /// </summary>
    public class ControlTests
    {
        /// <summary>
        /// Exposes the window style built at handle creation, and lets a test feed a message
        /// straight to WndProc.
        /// </summary>
        class ListBoxExInForm : ListBoxEx
        {
            public int Style { get { return CreateParams.Style; } }
            public void Send(Message m) { WndProc(ref m); }
        }

        /// <summary>
        /// Editor uses Single, which throws unless exactly one TextBox child exists, so repeated
        /// double-clicks must reuse one editor.
        /// </summary>
        class ListBoxMacroNameInForm : ListBoxMacroName
        {
            /// <summary>
            /// Calls the protected handler directly with a left-button, two-click event at (10,10).
            /// </summary>
            public void DoubleClickRow() { OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, 10, 10, 0)); }
            public TextBox Editor { get { return Controls.OfType<TextBox>().Single(); } }
        }

        static Bitmap Draw(Control control, Color back)
        {
            // The bitmap takes the control's current size, so every coordinate asserted later is
            // control-relative.
            var bitmap = new Bitmap(control.Width, control.Height);
            // Pre-filling with a known colour separates drawn pixels from untouched ones; the
            // Graphics is disposed before DrawToBitmap writes into the same bitmap.
            using (Graphics g = Graphics.FromImage(bitmap)) g.Clear(back);
            control.DrawToBitmap(bitmap, new Rectangle(0, 0, control.Width, control.Height));
            return bitmap;
        }

        static Point[] Pixels(Bitmap bitmap, Rectangle area, Func<Color, bool> match)
        {
            // Scans every pixel of the area, column by column, and returns the matches; GetPixel
            // throws if the area runs past the bitmap, so areas must stay inside the control's
            // size.
            return (from x in Enumerable.Range(area.Left, area.Width)
                    from y in Enumerable.Range(area.Top, area.Height)
                    where match(bitmap.GetPixel(x, y))
                    select new Point(x, y)).ToArray();
        }

        /// <summary>
        /// The loose thresholds accept anti-aliased text edges instead of requiring exact colours.
        /// </summary>
        static bool Reddish(Color c) { return c.R > 150 && c.G < 100 && c.B < 100; }
        static bool Whitish(Color c) { return c.R > 200 && c.G > 200 && c.B > 200; }
        static bool Blackish(Color c) { return c.R < 50 && c.G < 50 && c.B < 50; }

        static T Shown<T>(T control) where T : Control
        {
            // The 400x300 client area is larger than every control tested, so none is clipped by
            // the form.
            var form = new Form { ClientSize = new Size(400, 300) };
            form.Controls.Add(control);
            // The form is not disposed here; callers own it and release it through
            // FindForm().Dispose().
            form.Show();
            return control;
        }

        [Fact]
        public void ListBoxExDrawsNumberedRowsWithTheSelectedOneInRed()
        {
            // The 8x8 yellow image becomes the second item's Iamge, and the exact yellow pixel at
            // (300,30) is what checks that it was drawn.
            var background = new Bitmap(8, 8);
            using (Graphics g = Graphics.FromImage(background)) g.Clear(Color.Yellow);
            var list = Shown(new ListBoxExInForm { Size = new Size(325, 100), Font = new Font(FontFamily.GenericSansSerif, 12) });
            list.Items.Add(new ListBoxItem { EventType = 1, Num = "7", Title = "Delay", Color = Color.Blue });
            list.Items.Add(new ListBoxItem { EventType = 1, Num = "12", Title = "Press", Color = Color.Blue, Iamge = background });
            list.SelectedIndex = 0;
            Bitmap drawn = Draw(list, Color.White);
            try
            {
                // Rows are taken as 28 pixels tall at this font: row 0 covers y 0 to 27, the
                // number column x 0 to 59 and the title column x 100 to 199.
                Rectangle number = new Rectangle(0, 0, 60, 28), title = new Rectangle(100, 0, 100, 28);
                Assert.NotEmpty(Pixels(drawn, number, Reddish));
                Assert.NotEmpty(Pixels(drawn, title, Reddish));
                // Moves both probe areas down one row to check the unselected second row.
                number.Y = title.Y = 28;
                // The whole second row must be free of red, so selection colouring stays within
                // the selected row.
                Assert.Empty(Pixels(drawn, new Rectangle(0, 28, 320, 28), Reddish));
                // The unselected row draws both number and title in the item's own blue Color.
                Assert.NotEmpty(Pixels(drawn, number, c => c.B > 150 && c.R < 100));
                Assert.NotEmpty(Pixels(drawn, title, c => c.B > 150 && c.R < 100));
                Assert.Equal(Color.Yellow.ToArgb(), drawn.GetPixel(300, 30).ToArgb());
                // The selected row is not plain yellow at the same x, so the image belongs to the
                // second row only.
                Assert.NotEqual(Color.Yellow.ToArgb(), drawn.GetPixel(300, 10).ToArgb());
                // Format pads with zeros to four characters and leaves longer strings whole, e.g.
                // "7" becomes "0007" and "12345" stays; an empty string gives "000".
                Assert.Equal(new[] { "0007", "0012", "0123", "1234", "12345", "000" }, new[] { "7", "12", "123", "1234", "12345", "" }.Select(list.Format));
            }
            finally { list.FindForm().Dispose(); }
        }

        [Fact]
        public void ListBoxExScrollbarFollowsTheSettingAndTheWheelIsIgnored()
        {
            const int WS_VSCROLL = 0x00200000;
            var list = Shown(new ListBoxExInForm { Size = new Size(325, 56) });
            try
            {
                for (int i = 0; i < 10; i++) list.Items.Add(new ListBoxItem { Num = i.ToString(), Title = "Row" });
                // A new list is expected to lack the vertical scrollbar style, even though ten
                // rows overflow its 56-pixel height.
                Assert.Equal(0, list.Style & WS_VSCROLL);
                // The style is read when the handle is made, so a change rebuilds it.
                IntPtr handle = list.Handle;
                list.VerticalScrollbar = false;
                // Setting the value it already has keeps the same handle, so only a real change
                // recreates the window.
                Assert.Equal(handle, list.Handle);
                list.VerticalScrollbar = true;
                Assert.NotEqual(handle, list.Handle);
                // The message goes straight to WndProc with -120 in the high word of wParam;
                // TopIndex staying 0 shows the list does not scroll on it.
                list.Send(Message.Create(list.Handle, 522, new IntPtr(-120 << 16), IntPtr.Zero));
                Assert.Equal(0, list.TopIndex);
            }
            finally { list.FindForm().Dispose(); }
        }

        [Fact]
        public void ListBoxMacroNameHighlightsTheSelectedRow()
        {
            var list = Shown(new ListBoxMacroNameInForm { Size = new Size(300, 150) });
            try
            {
                list.Items.Add(new ListBoxItem { Title = "Copy", CheckImage = true });
                list.Items.Add(new ListBoxItem { Title = "Paste", CheckImage = true });
                list.SelectedIndex = 1;
                Bitmap drawn = Draw(list, Color.White);
                // The exact colour expected under the selected row, compared pixel for pixel.
                Color highlight = Color.FromArgb(46, 78, 137);
                // The test places the selected second row at y 55 and the unselected first row at
                // y 5.
                Assert.Equal(highlight.ToArgb(), drawn.GetPixel(5, 55).ToArgb());
                Assert.NotEqual(highlight.ToArgb(), drawn.GetPixel(5, 5).ToArgb());
                // Dark title text is expected inside x 80 to 139, y 26 to 45.
                Assert.NotEmpty(Pixels(drawn, new Rectangle(80, 26, 60, 20), Blackish));
            }
            finally { list.FindForm().Dispose(); }
        }

        static void Press(Control control, char key)
        {
            // OnKeyPress is protected, so reflection raises the key handler on the TextBox; if the
            // name did not match, GetMethod would return null and Invoke would throw.
            typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new KeyPressEventArgs(key) });
        }

        /// <summary>Shows a macro name list with the one row item, and double-clicks it.</summary>
        static ListBoxMacroNameInForm DoubleClicked(ListBoxItem item)
        {
            // canDoubleClick is set so the double-click opens the editor; the caller must dispose
            // the returned list's form.
            var list = Shown(new ListBoxMacroNameInForm { Size = new Size(300, 150), canDoubleClick = true });
            list.Items.Add(item);
            list.SelectedIndex = 0;
            list.DoubleClickRow();
            return list;
        }

        [Fact]
        public void DoubleClickRenamesAMacroOnEnter()
        {
            var item = new ListBoxItem { Title = "Copy" };
            var list = DoubleClicked(item);
            try
            {
                Assert.True(list.Editor.Visible);
                Assert.Equal("Copy", list.Editor.Text);
                // MaxLength limits only typed input, so assigning Text in code still lets the
                // 15-character name reach the commit check below.
                Assert.Equal(14, list.Editor.MaxLength);

                // Blank and 15-character names are not kept.
                foreach (string rejected in new[] { "   ", "ABCDEFGHIJKLMNO" })
                {
                    list.Editor.Text = rejected;
                    Press(list.Editor, '\r');
                    Assert.False(list.Editor.Visible);
                    // A rejected name still closes the editor but leaves the title unchanged.
                    Assert.Equal("Copy", item.Title);
                    // Reopens the editor for the next case, since each Enter closed it.
                    list.DoubleClickRow();
                }
                list.Editor.Text = " Copy all ";
                Press(list.Editor, '\r');
                Assert.False(list.Editor.Visible);
                // Leading and trailing spaces are trimmed before the title is kept.
                Assert.Equal("Copy all", item.Title);

                // A double-click with no row selected opens no editor.
                list.SelectedIndex = -1;
                list.DoubleClickRow();
                Assert.False(list.Editor.Visible);
            }
            finally { list.FindForm().Dispose(); }
        }

        [Fact]
        public void EscapeCancelsTheRename()
        {
            var item = new ListBoxItem { Title = "Copy" };
            var list = DoubleClicked(item);
            try
            {
                list.Editor.Text = "Paste";
                // Character 27 is Escape, which closes the editor without writing the typed text
                // back.
                Press(list.Editor, (char)27);
                Assert.False(list.Editor.Visible);
                Assert.Equal("Copy", item.Title);
            }
            finally { list.FindForm().Dispose(); }
        }

        [Fact]
        public void LabelExDrawsThePaddedNumberOrAFrame()
        {
            // _Num is the value drawn and _TempTag selects how the label draws it.
            var label = new LabelEx { Size = new Size(100, 40), BackColor = Color.Black, _Num = 7 };
            label._TempTag = 1;
            // With _TempTag 1 the number is drawn in green inside the middle area.
            Assert.NotEmpty(Pixels(Draw(label, Color.Black), new Rectangle(20, 15, 60, 20), c => c.G > 90 && c.R < 30 && c.B < 30));
            label._TempTag = 9;
            // With _TempTag 9 the number is drawn in white, and the corner at (1,1) is not brown.
            Bitmap white = Draw(label, Color.Black);
            Assert.NotEmpty(Pixels(white, new Rectangle(20, 15, 60, 20), Whitish));
            Assert.NotEqual(Color.Brown.ToArgb(), white.GetPixel(1, 1).ToArgb());
            label._TempTag = 0;
            // With _TempTag 0 only a brown frame is drawn: the corner pixel is brown and the
            // middle area stays exactly the black background.
            Bitmap frame = Draw(label, Color.Black);
            Assert.Equal(Color.Brown.ToArgb(), frame.GetPixel(1, 1).ToArgb());
            Assert.Empty(Pixels(frame, new Rectangle(20, 15, 60, 20), c => c.ToArgb() != Color.Black.ToArgb()));
            // Format pads _Num with zeros to four digits; numbers of five or more digits are left
            // whole.
            Assert.Equal(new[] { "0007", "0042", "0123", "1234", "12345" }, new[] { 7, 42, 123, 1234, 12345 }.Select(n => { label._Num = n; return label.Format(); }));
        }

        [Fact]
        public void LabelSaveCentresItsTitleInWhiteOrPutsALibraryEntryInBlack()
        {
            var label = new LabelSave { Size = new Size(200, 40), BackColor = Color.Gray, title = "Macro", Font = new Font(FontFamily.GenericSansSerif, 10) };
            Rectangle all = new Rectangle(0, 0, 200, 40);
            Point[] white = Pixels(Draw(label, Color.Gray), all, Whitish);
            Assert.NotEmpty(white);
            // The midpoint of the leftmost and rightmost white pixels falls within 95 to 105 of
            // the 200-pixel width, which shows horizontal centring.
            Assert.InRange((white.Min(p => p.X) + white.Max(p => p.X)) / 2, 95, 105);
            label.islibrary = true;
            Bitmap library = Draw(label, Color.Gray);
            Point[] black = Pixels(library, all, Blackish);
            Assert.NotEmpty(black);
            // With islibrary set the text turns black and starts near x 40 to 45 instead of being
            // centred, and no white pixel remains.
            Assert.InRange(black.Min(p => p.X), 40, 45);
            Assert.Empty(Pixels(library, all, Whitish));
        }

        [Fact]
        public void LableKeyExDrawsARoundedRedOutlineAndClipsToIt()
        {
            var key = new LableKeyEx { Size = new Size(100, 40) };
            Bitmap drawn = Draw(key, Color.White);
            // The top-centre pixel lies on the red outline, while the corner pixel lies outside
            // the rounded shape.
            Assert.True(Reddish(drawn.GetPixel(50, 0)));
            Assert.False(Reddish(drawn.GetPixel(0, 0)));
            // SetWindowRegion clips the control to a rounded shape: the corner is cut off, but the
            // centre and the left edge at mid-height stay inside.
            key.SetWindowRegion(100, 40);
            Assert.False(key.Region.IsVisible(0, 0));
            Assert.True(key.Region.IsVisible(50, 20));
            Assert.True(key.Region.IsVisible(0, 20));
        }

        [Fact]
        public void MacroNameLabelIsALabelWithTheMacroItShows()
        {
            Label label = new MacroNameLabel { Text = "Copy", MacroID = 5, PowerType = 1 };
            var macro = (MacroNameLabel)label;
            // Casting back from a Label reference shows MacroNameLabel derives from Label and
            // carries MacroID and PowerType alongside Text.
            Assert.Equal(new object[] { "Copy", 5, 1 }, new object[] { label.Text, macro.MacroID, macro.PowerType });
        }
    }
}

/*
 * Owner-painted list of ListBoxItem titles, 50 pixels per row. The selected row gets a dark blue
 * fill, and rows with CheckImage set show a tick image left of the title. When canDoubleClick is
 * set, a double-click on the selected row lays a TextBox holding the title over that row. Enter
 * stores the trimmed text into clickItem's Title when it is non-empty and under 15 characters,
 * then hides the box; Escape hides it without storing. As in ListBoxEx, the vertical scrollbar is
 * optional and wheel messages are dropped.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Drawing;
using LM.CLibrary.Controls;

namespace Common
{
    /// <summary>
    /// 编程界面操作项
    /// </summary>
    public class ListBoxMacroName : ListBox
    {
        private const int WS_VSCROLL = 0x00200000;
        private Color _TitleColor, _DescriptionColor, _BodyColor, _SelectedColor;
        private Pen BorderPens;
        private Brush TitleBrush, DescriptionBrush, SelectedBrush;
        TextBox txtEdit = new TextBox();
        private Rectangle ItemRec;
        private LM.CLibrary.Controls.LMVScrollBar lmvScrollBar1;
        public bool canDoubleClick { get; set; }

        public ListBoxMacroName()
        {
            DrawMode = DrawMode.OwnerDrawVariable;
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            ItemHeight = 50;
            ItemRec = new Rectangle();
            // The editor's KeyPress handler is attached once here; the box itself is placed and
            // shown only on double-click.
            txtEdit.KeyPress += new KeyPressEventHandler(textBox_KeyPress);
        }

        private void textBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // A carriage return is Enter. Text that is empty after trimming, or 15 or more
            // characters long, leaves the title unchanged, but the box is hidden either way.
            if (e.KeyChar == '\r')
            {
                if (!String.IsNullOrEmpty(txtEdit.Text.Trim()))
                {
                    if (txtEdit.Text.Trim().Length < 15)
                    {
                        clickItem.Title = txtEdit.Text.Trim();
                    }
                }
                txtEdit.Visible = false;
            }

            // Character 27 is Escape: it hides the editor and discards the typed text.
            if (e.KeyChar == (char)27) txtEdit.Visible = false;
        }

        /// <summary>
        /// Color.Empty is accepted here, and PaintInitialize replaces it with a fallback at the
        /// next paint.
        /// </summary>
        public Color TitleColor
        {
            get { return _TitleColor; }
            set
            {
                try
                {
                    _TitleColor = value;
                }
                catch (Exception ex) { throw new Exception(ex.Message); }
            }
        }

        public Color DescriptionColor
        {
            get { return _DescriptionColor; }
            set
            {
                try
                {
                    _DescriptionColor = value;
                }
                catch (Exception ex) { throw new Exception(ex.Message); }
            }
        }

        public Color BodyColor
        {
            get { return _BodyColor; }
            set
            {
                try
                {
                    _BodyColor = value;
                }
                catch (Exception ex) { throw new Exception(ex.Message); }
            }
        }

        public Color SelectedColor
        {
            get { return _SelectedColor; }
            set
            {
                try
                {
                    _SelectedColor = value;
                }
                catch (Exception ex) { throw new Exception(ex.Message); }
            }
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            PaintInitialize();
            for (int i = 0; i < Items.Count; i++)
            {
                ItemRec.X = 1;
                // Rows sit ItemHeight apart, counted from TopIndex, and each drawn rectangle is 2
                // pixels shorter to leave a gap. For example, TopIndex 1 and item 3 give Y = 100
                // and height 48.
                ItemRec.Y = (-TopIndex + i) * ItemHeight;
                ItemRec.Width = Width - 3;
                ItemRec.Height = ItemHeight - 2;
                if (SelectedIndex == i)
                {
                    DrawSelectItems(pe, i, ItemRec);
                }
                else
                    DrawNormalItems(pe, i, ItemRec);
            }
            base.OnPaint(pe);
        }

        private void DrawSelectItems(PaintEventArgs pe, int Index, Rectangle rec)
        {
            // The fill uses the fixed colour (46, 78, 137), not SelectedColor; the title is then
            // drawn over it with TitleBrush.
            using (SolidBrush highlight = new SolidBrush(Color.FromArgb(46, 78, 137)))
            {
                pe.Graphics.FillRectangle(highlight, rec);
            }
            // The title's top-left corner is at x = 80, ItemHeight - 24 below the row top, which
            // is 26 pixels for 50-pixel rows.
            pe.Graphics.DrawString(((ListBoxItem)(Items[Index])).Title, Font, TitleBrush, 80, rec.Y + (ItemHeight - 24));

            if (((ListBoxItem)(Items[Index])).CheckImage)
            {
                // The tick is drawn at x = 50, 4 pixels down, 15 wide and rec.Height - 9 high,
                // which is 39 pixels for a 48-pixel row.
                pe.Graphics.DrawImage(Resource1.配置文件_打勾, 50, rec.Y + 4, 15, rec.Height - 9);
            }

        }

        private void DrawNormalItems(PaintEventArgs pe, int Index, Rectangle rec)
        {
            // Unselected rows get no fill; the tick and title use the same layout as the selected
            // row.
            if (((ListBoxItem)(Items[Index])).CheckImage)
            {
                pe.Graphics.DrawImage(Resource1.配置文件_打勾, 50, rec.Y + 4, 15, rec.Height - 9);
            }
            pe.Graphics.DrawString(((ListBoxItem)(Items[Index])).Title, Font, TitleBrush, 80, rec.Y + (ItemHeight - 24));
        }

        private void DrawDisabledItems(PaintEventArgs pe, int Index)
        {
        }

        /// <summary>
        /// Double-click sets this to the row being edited, and the commit reads it; it stays null
        /// until the first edit opens.
        /// </summary>
        ListBoxItem clickItem = null;
        protected override void OnMouseClick(MouseEventArgs e)
        {
            Refresh();
            base.OnMouseClick(e);
        }

        /// <summary>
        /// While the editor is open, commits its text to clickItem under the same rules as Enter.
        /// It then hides the editor if txtEdit.Text matches the pattern and otherwise selects
        /// clickItem, and finally paints at once and refreshes.
        /// </summary>
        private void OnClick(object sender, EventArgs e)
        {
            string reg = @"^\b+$";
            Regex regex = new Regex(reg);
            if (clickItem != null)
            {
                if (txtEdit.Visible)
                {
                    if (!String.IsNullOrEmpty(txtEdit.Text.Trim()))
                    {
                        if (txtEdit.Text.Trim().Length < 15)
                        {
                            clickItem.Title = txtEdit.Text.Trim();
                        }
                    }
                }
            }

            if (regex.IsMatch(txtEdit.Text))
            {
                txtEdit.Visible = false;
            }
            else
            {
                this.SelectedItem = clickItem;
            }

            PaintEventArgs ret = new PaintEventArgs(CreateGraphics(), ClientRectangle);
            OnPaint(ret);
            Refresh();
        }

        /// <summary>
        /// Returns whether itemvalue matches regexvalue. An invalid pattern or a null argument
        /// throws inside, and that is caught and reported as false.
        /// </summary>
        private bool isregex(string regexvalue, string itemvalue)
        {
            try
            {
                Regex r = new Regex(regexvalue);
                if (r.IsMatch(itemvalue)) return true;
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {

            }
        }

        private void OnMouseWheel(object sender, MouseEventArgs e)
        {
            // Paints at once into a new Graphics covering the client area, then refreshes.
            PaintEventArgs ret = new PaintEventArgs(CreateGraphics(), ClientRectangle);
            OnPaint(ret);
            Refresh();
        }

        /// <summary>
        /// Paints at once and refreshes before opening the editor. With no row selected, no editor
        /// opens.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            using (Graphics g = CreateGraphics())
            {
                PaintEventArgs ret = new PaintEventArgs(g, ClientRectangle);
                OnPaint(ret);
            }
            Refresh();
            base.OnMouseDoubleClick(e);
            if (canDoubleClick && SelectedIndex >= 0)
            {
                int index = this.SelectedIndex;
                clickItem = (ListBoxItem)Items[this.SelectedIndex];
                string titleValue = clickItem.Title;

                Rectangle rec;
                rec = new Rectangle();
                rec.X = 1;
                // The editor covers the row and uses the same Y as OnPaint, so TopIndex 2 and
                // index 4 put it at Y = 100; it is Width - 20 wide and ItemHeight - 2 high.
                rec.Y = (-TopIndex + index) * ItemHeight;
                rec.Width = Width - 20;
                rec.Height = ItemHeight - 2;
                // With the list as parent, the location is relative to the list's client area; the
                // same TextBox is reused for every edit.
                txtEdit.Parent = this;

                // MaxLength 14 keeps typed titles within the under-15 limit checked on commit;
                // MaxLength does not cut text assigned in code, such as the old title.
                txtEdit.MaxLength = 14;
                txtEdit.Location = new Point(rec.X, rec.Y);
                txtEdit.Multiline = true;
                txtEdit.Size = new Size(rec.Width, rec.Height);
                txtEdit.Visible = true;
                txtEdit.Text = titleValue;
                // Focus followed by SelectAll selects the whole old title, so typing replaces it.
                txtEdit.Focus();
                txtEdit.SelectAll();
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams p = base.CreateParams;
                // As in ListBoxEx, the scrollbar style bit is cleared at handle creation unless
                // VerticalScrollbar is true.
                if (!verticalScrollbar) p.Style &= ~WS_VSCROLL;
                return p;
            }
        }

        private bool verticalScrollbar = false;
        public virtual bool VerticalScrollbar
        {
            get { return verticalScrollbar; }
            set
            {
                if (verticalScrollbar != value)
                {
                    verticalScrollbar = value;
                    RecreateHandle();
                }
            }
        }

        /// <summary>
        /// Same fallbacks as in ListBoxEx; the TitleBrush made here is the one both row painters
        /// use for titles.
        /// </summary>
        private void PaintInitialize()
        {
            //设置颜色常量
            TitleColor = TitleColor.IsEmpty ? Color.Black : TitleColor;
            DescriptionColor = DescriptionColor.IsEmpty ? Color.Black : DescriptionColor;
            BodyColor = BodyColor.IsEmpty ? Color.LightSteelBlue : BodyColor;
            SelectedColor = SelectedColor.IsEmpty ? Color.White : SelectedColor;
            //设置画彩
            if (BorderPens != null)
            {
                TitleBrush.Dispose();
                DescriptionBrush.Dispose();
                BorderPens.Dispose();
                SelectedBrush.Dispose();
            }
            TitleBrush = new SolidBrush(TitleColor);
            DescriptionBrush = new SolidBrush(DescriptionColor);
            BorderPens = new Pen(BodyColor);
            SelectedBrush = new SolidBrush(SelectedColor);
        }

        protected override void WndProc(ref Message m)
        {
            {
                // Wheel messages never reach the base ListBox, so the wheel neither scrolls the
                // rows under the editor nor raises MouseWheel.
                if (m.Msg == 522)  // WM_MOUSEWHEEL
                {
                    return;
                }
                base.WndProc(ref m);
            }
        }
    }
}

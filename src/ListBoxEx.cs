/*
 * Owner-drawn list of ListBoxItem rows, 28 pixels apart, painted entirely in OnPaint. Each row
 * shows its Iamge as a background. Rows with a nonzero EventType show the zero-padded Num at the
 * left and the Title at x = 100, while other rows show only the Title near the middle. The
 * selected row uses red text and the other rows use the item's own Color. Every item must be a
 * ListBoxItem, or painting throws at the cast. The vertical scrollbar is removed unless
 * VerticalScrollbar is set, and mouse-wheel messages are dropped.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using LM.CLibrary.Controls;

namespace Common
{
    /// <summary>
    /// 编程界面操作项
    /// </summary>
    public class ListBoxEx : ListBox
    {
        private const int WS_VSCROLL = 0x00200000;
        private Color _TitleColor, _DescriptionColor, _BodyColor, _SelectedColor;
        private bool verticalScrollbar = false;
        private Pen BorderPens;
        private Brush TitleBrush, DescriptionBrush, SelectedBrush;
        private Rectangle ItemRec;
        public int lastCount;
        public bool canDoubleClick { get; set; }
        TextBox txtEdit = new TextBox();
        public bool isCheck = false;

        public ListBoxEx()
        {
            // With OwnerDrawFixed plus UserPaint the ListBox draws no rows itself; OnPaint draws
            // them all and uses ItemHeight 28 as the row pitch.
            DrawMode = DrawMode.OwnerDrawFixed;
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            ItemHeight = 28;
            ItemRec = new Rectangle();
        }

        public virtual bool VerticalScrollbar
        {
            get { return verticalScrollbar; }
            set
            {
                if (verticalScrollbar != value)
                {
                    verticalScrollbar = value;
                    // The handle is recreated because CreateParams, which applies the scrollbar
                    // style, is read only when the window is made; setting the same value again
                    // does nothing.
                    RecreateHandle();
                }
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams p = base.CreateParams;
                // With VerticalScrollbar false the WS_VSCROLL style bit is cleared, so the window
                // is created without a vertical scrollbar.
                if (!verticalScrollbar) p.Style &= ~WS_VSCROLL;
                return p;
            }
        }

        /// <summary>
        /// Any colour is stored, including Color.Empty; PaintInitialize replaces Empty with its
        /// fallback at the next paint.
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
                catch (Exception)
                {
                }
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
                catch (Exception)
                {
                }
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
                catch (Exception)
                {
                }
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
                catch (Exception)
                {
                }
            }
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            PaintInitialize();
            // Every item is visited, not only the visible ones. Rows above TopIndex get a negative
            // Y and rows past the bottom are drawn outside the client area.
            for (int i = 0; i < Items.Count; i++)
            {
                ItemRec.X = 20;
                // Row position is counted from TopIndex: with TopIndex 3 and ItemHeight 28, item 5
                // lands at Y = 56.
                ItemRec.Y = (-TopIndex + i) * ItemHeight;
                ItemRec.Width = Width - 39;
                ItemRec.Height = ItemHeight;

                if (SelectedIndex == i)
                {
                    DrawSelectItems(pe, i, ItemRec);
                }
                else
                {
                    DrawNormalItems(pe, i, ItemRec);
                }
            }
            base.OnPaint(pe);
        }

        /// <summary>
        /// 绘制选中状态的操作项
        /// </summary>
        private void DrawSelectItems(PaintEventArgs pe, int Index, Rectangle rec)
        {
            // The background rectangle starts at x = -1 (rec.X is 20) and is a fixed 325 by 29
            // pixels whatever the control's width, so it reaches one pixel into the next row.
            Rectangle rText = new Rectangle(rec.X - 21, rec.Y, 325, 29);
            if (((ListBoxItem)(Items[Index])).Iamge != null)//背景图片
            {
                pe.Graphics.DrawImage(((ListBoxItem)(Items[Index])).Iamge, rText);
            }

            // A nonzero EventType picks the two-column layout, with the number at x = 0 and the
            // title at x = 100, both red. EventType 0 draws only the title at Width / 2 - 30, for
            // example x = 120 in a 300-pixel-wide list.
            if (((ListBoxItem)(Items[Index])).EventType != 0)//标题
            {
                using (TitleBrush = new SolidBrush(Color.Red))
                {
                    pe.Graphics.DrawString(((ListBoxItem)(Items[Index])).Title, Font, TitleBrush, 100, rec.Y + 4);
                }
                using (TitleBrush = new SolidBrush(Color.Red))
                {
                    pe.Graphics.DrawString(Format(((ListBoxItem)(Items[Index])).Num), Font, TitleBrush, 0, rec.Y + 4);
                }
            }
            else
            {
                using (TitleBrush = new SolidBrush(Color.Red))
                {
                    pe.Graphics.DrawString(((ListBoxItem)(Items[Index])).Title, Font, TitleBrush, (Width / 2) - 30, rec.Y + 4);
                }
            }
        }

        /// <summary>
        /// 绘制未选中的操作项
        /// </summary>
        private void DrawNormalItems(PaintEventArgs pe, int Index, Rectangle rec)
        {
            Rectangle rText = new Rectangle(rec.X - 21, rec.Y, 325, 29);
            if (((ListBoxItem)(Items[Index])).Iamge != null)//背景图片
            {
                pe.Graphics.DrawImage(((ListBoxItem)(Items[Index])).Iamge, rText);
            }

            // Unselected text uses the item's Color. An item whose Color was never set holds
            // Color.Empty, whose alpha is 0, so its text is invisible.
            if (((ListBoxItem)(Items[Index])).EventType != 0)
            {
                using (TitleBrush = new SolidBrush(((ListBoxItem)(Items[Index])).Color))
                {
                    pe.Graphics.DrawString(Format(((ListBoxItem)(Items[Index])).Num), Font, TitleBrush, 0, rec.Y + 4);
                }
                using (SolidBrush mybrush = new SolidBrush(((ListBoxItem)(Items[Index])).Color))
                {
                    pe.Graphics.DrawString(((ListBoxItem)(Items[Index])).Title, Font, mybrush, 100, rec.Y + 4);
                }
            }
            else//显示标题
            {
                using (SolidBrush mybrush = new SolidBrush(((ListBoxItem)(Items[Index])).Color))
                {
                    pe.Graphics.DrawString(((ListBoxItem)(Items[Index])).Title, Font, mybrush, (Width / 2) - 30, rec.Y + 4);
                }
            }
        }

        StringBuilder sb = new StringBuilder();

        /// <summary>
        /// Pads by string length to four characters: "7" gives "0007", "42" gives "0042", "123"
        /// gives "0123", and four or more characters come back as they are. Non-digits are padded
        /// too, so "ab" gives "00ab". An empty string gives "000", and null throws at num.Length.
        /// </summary>
        public string Format(string num)
        {
            sb.Remove(0, sb.Length);
            if (num.Length < 2)
            {
                return sb.Append("000").Append(num).ToString();
            }
            else if (num.Length >= 2 && num.Length < 3)
            {
                return sb.Append("00").Append(num).ToString();
            }
            else if (num.Length >= 3 && num.Length < 4)
            {
                return sb.Append("0").Append(num).ToString();
            }
            else if (num.Length >= 4)
            {
                return num;
            }
            else
                return sb.Append("0").ToString();
        }

        private void OnMouseWheel(object sender, MouseEventArgs e)
        {
            isCheck = true;
            Refresh();
            base.OnMouseClick(e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            Refresh();
            base.OnMouseDoubleClick(e);
        }

        private void PaintInitialize()
        {
            // Unset colours fall back to black, black, light steel blue and white. New brushes and
            // a pen are made on every paint, and those of the last paint are released.
            TitleColor = TitleColor.IsEmpty ? Color.Black : TitleColor;
            // Like TitleColor above, each fallback is stored back through its property, so after
            // the first paint the getters return it rather than Color.Empty.
            DescriptionColor = DescriptionColor.IsEmpty ? Color.Black : DescriptionColor;
            BodyColor = BodyColor.IsEmpty ? Color.LightSteelBlue : BodyColor;
            SelectedColor = SelectedColor.IsEmpty ? Color.White : SelectedColor;
            // BorderPens is null only before the first paint. All four objects are created
            // together below, so checking this one covers all of them.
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
                // The message is dropped before base.WndProc, so the wheel never scrolls the list
                // and the MouseWheel event is not raised.
                if (m.Msg == 522)  // WM_MOUSEWHEEL
                {
                    return;
                }
                base.WndProc(ref m);
            }
        }
    }

    /// <summary>
    /// Holds the data for one row of ListBoxEx or ListBoxMacroName. The painters read Iamge, Num,
    /// Title, EventType, Color and CheckImage; the other properties are only stored.
    /// </summary>
    public class ListBoxItem
    {
        /// <summary>
        /// When true, ListBoxMacroName draws its tick image beside the title.
        /// </summary>
        public bool CheckImage { get => _CheckImage; set => _CheckImage = value; }

        private int _EventType, _Time;
        private byte _KeyValue;
        private int _X;

        public ListBoxItem()
        {
        }

        private string _Title = String.Empty;
        private bool _CheckImage = false;

        public Color Color
        {
            get { return _color; }
            set { _color = value; }
        }

        public int MacroID
        {
            get { return _macroID; }
            set { _macroID = value; }
        }

        private Image _iamge;
        private Color _color;
        private int _macroID;

        /// <summary>
        /// Iamge is the row background drawn by ListBoxEx; it is separate from ItemImage, which
        /// neither list paints.
        /// </summary>
        public Image Iamge
        {
            get { return _iamge; }
            set { _iamge = value; }
        }
        private string _Num;
        /// <summary>
        /// Num is kept as text and padded by ListBoxEx.Format, so its length, not its numeric
        /// value, decides the padding.
        /// </summary>
        public string Num
        {
            get { return _Num; }
            set { _Num = value; }
        }

        public int X
        {
            get { return _X; }
            set { _X = value; }
        }

        private int _Y;
        public int Y
        {
            get { return _Y; }
            set { _Y = value; }
        }

        public byte KeyValue
        {
            get { return _KeyValue; }
            set { _KeyValue = value; }
        }

        public int Time
        {
            get { return _Time; }
            set { _Time = value; }
        }

        public int EventType
        {
            get { return _EventType; }
            set { _EventType = value; }
        }

        /// <summary>
        /// Title starts as String.Empty. The setter calls ToString on the value, so assigning null
        /// throws a NullReferenceException.
        /// </summary>
        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                _Title = value.ToString();
            }
        }

        private string _Description;
        private Image _Image;


        /// <summary>
        /// Unlike Title, Description starts as null, and its setter throws on null in the same way.
        /// </summary>
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value.ToString();
            }
        }

        public Image ItemImage
        {
            get
            {
                return _Image;
            }
            set
            {
                _Image = value;
            }
        }
    }
}

/*
 * Three Label subclasses that replace or add to the usual label painting. LabelEx holds a number
 * and a tag. It draws the number zero-padded to four digits in a colour picked by the tag, or
 * draws a brown frame for any tag outside 1 to 9. LabelSave draws a resource image as its
 * background, with extra copies first when isChick or isDouble is set, and writes its title either
 * centred in white or placed left in black. LableKeyEx paints two red rounded outlines and offers
 * helpers that clip the control to a rounded rectangle or to a curve through eight points.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using Drawing2D = System.Drawing.Drawing2D;

namespace Common
{
    /// <summary>
    /// 编号排序的label
    /// </summary>
    public class LabelEx : Label
    {
        /// <summary>
        /// Only TempTag and Num affect painting; the other fields are just stored and returned
        /// through the underscore-prefixed properties below.
        /// </summary>
        private int ReadType;
        private int Num;
        private int TempTag;
        private long Time;
        private byte Code;
        private bool Line;
        private int X;
        private int Y;

        public int _ReadType
        {
            get { return ReadType; }
            set { ReadType = value; }
        }

        public int _Num
        {
            get { return Num; }
            set { Num = value; }
        }

        public int _TempTag
        {
            get { return TempTag; }
            set { TempTag = value; }
        }

        public long _time
        {
            get { return Time; }
            set { Time = value; }
        }

        public byte _code
        {
            get { return Code; }
            set { Code = value; }
        }

        public bool _Line
        {
            get { return Line; }
            set { Line = value; }
        }

        public int _X
        {
            get { return X; }
            set { X = value; }
        }

        public int _Y
        {
            get { return Y; }
            set { Y = value; }
        }

        /// <summary>
        /// The custom drawing runs before base.OnPaint, so the label's own Text and any Paint
        /// handlers are drawn over the number or frame.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics gs = e.Graphics;
            // Tag 1 draws the number in green and tags 2 to 9 draw it in white, all at the fixed
            // point (20, 15); any other tag, including the default 0, draws a frame instead of the
            // number.
            switch (TempTag)
            {
                case 1:
                    using (SolidBrush mybrush = new SolidBrush(Color.Green))
                    {
                        gs.DrawString(Format(), this.Font, mybrush, new PointF(20, 15));
                    }
                    break;
                case 2:
                    using (SolidBrush mybrush = new SolidBrush(Color.White))
                    {
                        gs.DrawString(Format(), this.Font, mybrush, new PointF(20, 15));
                    }
                    break;
                case 3:
                    using (SolidBrush mybrush = new SolidBrush(Color.White))
                    {
                        gs.DrawString(Format(), this.Font, mybrush, new PointF(20, 15));
                    }
                    break;
                case 4:
                    using (SolidBrush mybrush = new SolidBrush(Color.White))
                    {
                        gs.DrawString(Format(), this.Font, mybrush, new PointF(20, 15));
                    }
                    break;
                case 5:
                    using (SolidBrush mybrush = new SolidBrush(Color.White))
                    {
                        gs.DrawString(Format(), this.Font, mybrush, new PointF(20, 15));
                    }
                    break;
                case 6:
                    using (SolidBrush mybrush = new SolidBrush(Color.White))
                    {
                        gs.DrawString(Format(), this.Font, mybrush, new PointF(20, 15));
                    }
                    break;
                case 7:
                    using (SolidBrush mybrush = new SolidBrush(Color.White))
                    {
                        gs.DrawString(Format(), this.Font, mybrush, new PointF(20, 15));
                    }
                    break;
                case 8:
                    using (SolidBrush mybrush = new SolidBrush(Color.White))
                    {
                        gs.DrawString(Format(), this.Font, mybrush, new PointF(20, 15));
                    }
                    break;
                case 9:
                    using (SolidBrush mybrush = new SolidBrush(Color.White))
                    {
                        gs.DrawString(Format(), this.Font, mybrush, new PointF(20, 15));
                    }
                    break;
                default:
                    // The 8-pixel pen is centred on the rectangle's edges, which lie on the
                    // control's outer border, so the outer half of each line falls outside the
                    // client area and about 4 pixels of frame show.
                    using (Pen mpen = new System.Drawing.Pen(Color.Brown, 8))
                    {
                        Rectangle border = new Rectangle(new Point(0, 0), new Size(this.Width, this.Height));
                        gs.DrawRectangle(mpen, border);
                    }
                    break;
            }
            base.OnPaint(e);
        }

        /// <summary>
        /// Every Format call on this label reuses this builder; it is emptied first and ToString
        /// returns a separate string, so earlier results are unaffected.
        /// </summary>
        StringBuilder sb = new StringBuilder();

        /// <summary>
        /// Pads Num with leading zeros to four characters according to its range: 7 gives 0007, 42
        /// gives 0042, 123 gives 0123, and 1000 or more is returned unpadded, so 12345 stays 12345.
        /// A negative value falls in the first branch, so -5 gives 000-5.
        /// </summary>
        public string Format()
        {
            sb.Remove(0, sb.Length);
            if (_Num < 10)
            {
                return sb.Append("000").Append(Num).ToString();
            }
            else if (_Num >= 10 && _Num < 100)
            {
                return sb.Append("00").Append(Num).ToString();
            }
            else if (_Num >= 100 && _Num < 1000)
            {
                return sb.Append("0").Append(Num).ToString();
            }
            else if (_Num >= 1000)
            {
                return _Num.ToString();
            }
            else
                return sb.Append("0").ToString();
        }
    }

    /// <summary>
    /// 编程界面库内标签
    /// </summary>
    public class LabelSave : Label
    {
        /// <summary>
        /// title is the text drawn by OnPaint; DataLen, PowerType and MacroID are stored without
        /// being read in this class.
        /// </summary>
        public string title;
        public string DataLen;
        public int PowerType;
        public int MacroID;

        /// <summary>
        /// isChick and isDouble each add one more draw of the background image, 3 pixels shorter
        /// and starting at the top; islibrary switches the title to black text placed at the left.
        /// </summary>
        public bool isDouble;
        public bool isChick;
        public bool islibrary = false;
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics gs = e.Graphics;
            // The base image is drawn 2 pixels below the top at full height, so its bottom 2 rows
            // fall outside the control. It is drawn after the optional copies and covers them
            // wherever it is opaque.
            Rectangle pRectangle = new Rectangle(0, 2, this.Width, this.Height);
            if (isChick)
            {
                Rectangle rec = new Rectangle(0, 0, this.Width, this.Height - 3);
                gs.DrawImage(Resource1.TK500_宏命令选项框, rec);
            }
            if (isDouble)
            {
                Rectangle rec = new Rectangle(0, 0, this.Width, this.Height - 3);
                gs.DrawImage(Resource1.TK500_宏命令选项框, rec);
            }
            gs.DrawImage(Resource1.TK500_宏命令选项框, pRectangle);

            using (SolidBrush mybrush = new SolidBrush(Color.White))
            using (StringFormat stringFormat = new StringFormat())
            {
                stringFormat.LineAlignment = System.Drawing.StringAlignment.Center;//设置标题出现的行，在此设置为矩形区域垂直居中

                stringFormat.Alignment = StringAlignment.Center;
                // Library labels ignore stringFormat. Their title starts at x = 40 and y = (Height
                // - 14) / 2 in whole pixels, so a 30-pixel-high label puts it at y = 8. Other
                // labels centre the title both ways in pRectangle.
                if (islibrary)
                {
                    gs.DrawString(title, this.Font, Brushes.Black,
                        new PointF(40, (this.Height - 14) / 2));
                }
                else
                    gs.DrawString(title, this.Font, mybrush, pRectangle, stringFormat);
            }

            base.OnPaint(e);
        }
    }

    public class LableKeyEx : Label
    {
        /// <summary>
        /// A transparent background lets the parent show through around the two outlines.
        /// </summary>
        public LableKeyEx()
        {
            BackColor = Color.Transparent;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics gs = e.Graphics;
            // Both paths come from DrawRoundRect and are disposed after drawing. For a 100 by 40
            // label the outer outline reaches x = 99 and y = 39 with 15-pixel corner arcs, and the
            // inner one runs from x = 10 to x = 90 and from y = 0 to y = 30.
            using (Pen pen = new Pen(Color.Red))
            using (Drawing2D.GraphicsPath outer = DrawRoundRect(0, 0, this.Width - 1, this.Height - 1, 15),
                inner = DrawRoundRect(10, 0, this.Width - 10, this.Height - 10, 13))
            {
                gs.DrawPath(pen, outer);
                gs.DrawPath(pen, inner);
            }
            base.OnPaint(e);
        }

        /// <summary>
        /// width and height act as the right and bottom coordinates, not as sizes: the right arcs
        /// end at x = width and the bottom arcs at y = height, whatever x and y are. AddArc joins
        /// each arc to the previous one with a straight line, and CloseAllFigures adds the last
        /// side from the bottom-left arc back to the top-left one.
        /// </summary>
        public Drawing2D.GraphicsPath DrawRoundRect(int x, int y, int width, int height, int arcWidth)
        {
            Drawing2D.GraphicsPath gp = new Drawing2D.GraphicsPath();
            gp.AddArc(x, y, arcWidth, arcWidth, 180, 90);
            gp.AddArc(width - arcWidth, y, arcWidth, arcWidth, 270, 90);
            gp.AddArc(width - arcWidth, height - arcWidth, arcWidth, arcWidth, 0, 90);
            gp.AddArc(x, height - arcWidth, arcWidth, arcWidth, 90, 90);
            gp.CloseAllFigures();
            return gp;
        }

        /// <summary>
        /// Replaces the control's Region with a rounded rectangle of the given size from (0, 0);
        /// drawing and mouse input outside it are cut off.
        /// </summary>
        public void SetWindowRegion(int width, int height)
        {
            Rectangle rect = new Rectangle(0, 0, width, height);
            using (Drawing2D.GraphicsPath FormPath = GetRoundedRectPath(rect, 8))
            {
                this.Region = new Region(FormPath);
            }

        }

        private Drawing2D.GraphicsPath GetRoundedRectPath(Rectangle rect, int radius)
        {
            // The radius argument is used directly as the side of the arc square, so radius 8
            // gives corners 8 pixels across, a 4-pixel rounding.
            int diameter = radius;
            Rectangle arcRect = new Rectangle(rect.Location, new Size(diameter, diameter));
            Drawing2D.GraphicsPath path = new Drawing2D.GraphicsPath();

            //   左上角   
            path.AddArc(arcRect, 180, 90);

            //   右上角 
            arcRect.X = rect.Right - diameter;
            // arcRect moves clockwise from corner to corner while the start angles go 180, 270, 0,
            // 90, so the four arcs join into one outline.
            path.AddArc(arcRect, 270, 90);

            //   右下角   
            arcRect.Y = rect.Bottom - diameter;
            path.AddArc(arcRect, 0, 90);

            //   左下角   
            arcRect.X = rect.Left;
            path.AddArc(arcRect, 90, 90);

            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// Clips sender to a closed curve through eight points, cut in from each corner by Width /
        /// divisor and Height / divisor. A 100 by 60 control with divisor = 4 cuts 25 and 15.
        /// tension is the curve tension. divisor must not be zero, or the integer division throws.
        /// </summary>
        private void SetCurvedRegion(Control sender, int divisor, double tension)
        {
            Drawing2D.GraphicsPath path = new Drawing2D.GraphicsPath();
            Point[] points = new Point[8];
            points[0] = new Point(0, sender.Height / divisor);
            points[1] = new Point(sender.Width / divisor, 0);
            points[2] = new Point(sender.Width - sender.Width / divisor, 0);
            points[3] = new Point(sender.Width, sender.Height / divisor);
            points[4] = new Point(sender.Width, sender.Height - sender.Height / divisor);
            points[5] = new Point(sender.Width - sender.Width / divisor, sender.Height);
            points[6] = new Point(sender.Width / divisor, sender.Height);
            points[7] = new Point(0, sender.Height - sender.Height / divisor);
            // Tension 0 joins the eight points with straight lines, giving an octagon with cut
            // corners; larger values bend the sides into a rounder outline.
            path.AddClosedCurve(points, (float)tension);
            sender.Region = new Region(path);
        }

    }
}

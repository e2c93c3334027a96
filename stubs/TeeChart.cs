// Stand-in for the commercial TeeChart ActiveX chart control, in the shape the program uses:
// chart.Header.Text.Clear()/Add(...), chart.Series(i).Active, Clear() and AddXY(x, y). It paints
// the header and each active series as a line, scaled to fit all active points.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TeeChart
{
    public class TextList : List<string>
    {
    }

    public class ChartHeader
    {
        public TextList Text = new TextList();
    }

    public class ChartSeries
    {
        private readonly Control Owner;
        private bool Is_Active = true;
        public readonly List<PointF> Points = new List<PointF>();
        public Color Color;

        public ChartSeries(Control owner, Color color)
        {
            Owner = owner;
            Color = color;
        }

        public bool Active
        {
            get { return Is_Active; }
            set { Is_Active = value; Owner.Invalidate(); }
        }

        public void Clear()
        {
            Points.Clear();
            Owner.Invalidate();
        }

        public void AddXY(double x, double y)
        {
            Points.Add(new PointF((float)x, (float)y));
            Owner.Invalidate();
        }
    }

    public class TChart : Control
    {
        private static readonly Color[] Colors = { Color.Blue, Color.Red, Color.Green, Color.Orange };
        private readonly List<ChartSeries> All_Series = new List<ChartSeries>();
        public ChartHeader Header = new ChartHeader();

        public TChart()
        {
            BackColor = Color.White;
            DoubleBuffered = true;
        }

        public ChartSeries Series(int index)
        {
            while (All_Series.Count <= index)
            {
                All_Series.Add(new ChartSeries(this, Colors[All_Series.Count % Colors.Length]));
            }
            return All_Series[index];
        }

        /// <summary>
        /// Draws only a grey frame, the joined header lines and the series lines, with no axes or
        /// scale labels, which the real TeeChart control draws.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawString(string.Join(" ", Header.Text), Font, Brushes.Black, 2, 2);
            Rectangle Plot = new Rectangle(4, Font.Height + 4, Width - 9, Height - Font.Height - 9);
            e.Graphics.DrawRectangle(Pens.Gray, Plot);
            List<PointF> All = All_Series.Where(s => s.Active).SelectMany(s => s.Points).ToList();
            if (All.Count == 0 || Plot.Width <= 0 || Plot.Height <= 0)
            {
                return;
            }
            float Min_X = All.Min(p => p.X), Max_X = All.Max(p => p.X), Min_Y = All.Min(p => p.Y), Max_Y = All.Max(p => p.Y);
            float Range_X = Max_X > Min_X ? Max_X - Min_X : 1, Range_Y = Max_Y > Min_Y ? Max_Y - Min_Y : 1;
            foreach (ChartSeries Line in All_Series.Where(s => s.Active && s.Points.Count > 0))
            {
                PointF[] Screen = Line.Points.Select(p => new PointF(Plot.Left + (p.X - Min_X) / Range_X * Plot.Width, Plot.Bottom - (p.Y - Min_Y) / Range_Y * Plot.Height)).ToArray();
                using (Pen Line_Pen = new Pen(Line.Color))
                {
                    if (Screen.Length == 1) e.Graphics.DrawEllipse(Line_Pen, Screen[0].X - 1, Screen[0].Y - 1, 2, 2);
                    else e.Graphics.DrawLines(Line_Pen, Screen);
                }
            }
        }
    }
}

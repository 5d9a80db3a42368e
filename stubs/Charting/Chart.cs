// Stand-in for System.Windows.Forms.DataVisualization: Mono's copy throws NotImplementedException
// as soon as a Series is added to a Chart. Only the members that the program calls; one OnPaint
// draws every series scaled to the control, dots for Point and a polyline for Line.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
	public enum SeriesChartType
	{
		Point,
		Line
	}

	public class ChartArea
	{
	}

	public class DataPoint
	{
		public double XValue;
		public double[] YValues;
	}

	public class DataPointCollection : List<DataPoint>
	{
		public void AddXY(double xValue, double yValue)
		{
			Add(new DataPoint { XValue = xValue, YValues = new double[] { yValue } });
		}
	}

	public class Series
	{
		public SeriesChartType ChartType;
		public DataPointCollection Points = new DataPointCollection();
	}

	public class Chart : Control
	{
		private static readonly Color[] palette = { Color.Blue, Color.Red, Color.Green, Color.Orange, Color.Purple };

		public List<ChartArea> ChartAreas = new List<ChartArea>();
		public List<Series> Series = new List<Series>();

		public Chart()
		{
			BackColor = Color.White;
			DoubleBuffered = true;
			ResizeRedraw = true;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// Points that are not finite (the log10 of zero, say) cannot be placed and are left out.
			List<DataPoint> all = new List<DataPoint>();
			foreach (Series s in Series)
				all.AddRange(s.Points.FindAll(finite));
			if (ChartAreas.Count == 0 || all.Count == 0)
				return;
			double xMin = double.MaxValue, xMax = double.MinValue, yMin = double.MaxValue, yMax = double.MinValue;
			foreach (DataPoint p in all)
			{
				xMin = Math.Min(xMin, p.XValue);
				xMax = Math.Max(xMax, p.XValue);
				yMin = Math.Min(yMin, p.YValues[0]);
				yMax = Math.Max(yMax, p.YValues[0]);
			}
			const int margin = 10;
			float w = Math.Max(1, Width - 2 * margin), h = Math.Max(1, Height - 2 * margin);
			Func<DataPoint, PointF> place = p => new PointF(
				margin + (float)(xMax > xMin ? (p.XValue - xMin) / (xMax - xMin) : 0.5) * w,
				margin + (float)(yMax > yMin ? (yMax - p.YValues[0]) / (yMax - yMin) : 0.5) * h);
			e.Graphics.DrawRectangle(Pens.Gray, margin, margin, w, h);
			for (int i = 0; i < Series.Count; i++)
			{
				Color color = palette[i % palette.Length];
				PointF[] pts = Series[i].Points.FindAll(finite).ConvertAll(p => place(p)).ToArray();
				if (Series[i].ChartType == SeriesChartType.Line && pts.Length > 1)
				{
					using (Pen pen = new Pen(color, 2))
						e.Graphics.DrawLines(pen, pts);
				}
				else
				{
					using (Brush brush = new SolidBrush(color))
						foreach (PointF pt in pts)
							e.Graphics.FillEllipse(brush, pt.X - 3, pt.Y - 3, 6, 6);
				}
			}
		}

		private static bool finite(DataPoint p)
		{
			return !double.IsNaN(p.XValue) && !double.IsInfinity(p.XValue) && !double.IsNaN(p.YValues[0]) && !double.IsInfinity(p.YValues[0]);
		}
	}
}

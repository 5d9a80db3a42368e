/*
 * Builds the main window and runs one calibration from it. The constructor lays out a top row of
 * inputs and, below it, a grid of three tables over two charts. The Run handler makes a new panel
 * of the chosen model and reads the files into it, checking each read's return code. It then
 * passes the burn-in and trace settings and calls stats, MCMC, validate, a confInt for each target
 * row, and output, all on analyte 0 and in that order. Module1 then turns the panel into the
 * tables and chart points.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using baesc_csharp_lib;

namespace Baesc
{
	/// <summary>
	/// Main window: picks the model, the calibration and target files and the burn-in, then runs the
	/// fit, the validation and the target estimates and shows their tables and charts. Result files
	/// go to the working directory.
	/// </summary>
	public class Form1 : Form
	{
		/// <summary>
		/// The fields are internal so that tests can set the inputs and call the Run handler
		/// directly. Index 0 of comboModel selects the logistic panel and any other index selects
		/// the cubic spline.
		/// </summary>
		internal ComboBox comboModel = new ComboBox();
		internal TextBox textCalib = new TextBox();
		internal TextBox textTarget = new TextBox();
		internal NumericUpDown numBurnIn = new NumericUpDown();
		internal CheckBox checkPosterior = new CheckBox();
		internal Button buttonRun = new Button();
		internal DataGridView gridCalib = new DataGridView();
		internal DataGridView gridValid = new DataGridView();
		internal DataGridView gridTarget = new DataGridView();
		// Series 0 takes the measured points and series 1 the fitted curve.
		internal Chart chartFit = newChart(SeriesChartType.Point, SeriesChartType.Line);
		// Series 0-2 take the 5%, 50% and 95% estimates and series 3 the identity line.
		internal Chart chartValid = newChart(SeriesChartType.Point, SeriesChartType.Point, SeriesChartType.Point, SeriesChartType.Line);

		public Form1()
		{
			Text = "Calibration curve";
			Width = 1200;
			Height = 800;

			FlowLayoutPanel top = new FlowLayoutPanel();
			top.Dock = DockStyle.Top;
			top.AutoSize = true;
			comboModel.DropDownStyle = ComboBoxStyle.DropDownList;
			comboModel.Items.Add("5-parameter logistic");
			comboModel.Items.Add("Cubic spline");
			comboModel.SelectedIndex = 0;
			comboModel.Width = 150;
			textCalib.Width = 200;
			textTarget.Width = 200;
			// The range 1 to 1,000,000 keeps the (int) cast in the Run handler within range. The
			// default is 5000 steps.
			numBurnIn.Minimum = 1;
			numBurnIn.Maximum = 1000000;
			numBurnIn.Value = 5000;
			checkPosterior.Text = "Write posterior trace";
			checkPosterior.AutoSize = true;
			buttonRun.Text = "Run";
			buttonRun.Click += buttonRun_Click;
			top.Controls.AddRange(new Control[] {
				label("Model"), comboModel,
				label("Calibration file"), textCalib, browseButton(textCalib),
				label("Target file"), textTarget, browseButton(textTarget),
				label("Burn-in steps"), numBurnIn, checkPosterior, buttonRun });

			TableLayoutPanel results = new TableLayoutPanel();
			results.Dock = DockStyle.Fill;
			// Six equal columns let each of the three grids span two columns (starting at 0, 2 and
			// 4) and each chart span three (starting at 0 and 3).
			results.ColumnCount = 6;
			results.RowCount = 2;
			for (int i = 0; i < 6; i++)
				results.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F / 6));
			results.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
			results.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
			addResult(results, gridCalib, "Calibration data", 0, 0, 2);
			addResult(results, gridValid, "Validation, log10(c + 1)", 2, 0, 2);
			addResult(results, gridTarget, "Targets", 4, 0, 2);
			addResult(results, chartFit, "Fit: response over log10 concentration", 0, 1, 3);
			addResult(results, chartValid, "Validation: log10 estimate over log10 concentration", 3, 1, 3);

			// The Fill panel is added before the Top panel so that the top row takes its height
			// first and the results fill what remains. In the other order, the results would lie
			// under the inputs.
			Controls.Add(results);
			Controls.Add(top);
		}

		/// <summary>
		/// Reads the files into a new panel of the chosen model, fits it, validates it, estimates each
		/// target row and writes and shows the results; a read error is shown and stops the run.
		/// </summary>
		internal void buttonRun_Click(object sender, EventArgs e)
		{
			// Only the calibration file is required; an empty target box skips the target read.
			if (textCalib.Text.Length == 0)
			{
				MessageBox.Show(this, "Choose a calibration file.", Text);
				return;
			}
			panel pan;
			if (comboModel.SelectedIndex == 0)
				pan = new p_logistic_5p();
			else
				pan = new p_cubicSpline_4p();

			// A code of 0 means the read worked, -1 a missing or unreadable file, and -2 a cell
			// that is not a number. If the calibration read fails, the target is never read and
			// the else-if reports it. A -2 from either read falls through to the shared message
			// below.
			int r = pan.readCalibrationData(textCalib.Text);
			if (r == 0 && textTarget.Text.Length != 0)
			{
				r = pan.readTargetData(textTarget.Text);
				if (r == -1)
				{
					MessageBox.Show(this, "The target file " + textTarget.Text + " is missing or unreadable, or its analytes disagree on the number of target rows.", Text);
					return;
				}
			}
			else if (r == -1)
			{
				MessageBox.Show(this, "The calibration file " + textCalib.Text + " is missing or unreadable.", Text);
				return;
			}
			if (r == -2)
			{
				MessageBox.Show(this, "A cell that should hold a number does not.", Text);
				return;
			}

			pan.set_burn_in_steps((int)numBurnIn.Value);
			pan.set_posterior_output(checkPosterior.Checked);
			// The finally block restores the cursor even if a step throws. The exception still
			// escapes, and the tables and charts keep their earlier contents.
			Cursor = Cursors.WaitCursor;
			try
			{
				pan.stats();
				pan.MCMC(0);
				pan.validate(0);
				// z is reused for every target as its low bound, median and high bound. Copying it
				// into a new List gives each CITarg row its own values instead of the last
				// target's. The assignment is by index, so CITarg must already hold one entry per
				// target row.
				double[] z = new double[3];
				for (int j = 0; j < pan.a[0].fTarg.Count; j++)
				{
					pan.confInt(0, pan.a[0].fTarg[j], ref z);
					pan.a[0].CITarg[j] = new List<double>(z);
				}
				pan.output(0);
			}
			finally
			{
				Cursor = Cursors.Default;
			}

			// Each grid gets a new DataTable so that the grids share no rows.
			DataTable table = new DataTable();
			Module1.createDataTable(pan.a[0], table);
			gridCalib.DataSource = table;
			table = new DataTable();
			Module1.createDataTable_Std(pan.a[0], table);
			gridValid.DataSource = table;
			table = new DataTable();
			Module1.createDataTable_Target(pan.a[0], table);
			gridTarget.DataSource = table;
			Module1.draw_fit_curve(pan, 0, chartFit);
			Module1.draw_validation(pan, 0, chartValid);
			// Invalidate makes the charts repaint with the points just added.
			chartFit.Invalidate();
			chartValid.Invalidate();
		}

		/// <summary>
		/// Adds one chart area and one series per type, in argument order, so series indexes match
		/// the order of types.
		/// </summary>
		private static Chart newChart(params SeriesChartType[] types)
		{
			Chart chart = new Chart();
			chart.Dock = DockStyle.Fill;
			chart.ChartAreas.Add(new ChartArea());
			foreach (SeriesChartType type in types)
			{
				Series series = new Series();
				series.ChartType = type;
				chart.Series.Add(series);
			}
			return chart;
		}

		private static Label label(string text)
		{
			Label l = new Label();
			l.Text = text;
			l.AutoSize = true;
			l.Anchor = AnchorStyles.Left;
			return l;
		}

		/// <summary>
		/// The handler captures box, so each Browse button fills only its own text box.
		/// </summary>
		private Button browseButton(TextBox box)
		{
			Button b = new Button();
			b.Text = "Browse...";
			b.Click += delegate
			{
				OpenFileDialog dialog = new OpenFileDialog();
				dialog.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
				if (dialog.ShowDialog(this) == DialogResult.OK)
					box.Text = dialog.FileName;
			};
			return b;
		}

		/// <summary>
		/// Wraps the control in a titled GroupBox. Both are docked to fill, and the box is placed
		/// at the given cell, spanning span columns.
		/// </summary>
		private static void addResult(TableLayoutPanel results, Control c, string title, int column, int row, int span)
		{
			GroupBox box = new GroupBox();
			box.Text = title;
			box.Dock = DockStyle.Fill;
			c.Dock = DockStyle.Fill;
			box.Controls.Add(c);
			results.Controls.Add(box, column, row);
			results.SetColumnSpan(box, span);
		}
	}
}

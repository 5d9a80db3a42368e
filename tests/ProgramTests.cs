/*
 * Checks Module1's table and chart builders against the shared logistic run. It also drives
 * Form1's Run handler end to end for both models. The builders' rows and points are compared with
 * the panel's own data, medians and intervals, so formatting and indexing show directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms.DataVisualization.Charting;
using baesc_csharp_lib;
using Xunit;

[Collection("logistic run")]
public class ModuleTests
{
	private readonly p_logistic_5p pan;

	public ModuleTests(LogisticRun run)
	{
		pan = run.pan;
	}

	/// <summary>
	/// Adds plain series only, because the builders fill points and need no chart area.
	/// </summary>
	private static Chart chart(int nSeries)
	{
		Chart c = new Chart();
		for (int i = 0; i < nSeries; i++)
			c.Series.Add(new Series());
		return c;
	}

	[Fact]
	public void CreateDataTable_ListsEachLevelWithItsReplicates()
	{
		DataTable t = new DataTable();
		Module1.createDataTable(pan.a[0], t);
		Assert.Equal(new[] { "IL6", "Response0", "Response1", "Response2" }, new[] { t.Columns[0].ColumnName, t.Columns[1].ColumnName, t.Columns[2].ColumnName, t.Columns[3].ColumnName });
		Assert.Equal(Data.levels.Length, t.Rows.Count);
		// Row 3 is level 27, stored as text. Columns take the analyte's name, then Response0
		// upward, one per replicate.
		Assert.Equal("27", t.Rows[3][0]);
		Assert.Equal(pan.a[0].fCalib[3][2].ToString(), t.Rows[3][3]);
	}

	[Fact]
	public void CreateDataTable_Std_ShowsLevelsAndEstimatesInLog10()
	{
		DataTable t = new DataTable();
		Module1.createDataTable_Std(pan.a[0], t);
		Assert.Equal(Data.levels.Length, t.Rows.Count);
		// Level 27 appears as log10(27 + 1) = log10(28), formatted with N4.
		Assert.Equal(Math.Log10(28).ToString("N4"), t.Rows[3][0]);
		Assert.Equal(Math.Log10(pan.a[0].CIValid[3][2] + 1).ToString("N4"), t.Rows[3][3]);
	}

	[Fact]
	public void CreateDataTable_Target_ListsEachSampleWithItsInterval()
	{
		DataTable t = new DataTable();
		Module1.createDataTable_Target(pan.a[0], t);
		Assert.Equal(Data.targets.Length, t.Rows.Count);
		Assert.Equal(new object[] { "S60", pan.a[0].CITarg[2][0].ToString("N4"), pan.a[0].CITarg[2][1].ToString("N4"), pan.a[0].CITarg[2][2].ToString("N4") }, t.Rows[2].ItemArray);
	}

	[Fact]
	public void Draw_fit_curve_PlotsEachReplicateAndTheCurve_ReplacingEarlierPoints()
	{
		Chart c = chart(2);
		Module1.draw_fit_curve(pan, 0, c);
		// Drawing twice leaves the count of a single draw, 7 × 3 = 21, so a draw replaces earlier
		// points. Point 9 is the first replicate of the fourth level, 27.
		Module1.draw_fit_curve(pan, 0, c);
		Assert.Equal(3 * Data.levels.Length, c.Series[0].Points.Count);
		Assert.Equal(Math.Log10(27), c.Series[0].Points[9].XValue, 5);
		// The curve has 500 points, and the first is at concentration 1.
		Assert.Equal(500, c.Series[1].Points.Count);
		Assert.Equal(pan.getExpectVal(0, 1), c.Series[1].Points[0].YValues[0], 0);
	}

	[Fact]
	public void Draw_validation_PlotsTheIntervalsAndTheIdentityLine()
	{
		Chart c = chart(4);
		Module1.draw_validation(pan, 0, c);
		for (int i = 0; i < 4; i++)
			Assert.Equal(Data.levels.Length, c.Series[i].Points.Count);
		Assert.Equal(Math.Log10(pan.a[0].CIValid[3][0]), c.Series[0].Points[3].YValues[0], 5);
		Assert.Equal(Math.Log10(pan.a[0].CIValid[3][2]), c.Series[2].Points[3].YValues[0], 5);
		// The identity line sets each point's y to its x.
		Assert.Equal(c.Series[3].Points[3].XValue, c.Series[3].Points[3].YValues[0]);
	}
}

public class Form1Tests
{
	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	public void Run_FillsEveryTableAndChart_AndWritesTheResultFiles(int model)
	{
		// Five levels with two replicates each and two targets. The trace box is left unchecked,
		// so no posterior file should appear. The target file has a header plus two lines.
		Data.enterNewFolder();
		double[] levels = { 1, 3, 9, 27, 81 };
		Data.write("cal.txt", levels, Data.logistic, 2, false);
		Data.write("tgt.txt", new double[] { 5, 20 }, Data.logistic, 2, true);
		using (Baesc.Form1 form = new Baesc.Form1())
		{
			form.comboModel.SelectedIndex = model;
			form.textCalib.Text = "cal.txt";
			form.textTarget.Text = "tgt.txt";
			form.numBurnIn.Value = 1000;
			form.buttonRun_Click(null, EventArgs.Empty);
			Assert.Equal(levels.Length, ((DataTable)form.gridCalib.DataSource).Rows.Count);
			Assert.Equal(levels.Length, ((DataTable)form.gridValid.DataSource).Rows.Count);
			Assert.Equal(2, ((DataTable)form.gridTarget.DataSource).Rows.Count);
			Assert.Equal(2 * levels.Length, form.chartFit.Series[0].Points.Count);
			Assert.Equal(500, form.chartFit.Series[1].Points.Count);
			Assert.Equal(levels.Length, form.chartValid.Series[1].Points.Count);
		}
		Assert.Equal(1 + levels.Length, File.ReadAllLines("IL6-validate.txt").Length);
		Assert.Equal(3, File.ReadAllLines("IL6-target.txt").Length);
		Assert.True(File.Exists("IL6-params.txt"));
		Assert.False(File.Exists("IL6-params_posterior.txt"));
	}
}

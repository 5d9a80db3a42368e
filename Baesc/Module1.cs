using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using baesc_csharp_lib;

internal unsafe partial class Module1
{
	[STAThread]
	internal static int Main(string[] args)
	{
		Application.EnableVisualStyles();
		Application.SetCompatibleTextRenderingDefault(false);
		Application.Run(new Baesc.Form1());
		return 0;
	}

	internal static float log(float _Xx)
	{
		return (float)Math.Log((double)_Xx);
	}

	internal static float log10(float _Xx)
	{
		return (float)Math.Log10((double)_Xx);
	}

	internal static unsafe float max_in_array(float* arr, int n)
	{
		// Starts from the first element, so n must be at least 1; the loop compares element 0
		// again, which leaves the result unchanged.
		float v = *arr;
		for (int i = 0; i < n; i++)
		{
			if (v < arr[i])
			{
				v = arr[i];
			}
		}
		return v;
	}

	internal static unsafe float min_in_array(float* arr, int n)
	{
		float v = *arr;
		for (int i = 0; i < n; i++)
		{
			if (v > arr[i])
			{
				v = arr[i];
			}
		}
		return v;
	}

	internal static unsafe int draw_fit_curve(panel pan, ValueType mode, Chart cht)
	{
		// Clears every series before refilling, so repeated calls replace the plot instead of
		// appending to it. Series 0 takes the measured points and series 1 the fitted curve.
		for (int uj2 = 0; uj2 < cht.Series.Count; uj2++)
		{
			cht.Series[uj2].Points.Clear();
		}
		int num = 0;
		for (int ul = 0; ul < pan.a[0].fCalib.Count; ul++)
		{
			num += pan.a[0].fCalib[ul].Count;
		}
		float[] fx = new float[num];
		int num2 = 0;
		for (int ul = 0; ul < pan.a[0].fCalib.Count; ul++)
		{
			for (int ul2 = 0; ul2 < pan.a[0].fCalib[ul].Count; ul2++)
			{
				fx[num2] = (float)pan.a[0].cCalib[ul];
				float num8 = (float)pan.a[0].fCalib[ul][ul2];
				// Each replicate response is plotted at the log10 of its calibration
				// concentration, so a zero or negative concentration gives an infinite or NaN x
				// value.
				cht.Series[0].Points.AddXY((double)(float)Math.Log10((double)fx[num2]), (double)num8);
				num2++;
			}
		}
		if (num > 0)
		{
			float xMax;
			float xMin;
			// fx is pinned only while the pointer scans run; both scans read num elements, so they
			// rely on num > 0.
			fixed (float* p = fx)
			{
				xMax = max_in_array(p, num);
				xMin = min_in_array(p, num);
			}
			for (int v1 = 0; v1 < 500; v1++)
			{
				// Samples 500 evenly spaced concentrations from xMin upward; with step (xMax -
				// xMin) / 500 the last sample is xMax minus one step, so xMax itself is never
				// plotted. For xMin 1 and xMax 1001 the samples run 1, 3, ..., 999.
				float num10 = (float)(((double)xMax - (double)xMin) / 500.0 * v1 + xMin);
				float num12 = (float)pan.getExpectVal(0, (double)num10);
				cht.Series[1].Points.AddXY((double)(float)Math.Log10((double)num10), (double)num12);
			}
		}
		return 0;
	}

	/// <summary>
	/// Plots, for each calibration level, the CIValid lower, median and upper values (indices 0, 1,
	/// 2) in series 0-2, and the identity line y = x in series 3. All values are shown in log10, so
	/// they must be positive.
	/// </summary>
	internal static int draw_validation(panel pan, ValueType mode, Chart cht)
	{
		for (int v = 0; v < cht.Series.Count; v++)
		{
			cht.Series[v].Points.Clear();
		}
		// Iterates over fCalib but indexes cCalib and CIValid, so all three lists must hold at
		// least as many entries as fCalib.
		for (int ui = 0; ui < pan.a[0].fCalib.Count; ui++)
		{
			float logConc = (float)Math.Log10(pan.a[0].cCalib[ui]);
			List<double> ci = pan.a[0].CIValid[ui];
			float logMedian = (float)Math.Log10(ci[1]);
			float logLower = (float)Math.Log10(ci[0]);
			float logUpper = (float)Math.Log10(ci[2]);
			cht.Series[0].Points.AddXY((double)logConc, (double)logLower);
			cht.Series[1].Points.AddXY((double)logConc, (double)logMedian);
			cht.Series[2].Points.AddXY((double)logConc, (double)logUpper);
			cht.Series[3].Points.AddXY((double)logConc, (double)logConc);
		}
		return 0;
	}

	internal static float log10f(float _X)
	{
		return (float)Math.Log10((double)_X);
	}

	internal static float logf(float _X)
	{
		return (float)Math.Log((double)_X);
	}

	/// <summary>
	/// Copies s into unmanaged ANSI memory, measures it up to the terminating zero byte, passes
	/// pointer and length to ut, then frees the buffer, so ut must not keep the pointer after it
	/// returns.
	/// </summary>
	internal static unsafe void MarshalString(string s, std.dg* os)
	{
		IntPtr intPtr = Marshal.StringToHGlobalAnsi(s);
		sbyte* ptr = (sbyte*)intPtr.ToPointer();
		sbyte* ptr2 = ptr;
		while (*ptr2 != 0)
		{
			ptr2++;
		}
		int num = (int)(ptr2 - ptr);
		ut(os, ptr, (uint)num);
		Marshal.FreeHGlobal(intPtr);
	}

	internal static void createDataTable(analyte a, DataTable myTbl)
	{
		// The column count is the largest replicate count over all levels; levels with fewer
		// replicates leave their trailing cells empty.
		int num = 0;
		uint num22 = 0u;
		if (0u < (uint)a.fCalib.Count)
		{
			do
			{
				if (num < a.fCalib[(int)num22].Count)
				{
					num = a.fCalib[(int)num22].Count;
				}
				num22 += 1u;
			}
			while (num22 < (uint)a.fCalib.Count);
		}
		DataColumn dataColumn = new DataColumn();
		dataColumn.DataType = Type.GetType("System.String");
		// The first column is named after the analyte and holds the concentration; columns
		// Response0..ResponseN-1 follow it.
		dataColumn.ColumnName = a.name;
		dataColumn.ReadOnly = true;
		dataColumn.Unique = false;
		((DataColumnCollection)myTbl.Columns).Add(dataColumn);
		uint num23 = 0u;
		if (0u < (uint)num)
		{
			do
			{
				dataColumn = new DataColumn();
				dataColumn.DataType = Type.GetType("System.String");
				uint lh = num23;
				dataColumn.ColumnName = "Response" + lh.ToString();
				dataColumn.ReadOnly = true;
				dataColumn.Unique = false;
				((DataColumnCollection)myTbl.Columns).Add(dataColumn);
				num23 += 1u;
			}
			while (num23 < (uint)num);
		}
		uint num25 = 0u;
		if (0u < (uint)a.fCalib.Count)
		{
			do
			{
				DataRow dataRow = myTbl.NewRow();
				double num26 = a.cCalib[(int)num25];
				dataRow[0] = num26.ToString();
				uint num27 = 0u;
				if (0u < (uint)a.fCalib[(int)num25].Count)
				{
					do
					{
						double num28 = a.fCalib[(int)num25][(int)num27];
						dataRow[(int)num27 + 1] = num28.ToString();
						num27 += 1u;
					}
					while (num27 < (uint)a.fCalib[(int)num25].Count);
				}
				myTbl.Rows.Add(dataRow);
				num25 += 1u;
			}
			while (num25 < (uint)a.fCalib.Count);
		}
	}

	internal static void createDataTable_Std(analyte a, DataTable myTbl)
	{
		DataColumn dataColumn = new DataColumn();
		dataColumn.DataType = Type.GetType("System.String");
		dataColumn.ColumnName = "mean";
		dataColumn.ReadOnly = true;
		dataColumn.Unique = false;
		((DataColumnCollection)myTbl.Columns).Add(dataColumn);
		DataColumn dataColumn2 = new DataColumn();
		dataColumn2.DataType = Type.GetType("System.String");
		dataColumn2.ColumnName = "5% percentile";
		dataColumn2.ReadOnly = true;
		dataColumn2.Unique = false;
		((DataColumnCollection)myTbl.Columns).Add(dataColumn2);
		DataColumn dataColumn3 = new DataColumn();
		dataColumn3.DataType = Type.GetType("System.String");
		dataColumn3.ColumnName = "median";
		dataColumn3.ReadOnly = true;
		dataColumn3.Unique = false;
		((DataColumnCollection)myTbl.Columns).Add(dataColumn3);
		DataColumn dataColumn4 = new DataColumn();
		dataColumn4.DataType = Type.GetType("System.String");
		dataColumn4.ColumnName = "95% percentile";
		dataColumn4.ReadOnly = true;
		dataColumn4.Unique = false;
		((DataColumnCollection)myTbl.Columns).Add(dataColumn4);
		// The row count follows CIValid, so cCalib must have at least as many entries.
		if (0 < a.CIValid.Count)
		{
			int num = 0;
			do
			{
				DataRow dataRow = myTbl.NewRow();
				// Adds 1 before taking log10, so a zero value shows as 0 instead of minus
				// infinity; a concentration of 99 shows as 2.0000.
				double num2 = Math.Log10(a.cCalib[num] + 1.0);
				dataRow[0] = num2.ToString("N4");
				double num3 = Math.Log10(a.CIValid[num][0] + 1.0);
				dataRow[1] = num3.ToString("N4");
				double num4 = Math.Log10(a.CIValid[num][1] + 1.0);
				dataRow[2] = num4.ToString("N4");
				num4 = Math.Log10(a.CIValid[num][2] + 1.0);
				dataRow[3] = num4.ToString("N4");
				myTbl.Rows.Add(dataRow);
				num++;
			}
			while (num < a.CIValid.Count);
		}
	}

	internal static void createDataTable_Target(analyte a, DataTable myTbl)
	{
		DataColumn dataColumn = new DataColumn();
		dataColumn.DataType = Type.GetType("System.String");
		dataColumn.ColumnName = "Sample_ID";
		dataColumn.ReadOnly = true;
		dataColumn.Unique = false;
		((DataColumnCollection)myTbl.Columns).Add(dataColumn);
		DataColumn dataColumn2 = new DataColumn();
		dataColumn2.DataType = Type.GetType("System.String");
		dataColumn2.ColumnName = "5% percentile";
		dataColumn2.ReadOnly = true;
		dataColumn2.Unique = false;
		((DataColumnCollection)myTbl.Columns).Add(dataColumn2);
		DataColumn dataColumn3 = new DataColumn();
		dataColumn3.DataType = Type.GetType("System.String");
		dataColumn3.ColumnName = "median";
		dataColumn3.ReadOnly = true;
		dataColumn3.Unique = false;
		((DataColumnCollection)myTbl.Columns).Add(dataColumn3);
		DataColumn dataColumn4 = new DataColumn();
		dataColumn4.DataType = Type.GetType("System.String");
		dataColumn4.ColumnName = "95% percentile";
		dataColumn4.ReadOnly = true;
		dataColumn4.Unique = false;
		((DataColumnCollection)myTbl.Columns).Add(dataColumn4);
		// The row count follows CITarg, so ID must have at least as many entries. Unlike the
		// validation table, these values are shown unscaled, not in log10.
		if (0 < a.CITarg.Count)
		{
			int num = 0;
			do
			{
				DataRow dataRow = myTbl.NewRow();
				dataRow[0] = a.ID[num];
				double num2 = a.CITarg[num][0];
				dataRow[1] = num2.ToString("N4");
				double num3 = a.CITarg[num][1];
				dataRow[2] = num3.ToString("N4");
				num3 = a.CITarg[num][2];
				dataRow[3] = num3.ToString("N4");
				myTbl.Rows.Add(dataRow);
				num++;
			}
			while (num < a.CITarg.Count);
		}
	}
}

/*
 * Starts the Windows Forms application and holds static helpers that turn calibration data into
 * chart points and string DataTables. The data is read by index: cCalib holds one concentration
 * per level, fCalib one list of replicate responses per level, and CIValid and CITarg hold three
 * values per level or sample, which the tables label as 5% percentile, median and 95% percentile.
 * The chart helpers clear every series and then fill series by position, so the chart must already
 * hold enough series. MarshalString hands a managed string to a native string object through
 * assign.
 */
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

	/// <summary>
	/// The float wrappers widen to double and narrow the result back; zero gives negative infinity
	/// and negatives give NaN.
	/// </summary>
	internal static float log(float _Xx)
	{
		return (float)Math.Log((double)_Xx);
	}

	internal static float log10(float _Xx)
	{
		return (float)Math.Log10((double)_Xx);
	}

	/// <summary>
	/// The scan starts from arr[0] and needs n &gt;= 1, since the first element is read even when n
	/// is 0; for {3, 7, 5} it returns 7.
	/// </summary>
	internal static unsafe float max_in_array(float* arr, int n)
	{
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

	/// <summary>
	/// Mirrors max_in_array with the comparison reversed and has the same n &gt;= 1 precondition.
	/// </summary>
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
		// Only the first element of pan.a is plotted; the mode argument is not read.
		for (int s = 0; s < cht.Series.Count; s++)
		{
			cht.Series[s].Points.Clear();
		}
		int nPoints = 0;
		for (int i = 0; i < pan.a[0].fCalib.Count; i++)
		{
			nPoints += pan.a[0].fCalib[i].Count;
		}
		float[] fx = new float[nPoints];
		int iPoint = 0;
		// Series[0] gets one scatter point per replicate at (log10 concentration, response), and
		// fx repeats the level's concentration once per replicate.
		for (int i = 0; i < pan.a[0].fCalib.Count; i++)
		{
			for (int j = 0; j < pan.a[0].fCalib[i].Count; j++)
			{
				fx[iPoint] = (float)pan.a[0].cCalib[i];
				float response = (float)pan.a[0].fCalib[i][j];
				cht.Series[0].Points.AddXY((float)Math.Log10(fx[iPoint]), response);
				iPoint++;
			}
		}
		if (nPoints > 0)
		{
			float xMax;
			float xMin;
			// fx is pinned only while the pointer scans run; both scans read nPoints elements, so
			// they rely on nPoints > 0.
			fixed (float* p = fx)
			{
				xMax = max_in_array(p, nPoints);
				xMin = min_in_array(p, nPoints);
			}
			// The 500 curve samples run from xMin up to just below xMax; with xMin 1 and xMax 1001
			// the step is 2, giving concentrations 1, 3, ..., 999.
			for (int k = 0; k < 500; k++)
			{
				float conc = (float)(((double)xMax - (double)xMin) / 500.0 * k + xMin);
				float expectVal = (float)pan.getExpectVal(0, conc);
				cht.Series[1].Points.AddXY((float)Math.Log10(conc), expectVal);
			}
		}
		return 0;
	}

	internal static int draw_validation(panel pan, ValueType mode, Chart cht)
	{
		for (int v = 0; v < cht.Series.Count; v++)
		{
			cht.Series[v].Points.Clear();
		}
		// The loop is bounded by fCalib.Count but indexes cCalib and CIValid, so both need at
		// least that many entries. Series 0 to 2 take the lower, middle and upper values on a
		// log10 scale, and Series[3] gets the diagonal y = x.
		for (int ui = 0; ui < pan.a[0].fCalib.Count; ui++)
		{
			float logConc = (float)Math.Log10(pan.a[0].cCalib[ui]);
			List<double> ci = pan.a[0].CIValid[ui];
			float logMedian = (float)Math.Log10(ci[1]);
			float logLower = (float)Math.Log10(ci[0]);
			float logUpper = (float)Math.Log10(ci[2]);
			cht.Series[0].Points.AddXY(logConc, logLower);
			cht.Series[1].Points.AddXY(logConc, logMedian);
			cht.Series[2].Points.AddXY(logConc, logUpper);
			cht.Series[3].Points.AddXY(logConc, logConc);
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
	/// pointer and length to assign, then frees the buffer, so assign must not keep the pointer
	/// after it returns.
	/// </summary>
	internal static unsafe void MarshalString(string s, std.basic_string* os)
	{
		// The ANSI conversion uses the system code page, so the byte length can differ from
		// s.Length.
		IntPtr intPtr = Marshal.StringToHGlobalAnsi(s);
		sbyte* ptr = (sbyte*)intPtr.ToPointer();
		sbyte* ptr2 = ptr;
		while (*ptr2 != 0)
		{
			ptr2++;
		}
		int len = (int)(ptr2 - ptr);
		assign(os, ptr, (uint)len);
		Marshal.FreeHGlobal(intPtr);
	}

	internal static void createDataTable(analyte a, DataTable myTbl)
	{
		// nReps is the largest replicate count; shorter levels leave their trailing cells empty.
		int nReps = 0;
		for (int i = 0; i < a.fCalib.Count; i++)
		{
			if (nReps < a.fCalib[i].Count)
			{
				nReps = a.fCalib[i].Count;
			}
		}
		DataColumn dataColumn = new DataColumn();
		dataColumn.DataType = Type.GetType("System.String");
		dataColumn.ColumnName = a.name;
		dataColumn.ReadOnly = true;
		dataColumn.Unique = false;
		// Adding a column whose name already exists throws, so the table should start without
		// these columns.
		myTbl.Columns.Add(dataColumn);
		for (int k = 0; k < nReps; k++)
		{
			dataColumn = new DataColumn();
			dataColumn.DataType = Type.GetType("System.String");
			dataColumn.ColumnName = "Response" + k.ToString();
			dataColumn.ReadOnly = true;
			dataColumn.Unique = false;
			myTbl.Columns.Add(dataColumn);
		}
		for (int i = 0; i < a.fCalib.Count; i++)
		{
			DataRow dataRow = myTbl.NewRow();
			dataRow[0] = a.cCalib[i].ToString();
			for (int j = 0; j < a.fCalib[i].Count; j++)
			{
				dataRow[j + 1] = a.fCalib[i][j].ToString();
			}
			myTbl.Rows.Add(dataRow);
		}
	}

	internal static void createDataTable_Std(analyte a, DataTable myTbl)
	{
		DataColumn dataColumn = new DataColumn();
		dataColumn.DataType = Type.GetType("System.String");
		dataColumn.ColumnName = "mean";
		dataColumn.ReadOnly = true;
		dataColumn.Unique = false;
		myTbl.Columns.Add(dataColumn);
		DataColumn dataColumn2 = new DataColumn();
		dataColumn2.DataType = Type.GetType("System.String");
		dataColumn2.ColumnName = "5% percentile";
		dataColumn2.ReadOnly = true;
		dataColumn2.Unique = false;
		myTbl.Columns.Add(dataColumn2);
		DataColumn dataColumn3 = new DataColumn();
		dataColumn3.DataType = Type.GetType("System.String");
		dataColumn3.ColumnName = "median";
		dataColumn3.ReadOnly = true;
		dataColumn3.Unique = false;
		myTbl.Columns.Add(dataColumn3);
		DataColumn dataColumn4 = new DataColumn();
		dataColumn4.DataType = Type.GetType("System.String");
		dataColumn4.ColumnName = "95% percentile";
		dataColumn4.ReadOnly = true;
		dataColumn4.Unique = false;
		myTbl.Columns.Add(dataColumn4);
		// Rows follow CIValid.Count while cCalib is indexed alongside it. Every value is shown as
		// log10(x + 1) with four decimals, so 0 shows as 0.0000 and 9 as 1.0000.
		for (int i = 0; i < a.CIValid.Count; i++)
		{
			DataRow dataRow = myTbl.NewRow();
			dataRow[0] = Math.Log10(a.cCalib[i] + 1.0).ToString("N4");
			dataRow[1] = Math.Log10(a.CIValid[i][0] + 1.0).ToString("N4");
			dataRow[2] = Math.Log10(a.CIValid[i][1] + 1.0).ToString("N4");
			dataRow[3] = Math.Log10(a.CIValid[i][2] + 1.0).ToString("N4");
			myTbl.Rows.Add(dataRow);
		}
	}

	internal static void createDataTable_Target(analyte a, DataTable myTbl)
	{
		DataColumn dataColumn = new DataColumn();
		dataColumn.DataType = Type.GetType("System.String");
		dataColumn.ColumnName = "Sample_ID";
		dataColumn.ReadOnly = true;
		dataColumn.Unique = false;
		myTbl.Columns.Add(dataColumn);
		DataColumn dataColumn2 = new DataColumn();
		dataColumn2.DataType = Type.GetType("System.String");
		dataColumn2.ColumnName = "5% percentile";
		dataColumn2.ReadOnly = true;
		dataColumn2.Unique = false;
		myTbl.Columns.Add(dataColumn2);
		DataColumn dataColumn3 = new DataColumn();
		dataColumn3.DataType = Type.GetType("System.String");
		dataColumn3.ColumnName = "median";
		dataColumn3.ReadOnly = true;
		dataColumn3.Unique = false;
		myTbl.Columns.Add(dataColumn3);
		DataColumn dataColumn4 = new DataColumn();
		dataColumn4.DataType = Type.GetType("System.String");
		dataColumn4.ColumnName = "95% percentile";
		dataColumn4.ReadOnly = true;
		dataColumn4.Unique = false;
		myTbl.Columns.Add(dataColumn4);
		// Unlike createDataTable_Std, target values are written without the log transform, and ID
		// must have an entry for each CITarg row.
		for (int i = 0; i < a.CITarg.Count; i++)
		{
			DataRow dataRow = myTbl.NewRow();
			dataRow[0] = a.ID[i];
			dataRow[1] = a.CITarg[i][0].ToString("N4");
			dataRow[2] = a.CITarg[i][1].ToString("N4");
			dataRow[3] = a.CITarg[i][2].ToString("N4");
			myTbl.Rows.Add(dataRow);
		}
	}
}

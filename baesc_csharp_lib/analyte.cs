/*
 * Holds one analyte's calibration data, fitted parameters and credible intervals, and writes them
 * out as tab-separated text. output() writes name-target.txt only when targetMode equals
 * TARGETMODE. It always writes name-validate.txt from cCalib and CIValid, so those lists must be
 * filled and index-aligned before it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using System.IO;

namespace baesc_csharp_lib
{
	public class analyte
	{
		/// <summary>
		/// The targetMode value that turns on the target file; the constructor sets targetMode to
		/// 0, so that file is off by default.
		/// </summary>
		private const int TARGETMODE = 1;

		/// <summary>
		/// Kinds of target data; TARGMODE_OBS (observed target replicates) is the targetMode that
		/// output() writes the target file for.
		/// </summary>
		public enum TARGTYPE
		{
			TARGMODE_OBS = TARGETMODE
		}

		/// <summary>
		/// Static, so it is shared by every analyte; each name becomes a header column of the
		/// target file.
		/// </summary>
		public static List<string> factor_names = new List<string>();
		public int targetMode;
		public string name;
		public List<double> param_v;
		public List<string> ID;
		public List<double> cCalib;
		public List<List<double> > fCalib;
		public List<List<double> > CITarg;
		public List<List<double> > fTarg;
		public List<List<double> > CIValid;
		public List<double> fTargMean;
		public List<double> fTargVar;
		public List<double> fCalMean;
		public List<double> fCalVar;
		public double fCalMax;
		public double fCalMin;
		public double cCalMedian;
		public double fCalMean_log;
		public double cCalMean;
		public List<double> parSample;

		
		public void output()
		{

			StreamWriter sw;

			string idFile = "-target.txt";
			string fileName = name + idFile;

			if (targetMode == TARGETMODE)
			{
				FileInfo fi = new FileInfo(fileName);
				sw = fi.CreateText();
				string line = "sample\t";

				for (int i = 0;i < factor_names.Count();i++)
				{
					line += factor_names[i];
					line += "\t";
				}

				line += "05th.percentile\tmedian\t95th.percentile";
				sw.WriteLine(line);

				for (int j = 0;j < ID.Count();j++)
				{
					sw.Write(ID[j] + "\t");
					// CITarg[j] must hold at least three values, written as the 5th percentile,
					// median and 95th percentile columns.
					sw.Write(CITarg[j][0].ToString("N4") + "\t" + CITarg[j][1].ToString("N4") + "\t" + CITarg[j][2].ToString("N4") + "\r\n");
				}

				sw.Close();
			}

			idFile = "-validate.txt";
			fileName = name + idFile;
			
			FileInfo fi2 = new FileInfo(fileName);
			sw = fi2.CreateText();
			sw.WriteLine("mean\t05th.percentile\tmedian\t95th.percentile");

            for (int i = 0; i < cCalib.Count(); i++)
            {
                // Each value is written as log10(v + 1), so 0 maps to 0 and 99 maps to 2; CIValid
                // needs a row for every cCalib entry.
                sw.Write(Math.Log10(cCalib[i] + 1).ToString("N6") + "\t" + Math.Log10(CIValid[i][0] + 1).ToString("N6") + "\t" + Math.Log10(CIValid[i][1] + 1).ToString("N6") + "\t" + Math.Log10(CIValid[i][2] + 1).ToString("N6") + "\r\n");

            }
            
            sw.Close();
			
		}

		public analyte()
		{
			targetMode = 0;
			param_v = new List<double>();
			ID = new List<string>();
			cCalib = new List<double>();
			fCalib = new List<List<double> >();
			CITarg = new List<List<double> >();
			CIValid = new List<List<double> >();
			fTargMean = new List<double>();
			fTargVar = new List<double>();
			fTarg = new List<List<double>>();
			fCalMean = new List<double>();
			fCalVar = new List<double>();
			parSample = new List<double>();
		}
	}
}

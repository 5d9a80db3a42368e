using System;
using System.IO;
using Xunit;

// The library writes its result files to the working directory, which the tests move between.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class Data
{
	internal static readonly double[] levels = { 1, 3, 9, 27, 81, 243, 729 };
	internal static readonly double[] targets = { 5, 20, 60 };

	// 5-parameter logistic with A 20000, B 100, C 50, D -1.2 and E 1.
	internal static double logistic(double x)
	{
		return 100 + 19900 / Math.Pow(1 + Math.Pow(x / 50, -1.2), 1);
	}

	// The cubic spline's own form, log Y linear in X.
	internal static double logLinear(double x)
	{
		return 200 * Math.Exp(0.04 * x);
	}

	internal static void enterNewFolder()
	{
		string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Directory.CreateDirectory(folder);
		Directory.SetCurrentDirectory(folder);
	}

	/// <summary>
	/// Writes a calibration file, or with sampleIds a target file: a header whose third cell names
	/// the analyte, then a row a concentration whose third cell is the concentration or "S" and
	/// the concentration, followed by reps responses with up to 3% noise.
	/// </summary>
	internal static void write(string file, double[] concs, Func<double, double> curve, int reps, bool sampleIds)
	{
		Random random = new Random(7);
		using (StreamWriter sw = new StreamWriter(file))
		{
			sw.WriteLine("Well\tType\tIL6");
			foreach (double c in concs)
			{
				sw.Write("W\tT\t" + (sampleIds ? "S" : "") + c);
				for (int k = 0; k < reps; k++)
					sw.Write("\t" + (curve(c) * (1 + 0.03 * (2 * random.NextDouble() - 1))).ToString("F1"));
				sw.WriteLine();
			}
		}
	}
}

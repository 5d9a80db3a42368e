/*
 * Tests the library's panels in the same call order as the main window: read, stats, MCMC,
 * validate, confInt, then output. ReadTests write small hand-made files to a fresh temporary
 * folder for each test. The longer fits run once in fixtures: LogisticRun is shared through the
 * "logistic run" collection, while SplineRun and SplineFit are class fixtures. Each fixture moves
 * into its own folder before the library writes result files there. RunConfIntTests subclass the
 * panels with a scripted confInt to check the retry rule in run_confInt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using baesc_csharp_lib;
using Xunit;

public class ReadTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so each test gets new files. The calibration
	/// levels 2.5, 10, 40 and 160 have 2, 1, 2 and 2 responses; target S1 has two responses and S2
	/// has one.
	/// </summary>
	public ReadTests()
	{
		Data.enterNewFolder();
		File.WriteAllText("cal.txt", "Well\tType\tIL6\nA1\tStd\t2.5\t100\t400\nA2\tStd\t10\t300\nA3\tStd\t40\t900\t1000\nA4\tStd\t160\t5000\t5100\n");
		File.WriteAllText("tgt.txt", "Well\tType\tIL6\nB1\tSmp\tS1\t500\t520\nB2\tSmp\tS2\t900\n");
	}

	[Fact]
	public void ReadCalibrationData_ReadsNameLevelsAndReplicates_AndReportsBadFiles()
	{
		p_logistic_5p pan = new p_logistic_5p();
		Assert.Equal(0, pan.readCalibrationData("cal.txt"));
		Assert.Equal("IL6", pan.a[0].name);
		// cCalib takes each row's third cell, and fCalib takes the remaining cells of that row.
		Assert.Equal(new double[] { 2.5, 10, 40, 160 }, pan.a[0].cCalib);
		Assert.Equal(new double[] { 100, 400 }, pan.a[0].fCalib[0]);
		Assert.Equal(new double[] { 300 }, pan.a[0].fCalib[1]);

		Assert.Equal(-1, new p_logistic_5p().readCalibrationData("missing.txt"));
		File.WriteAllText("badConc.txt", "Well\tType\tIL6\nA1\tStd\tlow\t100\n");
		// A non-numeric concentration and a non-numeric response both give -2.
		Assert.Equal(-2, new p_logistic_5p().readCalibrationData("badConc.txt"));
		File.WriteAllText("badResponse.txt", "Well\tType\tIL6\nA1\tStd\t2.5\t100\tn/a\n");
		Assert.Equal(-2, new p_logistic_5p().readCalibrationData("badResponse.txt"));
	}

	[Fact]
	public void ReadTargetData_ReadsSamples_AndReportsAMissingFile()
	{
		p_logistic_5p pan = new p_logistic_5p();
		pan.readCalibrationData("cal.txt");
		Assert.Equal(0, pan.readTargetData("tgt.txt"));
		Assert.Equal(new[] { "S1", "S2" }, pan.a[0].ID);
		// nTargPts counts the target rows, here S1 and S2.
		Assert.Equal(2, pan.nTargPts);
		Assert.Equal(new double[] { 500, 520 }, pan.a[0].fTarg[0]);
		Assert.Equal((int)analyte.TARGTYPE.TARGMODE_OBS, pan.a[0].targetMode);

		p_logistic_5p pan2 = new p_logistic_5p();
		pan2.readCalibrationData("cal.txt");
		Assert.Equal(-1, pan2.readTargetData("missing.txt"));
	}

	[Fact]
	public void Stats_TakesGeometricMeansAndTheUpperMedian()
	{
		p_logistic_5p pan = new p_logistic_5p();
		pan.readCalibrationData("cal.txt");
		pan.readTargetData("tgt.txt");
		pan.stats();
		analyte an = pan.a[0];
		// The geometric mean of 100 and 400 is sqrt(40000) = 200.
		Assert.Equal(200, an.fCalMean[0], 6);
		// The single-replicate level adds no variance; a single-replicate target gets 0.1.
		Assert.Equal(3, an.fCalVar.Count);
		Assert.Equal(0.1, an.fTargVar[1]);
		// With levels 2.5, 10, 40 and 160, the two middle values are 10 and 40, and the upper one,
		// 40, is taken.
		Assert.Equal(40, an.cCalMedian);
		// The minimum and maximum are taken over all responses of all levels: 100 and 5100.
		Assert.Equal(100, an.fCalMin);
		Assert.Equal(5100, an.fCalMax);
	}
}

/// <summary>
/// One logistic run as the main window makes it: read, fit with the trace, validate, estimate
/// the targets and write the results.
/// </summary>
public class LogisticRun
{
	public p_logistic_5p pan = new p_logistic_5p();

	/// <summary>
	/// Writes seven levels with three replicates each and three targets with two each. Data.write
	/// seeds its noise with 7, so the files are the same on every run.
	/// </summary>
	public LogisticRun()
	{
		Data.enterNewFolder();
		Data.write("cal.txt", Data.levels, Data.logistic, 3, false);
		Data.write("tgt.txt", Data.targets, Data.logistic, 2, true);
		pan.readCalibrationData("cal.txt");
		pan.readTargetData("tgt.txt");
		pan.set_burn_in_steps(2000);
		pan.set_posterior_output(true);
		pan.stats();
		pan.MCMC(0);
		pan.validate(0);
		double[] z = new double[3];
		for (int j = 0; j < pan.a[0].fTarg.Count; j++)
		{
			pan.confInt(0, pan.a[0].fTarg[j], ref z);
			pan.a[0].CITarg[j] = new List<double>(z);
		}
		pan.output(0);
	}
}

/// <summary>
/// Both LogisticTests and ModuleTests join this collection, so the 2000-step fit runs once for
/// both.
/// </summary>
[CollectionDefinition("logistic run")]
public class LogisticRunCollection : ICollectionFixture<LogisticRun>
{
}

[Collection("logistic run")]
public class LogisticTests
{
	private readonly p_logistic_5p pan;

	public LogisticTests(LogisticRun run)
	{
		pan = run.pan;
	}

	[Fact]
	public void MCMC_FitsTheCurveToTheLevels()
	{
		for (int j = 0; j < Data.levels.Length; j++)
			Assert.InRange(pan.getExpectVal(0, Data.levels[j]) / pan.a[0].fCalMean[j], 0.8, 1.25);
		string[] lines = File.ReadAllLines("IL6-params.txt");
		// The first cell of each line of the parameter file names its row.
		Assert.Equal(new[] { "model", "A", "B", "C", "D", "E", "tau", "SS" }, lines.Select(l => l.Split('\t')[0]));
	}

	[Fact]
	public void Validate_EstimatesEachMidRangeLevel()
	{
		// Levels 3 to 81; near the upper plateau a response gives a wide interval.
		for (int j = 1; j < 5; j++)
		{
			List<double> ci = pan.a[0].CIValid[j];
			Assert.InRange(ci[1] / Data.levels[j], 0.5, 2);
			Assert.True(ci[0] <= ci[1] && ci[1] <= ci[2]);
		}
	}

	[Fact]
	public void ConfInt_EstimatesEachTarget()
	{
		for (int j = 0; j < Data.targets.Length; j++)
			Assert.InRange(pan.a[0].CITarg[j][1] / Data.targets[j], 0.5, 2);
	}

	[Fact]
	public void Output_WritesTheValidationAndTargetFiles()
	{
		string[] validate = File.ReadAllLines("IL6-validate.txt");
		Assert.Equal(1 + Data.levels.Length, validate.Length);
		// File row 3 is level index 2, concentration 9, so the first cell is log10(10) formatted
		// as "1.000000".
		Assert.Equal(Math.Log10(Data.levels[2] + 1).ToString("N6"), validate[3].Split('\t')[0]);
		Assert.Equal(Math.Log10(pan.a[0].CIValid[2][1] + 1).ToString("N6"), validate[3].Split('\t')[2]);
		string[] target = File.ReadAllLines("IL6-target.txt");
		Assert.Equal(1 + Data.targets.Length, target.Length);
		// Row 2 is the second target, whose ID Data.write made from "S" and 20.
		Assert.Equal(new[] { "S20", pan.a[0].CITarg[1][0].ToString("N4"), pan.a[0].CITarg[1][1].ToString("N4"), pan.a[0].CITarg[1][2].ToString("N4") }, target[2].Split('\t'));
	}

	[Fact]
	public void MCMC_WritesThePosteriorTrace()
	{
		string[] lines = File.ReadAllLines("IL6-params_posterior.txt");
		Assert.Equal("steps\tA\tB\tC\tD\tE\ttau", lines[0]);
		// One header line plus one line per burn-in step gives 2001 lines, each with seven
		// columns.
		Assert.Equal(1 + 2000, lines.Length);
		Assert.Equal(7, lines[2000].Split('\t').Length);
	}
}

/// <summary>
/// A cubic-spline run on data of the model's own form, with the trace.
/// </summary>
public class SplineRun
{
	public p_cubicSpline_4p pan = new p_cubicSpline_4p();

	/// <summary>
	/// The levels 2, 6, 20 and 60 follow the model's own log-linear form. The targets are 11 and
	/// 35. Only the fit runs; there is no validate or output step.
	/// </summary>
	public SplineRun()
	{
		Data.enterNewFolder();
		Data.write("cal.txt", new double[] { 2, 6, 20, 60 }, Data.logLinear, 3, false);
		Data.write("tgt.txt", new double[] { 11, 35 }, Data.logLinear, 2, true);
		pan.readCalibrationData("cal.txt");
		pan.readTargetData("tgt.txt");
		pan.set_burn_in_steps(2000);
		pan.set_posterior_output(true);
		pan.stats();
		pan.MCMC(0);
	}
}

public class SplineTests : IClassFixture<SplineRun>
{
	private readonly p_cubicSpline_4p pan;

	public SplineTests(SplineRun run)
	{
		pan = run.pan;
	}

	[Fact]
	public void LogLikelihood_WithATarget_IsHigherAtItsTrueConcentration()
	{
		analyte an = pan.a[0];
		// The same responses, from the target at concentration 11, are scored at 11 and at 60.
		double atTruth = pan.logLikelihood(pan.nCalPts, an.param_v, an.fCalib, an.cCalib, an.fTarg[0], 11);
		double farOff = pan.logLikelihood(pan.nCalPts, an.param_v, an.fCalib, an.cCalib, an.fTarg[0], 60);
		Assert.True(atTruth > farOff);
	}

	[Fact]
	public void ConfInt_PlacesATargetBetweenTwoLevelsNearerToItThanToEither()
	{
		double[] z = new double[3];
		pan.confInt(0, pan.a[0].fTarg[0], ref z);
		// Target 11 lies between levels 6 and 20. The bounds 8.5 and 15.5 are the midpoints from
		// 11 to each level. For 35, between 20 and 60, the midpoints are 27.5 and 47.5.
		Assert.InRange(z[1], 8.5, 15.5);
		pan.confInt(0, pan.a[0].fTarg[1], ref z);
		Assert.InRange(z[1], 27.5, 47.5);
	}

	[Fact]
	public void MCMC_WritesATraceWhoseHeaderMatchesItsColumns()
	{
		string[] lines = File.ReadAllLines("IL6-params_posterior.txt");
		Assert.Equal("steps\tA\tB\tsigma\trho", lines[0]);
		Assert.Equal(5, lines[2000].Split('\t').Length);
	}

}

/// <summary>
/// A cubic-spline fit to the logistic levels, which span a wider range than the model's own form.
/// </summary>
public class SplineFit
{
	/// <summary>
	/// Seven levels with no target file and no trace.
	/// </summary>
	public p_cubicSpline_4p spline = new p_cubicSpline_4p();

	public SplineFit()
	{
		Data.enterNewFolder();
		Data.write("cal.txt", Data.levels, Data.logistic, 3, false);
		spline.readCalibrationData("cal.txt");
		spline.set_burn_in_steps(2000);
		spline.stats();
		spline.MCMC(0);
	}
}

public class SplineFitTests : IClassFixture<SplineFit>
{
	private readonly p_cubicSpline_4p spline;

	public SplineFitTests(SplineFit fit)
	{
		spline = fit.spline;
	}

	[Fact]
	public void MCMC_FitsTheCurveToLogisticLevels()
	{
		for (int j = 0; j < Data.levels.Length; j++)
			Assert.InRange(spline.getExpectVal(0, Data.levels[j]) / spline.a[0].fCalMean[j], 0.8, 1.25);
		Assert.Equal("sigma", File.ReadAllLines("IL6-params.txt")[3].Split('\t')[0]);
	}

	[Fact]
	public void GetExpectVal_FollowsRefitParameters()
	{
		// The fit has predicted once already, for the sum of squares in IL6-params.txt.
		p_cubicSpline_4p refit = new p_cubicSpline_4p();
		// refit holds the same analyte object, so the doubled param_v[3] reaches both panels. The
		// value is halved back before the assert, so the class fixture is restored even if the
		// assert fails.
		refit.a.Add(spline.a[0]);
		spline.a[0].param_v[3] *= 2;
		double expected = refit.getExpectVal(0, 100), got = spline.getExpectVal(0, 100);
		spline.a[0].param_v[3] /= 2;
		Assert.Equal(expected, got, 6);
	}

	[Fact]
	public void ConfInt_HalvesItsProposalWidthAndNotTheModelsSigma()
	{
		// At level 81 few proposals are accepted after burn-in. The trace shows the model's state.
		double[] z = new double[3];
		// fCalib[4] holds the replicates at level 81. The trace is then saved for one step and
		// compared with param_v[2]. A halved value would give a ratio near 0.5, below the 0.65
		// bound.
		spline.confInt(0, spline.a[0].fCalib[4], ref z);
		spline.initialize_trace_array(1);
		spline.save_trace_value(0);
		Assert.True(spline.posterior_array[2] / spline.a[0].param_v[2] > 0.65);
	}
}

public class RunConfIntTests
{
	// Each confInt call hands out the next median in turn, so that run_confInt's choice shows.
	private static readonly double[] medians = { 1000, 15, 9, 9, 9, 9, 9, 9, 9, 9 };

	/// <summary>
	/// Returns half, the median itself and double as the three bounds, taking the next median from
	/// the shared list on each call.
	/// </summary>
	private class ScriptedLogistic : p_logistic_5p
	{
		public int calls;

		public override void confInt(int iA, List<double> x, ref double[] cPtr)
		{
			double m = medians[calls++];
			cPtr[0] = m / 2;
			cPtr[1] = m;
			cPtr[2] = m * 2;
		}
	}

	private class ScriptedSpline : p_cubicSpline_4p
	{
		public int calls;

		public override void confInt(int iA, List<double> x, ref double[] cPtr)
		{
			double m = medians[calls++];
			cPtr[0] = m / 2;
			cPtr[1] = m;
			cPtr[2] = m * 2;
		}
	}

	[Fact]
	public void RunConfInt_StopsAtTheFirstMedianWithinAFactorOf2OfConc()
	{
		double[] z = new double[3];
		List<double> responses = new List<double> { 5000, 5100 };
		ScriptedLogistic logistic = new ScriptedLogistic();
		// With conc 10, the first median, 1000, is more than twice 10, so a second call follows.
		// That call's median, 15, is within a factor of 2, so the result is 7.5, 15 and 30 after
		// two calls.
		logistic.run_confInt(0, 10, responses, ref z);
		Assert.Equal(2, logistic.calls);
		Assert.Equal(new double[] { 7.5, 15, 30 }, z);

		z = new double[3];
		ScriptedSpline spline = new ScriptedSpline();
		spline.run_confInt(0, 10, responses, ref z);
		Assert.Equal(2, spline.calls);
		Assert.Equal(new double[] { 7.5, 15, 30 }, z);
	}
}

// Stand-in for the Troschuetz.Random package, which NuGet does not serve here: only the members
// that baesc_csharp_lib calls, with the sampling handed on to MathNet.Numerics.Distributions.
using System;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Random;

namespace Troschuetz.Random
{
	/// <summary>
	/// Normal distribution of mean Mu and standard deviation Sigma (0 and 1 unless set).
	/// </summary>
	public class NormalDistribution
	{
		// Each instance draws from its own generator, seeded apart so instances made at once differ.
		private readonly System.Random generator = new System.Random(RandomSeed.Robust());

		public double Mu = 0;
		public double Sigma = 1;

		public double NextDouble()
		{
			return Normal.Sample(generator, Mu, Sigma);
		}
	}

	/// <summary>
	/// Uniform distribution on [Alpha, Beta] (0 and 1 unless set).
	/// </summary>
	public class ContinuousUniformDistribution
	{
		private readonly System.Random generator = new System.Random(RandomSeed.Robust());

		public double Alpha = 0;
		public double Beta = 1;

		public double NextDouble()
		{
			return ContinuousUniform.Sample(generator, Alpha, Beta);
		}
	}
}

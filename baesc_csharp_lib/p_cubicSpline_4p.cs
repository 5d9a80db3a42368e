/*
 * Fits a calibration curve in which the log signal is a line A + B·c plus a Gaussian-process term
 * with a cubic-spline (integrated Wiener) covariance scaled by sigma and rho, then inverts the
 * curve to estimate an unknown concentration. reset_initial_parameters seeds the fields A, B,
 * sigma and rho from a least-squares fit and stores the starting log-likelihood in o_oldLL.
 * update_parameters then runs Metropolis steps through MCMCStep and appends the averaged
 * parameters to the analyte's param_v. confInt and getExpectVal read param_v[0..3], so
 * update_parameters must run first, and confInt overwrites the shared chain fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using Troschuetz.Random;
using System.IO;

namespace baesc_csharp_lib
{
    public class p_cubicSpline_4p : panel
    {
        /// <summary>
        /// Starting values for the chain fields below. reset_initial_parameters replaces A, B and
        /// sigma with a least-squares fit but sets rho back to _rho, which confInt also reuses as
        /// the step scale for the concentration and for B.
        /// </summary>
        private const double _A = 8000;
        private const double _B = 1800;
        private const double _sigma = 200;
        private const double _rho = 0.01;

        /// <summary>
        /// Current state of the Metropolis chain, shared by MCMCStep, confInt, update_parameters
        /// and save_trace_value.
        /// </summary>
        double A;
        double B;
        double sigma;
        double rho;

        /// <summary>
        /// Log-likelihood of the current chain state; MCMCStep compares each proposal against it,
        /// so reset_initial_parameters must set it before the first step.
        /// </summary>
        double o_oldLL;

        /// <summary>
        /// Linear scan for the smallest value; an empty list throws on vec[0].
        /// </summary>
        private double min(List<double> vec)
        {
            double val = vec[0];

            for (int i = 0; i < vec.Count(); i++)
            {
                if ((val - vec[i]) > 0)
                {
                    val = vec[i];
                }
            }

            return (val);
        }

        /// <summary>
        /// Linear scan for the largest value; an empty list throws on vec[0].
        /// </summary>
        private double max(List<double> vec)
        {
            double val = vec[0];

            for (int i = 0; i < vec.Count(); i++)
            {
                if ((val - vec[i]) < 0)
                {
                    val = vec[i];
                }
            }

            return (val);
        }

        public p_cubicSpline_4p()
            : base()
        {
            A = _A;
            B = _B;
            sigma = _sigma;
            rho = _rho;
            parSampleSize = 4;
        }

        /// <summary>
        /// The calibration log-likelihood below, with the target replicates ff_target appended as
        /// one more row at concentration cc_target.
        /// </summary>
        public override double logLikelihood(int nPt, List<double> para, List<List<double> > ff, List<double> cc, List<double> ff_target, double cc_target)
		{
			// These are copies of the outer lists, so appending the target row leaves the caller's
			// calibration lists unchanged.
			List<List<double> > ffAll = new List<List<double> >(ff);
			List<double> ccAll = new List<double>(cc);
			ffAll.Add(ff_target);
			ccAll.Add(cc_target);
			return logLikelihood(nPt, para, ffAll, ccAll);
		}

        /// <summary>
        /// Gaussian log-likelihood of the log signals, −(ln det C + rᵀC⁻¹r)/2, without the constant
        /// term in ln(2π), which cancels in acceptance differences. Each replicate becomes its own
        /// point, paired with its row's concentration.
        /// </summary>
        public override double logLikelihood(int nPt, List<double> para, List<List<double> > ff, List<double> cc)
        {
            double v;
            double A = para[0];
            double B = para[1];
            double sigma = para[2];
            double rho = para[3];

            List<double> cVect = new List<double>();
            List<double> fVect = new List<double>();

            // Flattens the rows: with cc = {1, 2} and ff = {{a, b}, {c}}, cVect = {1, 1, 2} and
            // fVect = {a, b, c}.
            for (int i = 0; i < ff.Count(); i++)
            {
                for (int j = 0; j < ff[i].Count(); j++)
                {
                    cVect.Add(cc[i]);
                    fVect.Add(ff[i][j]);
                }
            }

            // The random fill only sizes the matrix; build_cov_matrix overwrites every entry.
            Matrix<double> cm = Matrix<double>.Build.Random(cVect.Count(), cVect.Count());
            Matrix<double> cm_inv;

            build_cov_matrix(ref cVect, sigma, rho, ref cm);

            cm_inv = cm.Inverse();
            double detCm = cm.Determinant();

            double lndetCm = Math.Log(detCm);

            // Sized placeholder; build_residual_matrix overwrites each row.
            Matrix<double> rm = Matrix<double>.Build.Random(fVect.Count(), 1);
            Matrix<double> rm_transpose;

            build_residual_matrix(ref cVect, ref fVect, A, B, ref rm);

            rm_transpose = rm.Clone();
            rm_transpose = rm_transpose.Transpose();

            // rᵀC⁻¹r is a 1×1 matrix, and [0, 0] takes its single value.
            v = (rm_transpose * cm_inv * rm)[0, 0];

            return (-1 * (lndetCm + v) / 2);
        }

        /// <summary>
        /// One Metropolis step on the calibration data alone. A and B move additively, while sigma
        /// and rho move through their logs, so they stay positive. The return value is the
        /// log-likelihood of whatever state the chain holds after the step.
        /// </summary>
        public override double MCMCStep(int iA)
        {

            bool accept = false;
            double xTest;
            List<double> paramList = new List<double>(4);
            double logAccept = o_oldLL;
            double param_min_alpha = A + 0.1 * zRand.NextDouble();
            double param_min_beta = B + 0.1 * zRand.NextDouble();
            double param_sigma = Math.Exp(Math.Log(sigma) + 0.05 * zRand.NextDouble());
            double param_rho = Math.Exp(Math.Log(rho) + 0.05 * zRand.NextDouble());

            paramList.Add(param_min_alpha);
            paramList.Add(param_min_beta);
            paramList.Add(param_sigma);
            paramList.Add(param_rho);

            xTest = logLikelihood(nCalPts, paramList, a[iA].fCalib, a[iA].cCalib);
            
            if (xTest > logAccept)
                accept = true;
            else
            {
                // A worse proposal passes with probability exp(xTest − logAccept); for example, a
                // drop of 2 is accepted when ln u < −2, which happens about 13.5% of the time.
                if (Math.Log(uRand.NextDouble()) < (xTest - logAccept))
                    accept = true;
                else
                    accept = false;
            }

            if (accept == true)
            {
                A = param_min_alpha;
                B = param_min_beta;
                sigma = param_sigma;
                rho = param_rho;

                o_oldLL = xTest;

                return (xTest);
            }
            else
            {
                return (logAccept);
            }
        }

        /// <summary>
        /// Seeds the chain from ordinary least squares of ln f on concentration and computes
        /// o_oldLL for that start. It relies on the analyte's cCalMean and fCalMean_log already
        /// being set.
        /// </summary>
        public override void reset_initial_parameters(int iA)
        {
            A = cal_alpha(iA);
            B = cal_beta(iA);
            sigma = cal_sigma(iA);
            rho = _rho;

            List<double> p = new List<double>(4);

            p.Add(A);
            p.Add(B);
            p.Add(sigma);
            p.Add(rho);

            o_oldLL = logLikelihood(nCalPts, p, a[iA].fCalib, a[iA].cCalib);
        }

        /// <summary>
        /// Slope Σ(c − c̄)(ln f − mean)/Σ(c − c̄)², summed over every replicate, so rows with more
        /// replicates weigh more. If every concentration equals cCalMean, den is 0 and the slope is
        /// not finite.
        /// </summary>
        private double cal_beta(int iA)
        {
            double num = 0;
            double den = 0;

            for (int i = 0; i < a[iA].cCalib.Count(); i++)
            {
                for (int j = 0; j < a[iA].fCalib[i].Count(); j++)
                {
                    num += (a[iA].cCalib[i] - a[iA].cCalMean) * (Math.Log(a[iA].fCalib[i][j]) - a[iA].fCalMean_log);
                    den += (a[iA].cCalib[i] - a[iA].cCalMean) * (a[iA].cCalib[i] - a[iA].cCalMean);
                }
            }

            return (num / den);
        }

        /// <summary>
        /// Intercept that puts the fitted line through the point (cCalMean, fCalMean_log).
        /// </summary>
        private double cal_alpha(int iA)
        {

            return ((a[iA].fCalMean_log - cal_beta(iA) * a[iA].cCalMean));
        }

        /// <summary>
        /// Mean squared residual of ln f about the fitted line, used as the starting sigma.
        /// cal_alpha and cal_beta are recomputed for each replicate but give the same values each
        /// time.
        /// </summary>
        private double cal_sigma(int iA)
        {
            double v = 0;
            int n = 0;

            for (int i = 0; i < a[iA].cCalib.Count(); i++)
            {
                for (int j = 0; j < a[iA].fCalib[i].Count(); j++)
                {
                    v += Math.Pow(Math.Log(a[iA].fCalib[i][j]) - cal_alpha(iA) - cal_beta(iA) * a[iA].cCalib[i], 2);
                    n++;
                }
            }

            return (v / n);
        }

        /// <summary>
        /// Runs confInt up to 10 times. It stops early when median = result[1]/conc lies
        /// between 0.5 and 2; otherwise it keeps the run whose ratio is closest to 1.
        /// </summary>
        public void run_confInt(int iA, double conc, List<double> fcalib_vec, ref double[] cPtr)
        {
            double [] result = new double[3];
            double[] finalResult = new double[3];

            // If no run is kept, the caller receives three zeros.
            finalResult[0] = finalResult[1] = finalResult[2] = 0;

            double best = 10000000;
            double median;

            for (int i = 0; i < 10; i++)
            {
                confInt(iA, fcalib_vec, ref result);
                median = result[1] / conc;

                if (median < 2 && median > 0.5)
                {
                    finalResult[0] = result[0];
                    finalResult[1] = result[1];
                    finalResult[2] = result[2];
                    break;
                }
                else
                {
                    // A run replaces the kept one when its ratio lies strictly between best and
                    // 1/best, which means nearer to 1 by factor. For example, best = 4 admits
                    // ratios in (0.25, 4), so 3 replaces it but 5 does not.
                    if (((median < best) && (median > (1 / best))) ||
                        ((median < (1 / best)) && (median > best))
                    )
                    {
                        best = median;
                        finalResult[0] = result[0];
                        finalResult[1] = result[1];
                        finalResult[2] = result[2];
                    }
                }
            }

            cPtr[0] = finalResult[0];
            cPtr[1] = finalResult[1];
            cPtr[2] = finalResult[2];
        }

        /// <summary>
        /// Samples the unknown concentration jointly with the four curve parameters, treating the
        /// target replicates x as one more calibration row at the proposed concentration. It
        /// returns the 5th, 50th and 95th percentiles in cPtr. The chain starts from cGuess and
        /// from param_v, so update_parameters must have run for iA.
        /// </summary>
        public override void confInt(int iA, List<double> x, ref double[] cPtr)
		{
			// Only the post-burn-in values of the last pass that runs reach the percentiles,
			// because each pass overwrites postValArray.
			int nPostIter = 10000;
			int nBurnInSteps = burn_in_steps;
			double[] postValArray;
			int aCount = 0;
			int aCount_post = 0;

			// Spread set on conf_Rand for the concentration proposal. It is halved while
			// acceptance stays low and stops shrinking once it is at or below 10⁻⁵.
			double delta = 1;
			double accept_rate = 0;
            double acceptTune = 1;

			postValArray = new double[nPostIter];
			
			List<double> cEsti = new List<double>(1);
			List<double> cEsti_old = new List<double>(1);

			cEsti.Add(0);
			cEsti[0] = cGuess(x, iA);

			cEsti_old.Add(0);
			List<double> paramList = new List<double>(4);

			paramList.Add(a[iA].param_v[0]);
			paramList.Add(a[iA].param_v[1]);
			paramList.Add(a[iA].param_v[2]);
			paramList.Add(a[iA].param_v[3]);

			// Copies, so that appending x at cEsti leaves the calibration lists alone; oldLL
			// starts from the parameters stored in param_v.
			List<List<double> > fCalibTest = new List<List<double> >(a[iA].fCalib);
			List<double> cCalibTest = new List<double>(a[iA].cCalib);

			fCalibTest.Add(x);
			cCalibTest.Add(cEsti[0]);

			double oldLL = logLikelihood(nCalPts, paramList, fCalibTest, cCalibTest);
			
			bool accept = false;
			double newLL;

			if (accept_rate > 0.65)
				acceptTune = 10;


			// The chain fields restart from the fitted values and replace whatever state MCMCStep
			// left.
			A = a[iA].param_v[0];
			B = a[iA].param_v[1];
			sigma = a[iA].param_v[2];
			rho = a[iA].param_v[3];

			conf_Rand.Sigma = delta;

			// Runs up to five passes. A pass whose overall acceptance is below 0.9 ends the loop;
			// otherwise the chain restarts from a fresh guess.
			for (int k = 0; k < 5; k++)
			{
				for (int iPostIter = 0; iPostIter < nBurnInSteps + nPostIter; iPostIter++)
				{
					// Multiplicative move of scale _rho times conf_Rand's draw, so a positive
					// concentration stays positive.
					cEsti_old [0] = Math.Exp(Math.Log(cEsti [0]) + _rho*conf_Rand.NextDouble());

					// These parameter steps are smaller than in MCMCStep: 0.05 for A, _rho for B,
					// and 0.001 on the log scale for sigma and rho.
					double param_min_alpha = A + 0.05 * zRand.NextDouble();
					double param_min_beta = B + _rho * zRand.NextDouble();
					double param_sigma = Math.Exp(Math.Log(sigma) + 0.001 * zRand.NextDouble());
					double param_rho = Math.Exp(Math.Log(rho) + 0.001 * zRand.NextDouble());

					paramList[0] = param_min_alpha;
					paramList[1] = param_min_beta;
					paramList[2] = param_sigma;
					paramList[3] = param_rho;


					// The target overload adds x to the calibration data at the proposed
					// concentration.
					newLL = logLikelihood(nCalPts, paramList, a[iA].fCalib, a[iA].cCalib,x,cEsti_old[0]);

					if (newLL > oldLL)
					{
						accept = true;
					}
					else
					{
						// ln u is divided by acceptTune, so a worse proposal passes with
						// probability exp(acceptTune·(newLL − oldLL)). A drop of 0.5 passes about
						// 61% of the time at acceptTune 1, but only about 0.67% at 10.
						if (Math.Log(uRand.NextDouble()) / acceptTune < (newLL - oldLL))
						{
							accept = true;
						}
						else
						{
							accept = false;
						}
					}

					if (accept == true)
					{
						if (accept_rate > 0.8)
						{
							if (uRand.NextDouble() > 0.5)
							{
								cEsti [0] = cEsti_old [0];
								oldLL = newLL;

								A = param_min_alpha;
								B = param_min_beta;
								sigma = param_sigma;
								rho = param_rho;

								aCount ++;
								aCount_post ++;
							}
						}
						else
						{
							cEsti [0] = cEsti_old [0];
							oldLL = newLL;

							A = param_min_alpha;
							B = param_min_beta;
							sigma = param_sigma;
							rho = param_rho;

							aCount ++;
							aCount_post ++;
						}
					}

					// Recording and tuning happen only after the burn-in steps.
					if (iPostIter > nBurnInSteps - 1)
					{
						// At each check, aCount_post is the number of acceptances since the last
						// check, read as a rate out of 1000. For example, 900 acceptances multiply
						// acceptTune by 10, while 30 divide it by 5 and halve delta.
						if (iPostIter % 1000 == 0)
						{
							if ((aCount_post / 1000.0) > 0.8)
							{
								acceptTune *= 10;
							}
							if ((aCount_post / 1000.0) < 0.075)
							{
								if ((aCount_post / 1000.0) < 0.04)
								{
									acceptTune /= 5;
								}

								if (delta > 0.00001)
								{
									delta /= 2;
								}

								conf_Rand.Sigma = delta;
							}

							aCount_post = 0;
						}

						// The index is shifted by the burn-in, so the stored samples fill
						// postValArray from 0 to nPostIter − 1.
						postValArray[iPostIter - nBurnInSteps] = cEsti[0];
					}
				}

				// aCount counts acceptances over the whole pass, burn-in included.
				if (aCount / (double)(nPostIter + nBurnInSteps) < 0.9)
					break;

				acceptTune = 10;
				aCount = 0;

				//  DETERMINE STARTING POINT FOR NEXT ITERATION
				//

				cEsti[0] = cGuess(x, iA);

				if (cEsti [0] < min (a[iA].cCalib))
					cEsti [0] *= System.Math.Pow (1.2, k + 1);
				else if (cEsti [0] > max (a[iA].cCalib))
					cEsti [0] *= System.Math.Pow (0.9, k + 1);

				// The next pass starts from the parameters where this pass ended, with oldLL
				// recomputed for the new starting concentration.
				paramList[0] = A;
				paramList[1] = B;
				paramList[2] = sigma;
				paramList[3] = rho;

				fCalibTest = new List<List<double> >(a[iA].fCalib);
				cCalibTest = new List<double>(a[iA].cCalib);

				fCalibTest.Add(x);
				cCalibTest.Add(cEsti[0]);

				oldLL = logLikelihood(nCalPts, paramList, fCalibTest, cCalibTest);
			}
			
			// After sorting in ascending order, indices 500, 5000 and 9500 give the 5th, 50th and
			// 95th percentiles of the 10000 samples.
			System.Array.Sort(postValArray);

			cPtr[0] = (postValArray[(int) (0.05 * nPostIter)]);
			cPtr[1] = (postValArray[(int) (0.5 * nPostIter)]);
			cPtr[2] = (postValArray[(int) (0.95 * nPostIter)]);

		}

		/// <summary>
		/// Runs 20000 MCMCStep calls from the current chain state and averages the visited A, B,
		/// sigma and rho; a rejected step counts as a repeat of the current state. The averages are
		/// appended to param_v in that order, which confInt, getExpectVal and write_parameter read
		/// as indices 0 to 3.
		/// </summary>
		public override void update_parameters(int iA)
        {
            double logLike = 0;
            double _A0 = 0;
            double _B0 = 0;
            double _sigma0 = 0;
            double _rho0 = 0;
            double sum_logLike = 0;
			int nPostIter = 20000;

			for(int i = 0; i < nPostIter;i++) 
            {
                logLike = MCMCStep(iA);
                            
                _A0 += A;
                _B0 += B;
                _sigma0 += sigma;
                _rho0 +=  rho;

                sum_logLike += logLike;
            }

            A = _A0/nPostIter;
            B = _B0/nPostIter;
            sigma = _sigma0/nPostIter;
            rho = _rho0/nPostIter;
            
           

            a[iA].param_v.Add(A);
            a[iA].param_v.Add(B);
            a[iA].param_v.Add(sigma);
            a[iA].param_v.Add(rho);
            

            write_parameter(iA);
        }

        /// <summary>
        /// Picks a starting concentration. The geometric mean of x is pulled into the calibration
        /// signal range and matched to the nearest single calibration replicate, whose row
        /// concentration is returned. For example, x = {10, 1000} gives exp((ln 10 + ln 1000)/2) =
        /// 100.
        /// </summary>
        public override double cGuess(List<double> x, int iA)
        {
            double m = 0;
            double best;
            int index;
            double val;

            for (int i = 0; i < x.Count(); i++)
            {
                m += Math.Log(x[i]);
            }

            m /= x.Count;
            m = Math.Exp(m);

            // A mean above fCalMax becomes 0.9·fCalMax, and one below fCalMin becomes 1.1·fCalMin.
            if (m > a[iA].fCalMax)
                m = a[iA].fCalMax * 0.9;

            if (m < a[iA].fCalMin)
                m = a[iA].fCalMin * 1.1;

            best = 10e9;
            index = 0;

            // Ties keep the earlier row, since only a strictly smaller distance replaces best. An
            // empty x gives a NaN mean, no distance compares smaller, and cCalib[0] is returned.
            for (int i = 0; i < a[iA].cCalib.Count(); i++)
            {
                for (int j = 0; j < a[iA].fCalib[i].Count(); j++)
                {
                    val = a[iA].fCalib[i][j] - m;

                    if (val < 0)
                        val *= -1;

                    if (best > val)
                    {
                        best = val;
                        index = i;
                    }
                }
            }

            return ((a[iA].cCalib[index]));
        }

        

        /// <summary>
        /// Writes param_v[0..3] and SSE(iA) to name-params.txt, replacing any earlier file of that
        /// name.
        /// </summary>
        public override void write_parameter(int iA)
        {
            string writeFile = "-params.txt";
            FileInfo fi = new FileInfo(a[iA].name + writeFile);
            System.IO.StreamWriter sw = fi.CreateText();

            sw.WriteLine("model\tY=A+B*X++Sum(Cov(x, xi)Sum^(-1)ij *rj ");
            sw.WriteLine("A\t" + a[iA].param_v[0].ToString("N4"));
            sw.WriteLine("B\t" + a[iA].param_v[1].ToString("N4"));
            sw.WriteLine("sigma\t" + a[iA].param_v[2].ToString("N4"));
            sw.WriteLine("rho\t" + a[iA].param_v[3].ToString("N4"));
            sw.WriteLine("SS\t" + SSE(iA).ToString("N4"));
            sw.Close();
        }

        /// <summary>
        /// Predicted signal at conc: exp(A + B*conc + k*C^-1*r), with the covariance matrix cm built
        /// from the current param_v.
        /// </summary>
        public override double getExpectVal(int iA, double conc)
        {
            List<double> cCalib_test = new List<double>();
            List<double> fCalib_test = new List<double>();

            // Flattens rows into one point per replicate, the same way logLikelihood does.
            for (int i = 0; i < a[iA].cCalib.Count(); i++)
            {
                for (int j = 0; j < a[iA].fCalib[i].Count(); j++)
                {
                    cCalib_test.Add(a[iA].cCalib[i]);
                    fCalib_test.Add(a[iA].fCalib[i][j]);
                }
            }

            Matrix<double> cm = Matrix<double>.Build.Random(cCalib_test.Count(), cCalib_test.Count());
            build_cov_matrix(ref cCalib_test, a[iA].param_v[2], a[iA].param_v[3], ref cm);

            Matrix<double> cm_inv = cm.Inverse();

            Matrix<double> rm = Matrix<double>.Build.Random(fCalib_test.Count(), 1);

            build_residual_matrix(ref cCalib_test, ref fCalib_test, a[iA].param_v[0], a[iA].param_v[1], ref rm);

            // Row of covariances between conc and each replicate's concentration, without the
            // diagonal noise term that build_cov_matrix adds.
            Matrix<double> cm_Xstar = Matrix<double>.Build.Random(1, cCalib_test.Count());

            build_cov_matrix_vec(ref cCalib_test, a[iA].param_v[2], a[iA].param_v[3], conc, ref cm_Xstar);

            Matrix<double> res = cm_Xstar * cm_inv * rm;

            // Exponentiates back from the log scale that build_residual_matrix works in.
            return (Math.Exp(a[iA].param_v[0] + a[iA].param_v[1] * conc + res[0, 0]));
        }

        /// <summary>
        /// Counts the replicates in the first nCalPts rows and subtracts the four fitted
        /// parameters; for example, 5 rows of 3 replicates give 15 − 4 = 11.
        /// </summary>
        public override int get_df(int iA)
        {
            int nPT = 0;

            for (int i = 0; i < nCalPts; i++)
            {
                for (int j = 0; j < a[iA].fCalib[i].Count(); j++)
                    nPT++;
            }

            nPT -= 4;

            return (nPT);
        }

        /// <summary>
        /// Returns −1.0 without sampling and leaves accept_rate unchanged.
        /// </summary>
        public override double MCMC_trial(int iA, List<double> x, ref double accept_rate)
        {
            return (-1.0);
        }

        /// <summary>
        /// Cross-covariance between scalar_x and each x[i], using the same kernel as
        /// build_cov_matrix without the identity term: sigma·rho·(min²·|x[i] − scalar_x|/2 +
        /// min³/3), where min is the smaller of the two.
        /// </summary>
        private void build_cov_matrix_vec(ref List<double> x, double sigma_, double rho_, double scalar_x, ref Matrix<double> cmv)
        {
            double sigma_rho = sigma_ * rho_;
            double lower;

            for (int i = 0; i < x.Count(); i++)
            {
                lower = x[i] - scalar_x;

                if (lower < 0)
                {
                    cmv[0, i] = sigma_rho * ((x[i] * x[i] * 0.5 * (lower * -1)) + (x[i] * x[i] * x[i] / 3.0));
                }
                else
                {
                    cmv[0, i] = sigma_rho * ((scalar_x * scalar_x * 0.5 * (lower)) + (scalar_x * scalar_x * scalar_x / 3.0));
                }
            }
        }

        /// <summary>
        /// Residuals of ln y about the line A + B·x, one row per replicate; y must be positive for
        /// the log to be finite.
        /// </summary>
        private void build_residual_matrix(ref List<double> x, ref List<double> y, double _A_, double _B_, ref Matrix<double> rm)
        {
            for (int i = 0; i < x.Count(); i++)
            {
                rm[i, 0] = Math.Log(y[i]) - _A_ - _B_ * x[i];
            }
        }

        /// <summary>
        /// Fills C[i, j] = sigma·(rho·(min²·|x_i − x_j|/2 + min³/3) + δij), a symmetric matrix. For
        /// example, with sigma 200 and rho 0.01, x = 1 and 3 give 200·0.01·(0.5·1·2 + 1/3) ≈ 2.667,
        /// and x_i = x_j = 2 gives 200·(0.01·8/3 + 1) ≈ 205.33.
        /// </summary>
        private void build_cov_matrix(ref List<double> x, double sigma_, double rho_, ref Matrix<double> cm)
        {
            double lower;
            double offset;

            for (int i = 0; i < x.Count(); i++)
            {
                for (int j = 0; j < x.Count(); j++)
                {
                    if (x[i] > x[j])
                    {
                        lower = x[j];
                        offset = x[i] - x[j];
                    }
                    else
                    {
                        lower = x[i];
                        offset = x[j] - x[i];
                    }

                    cm[i, j] = 0.5 * lower * lower * offset + lower * lower * lower / 3.0;

                    // rho scales only the kernel part, while the 1 added on the diagonal is scaled
                    // by sigma alone.
                    cm[i, j] = cm[i, j] * rho_;

                    if (i == j)
                        cm[i, j] = cm[i, j] + 1;

                    cm[i, j] = cm[i, j] * sigma_;
                }
            }
        }

        /// <summary>
        /// Writes one row per step for steps 0 to burnIn − 1. posterior_array holds four
        /// interleaved values per step, in the order A, B, sigma, rho.
        /// </summary>
        public override void output_trace_array(int burnIn, int iA)
        {
            string writeFile = "-params_posterior.txt";
            FileInfo fi = new FileInfo(a[iA].name + writeFile);
            StreamWriter sw = fi.CreateText();
            sw.WriteLine("steps\tA\tB\tsigma\trho");

            for (int i = 0; i < burnIn; i++)
            {
                sw.WriteLine(i.ToString() + "\t" + posterior_array[i * 4].ToString("N4") + "\t" + posterior_array[i * 4 + 1].ToString("N4") + "\t" + posterior_array[i * 4 + 2].ToString("N6") + "\t" + posterior_array[i * 4 + 3].ToString("N6"));
            }
            sw.Close();
        }

        /// <summary>
        /// Sizes the array from the burn_in_steps field, with four slots per step.
        /// </summary>
        public override bool initialize_trace_array(int burnIn)
        {
            posterior_array = new double[burn_in_steps * 4];
            return (true);
        }

        /// <summary>
        /// Stores the current chain state at slots steps·4 to steps·4 + 3, so steps must stay below
        /// burn_in_steps.
        /// </summary>
        public override void save_trace_value(int steps)
        {
            posterior_array[steps * 4] = A;
            posterior_array[steps * 4 + 1] = B;
            posterior_array[steps * 4 + 2] = sigma;
            posterior_array[steps * 4 + 3] = rho;
        }
    }
}

/*
 * Fits the five-parameter logistic curve Y = B + (A-B)/(1+(X/C)^D)^E to calibration data by
 * Metropolis sampling, treating log-scale residuals as Gaussian, then estimates an unknown
 * concentration and its interval from replicate responses. MCMCStep moves the shared fields A to
 * tau. update_parameters averages more steps and appends the means to the analyte's param_v.
 * cGuess, MCMC_trial and confInt read param_v[0..5], so those indices must hold that fit. confInt
 * overwrites A to tau, so getExpectVal and write_parameter then see confInt's last state, not the
 * fitted means.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Troschuetz.Random;

namespace baesc_csharp_lib 
{
    public class p_logistic_5p : panel
    {
        /// <summary>
        /// Starting values for the constructor; reset_initial_parameters reuses only D, E and tau,
        /// and confInt uses _TAU as B's step size.
        /// </summary>
        const double _A = 8000;
        const double _B = 1800;
        const double _C = 200;
        const double _D = -0.5;
        const double _E = 1;
        const double _TAU = 0.01;

        /// <summary>
        /// Current chain state, read and written by the sampling, output and trace methods; tau is
        /// the variance of the log-scale residuals.
        /// </summary>
        double A, B, C, D, E, tau;

        /// <summary>
        /// Linear scan; an empty list throws at vec[0], and index 0 just compares the first element
        /// with itself.
        /// </summary>
        private double min(List<double> vec) {
            double smallest = vec[0];
            for (int i=0; i < vec.Count(); ++i)
            {
                if (smallest - vec[i] > 0)
                {
                    smallest = vec[i];
                }
            }
            return smallest;
        }

        private double max(List<double> vec) {
            double biggest = vec[0];
            for (int i=0; i < vec.Count(); ++i)
            {
                if (biggest - vec[i] < 0)
                {
                    biggest = vec[i];
                }
            }
            return biggest;
        }
        public p_logistic_5p() {
            A =_A;
            B =_B;
            C =_C;
            D =_D;
            E =_E;
            tau =_TAU;
            parSampleSize = 6;
        }

        /// <summary>
        /// Joint log-likelihood of the calibration data and target replicates that share one
        /// concentration cc_target, computed as -(n*ln SS + sum r^2/SS)/2 with SS = para[5] and no
        /// constant term. Example: two residuals with squares summing to 0.0004 and SS = 0.01 give
        /// -(2*(-4.6052) + 0.04)/2 = 4.5852.
        /// </summary>
        override
        public double logLikelihood(int nPt, List<double> para, List<List<double>> ff, List<double> cc, 
                           List<double> ff_target, double cc_target) {

            double sumOfSquare_r = 0, r;

            double p_a = para[0];
            double p_b = para[1];
            double p_c = para[2];
            double p_d = para[3];
            double p_e = para[4];
            double SS = para[5];

            int nTotal = 0;
            for (int i=0; i<nPt; ++i) {
                for (int j=0; j < ff[i].Count(); ++j) {
                    nTotal++;
                    // With A=8000, B=1800, C=200, D=-0.5, E=1 and cc[i]=200, (200/200)^-0.5 = 1,
                    // so y = 1800 + 6200/2 = 4900.
                    double y_exp = p_b+(p_a-p_b)/(Math.Pow(1+Math.Pow(cc[i]/p_c,p_d),p_e));
                    
                    y_exp = Math.Log(y_exp);
                    r=Math.Log(ff[i][j])-y_exp;
                    sumOfSquare_r += r*r;
                }
            }
            // Every target replicate is compared with the same curve value at cc_target.
            for (int i=0; i < ff_target.Count(); ++i)
            {
                nTotal++;
                double y_exp = p_b+(p_a-p_b)/(Math.Pow(1+Math.Pow(cc_target/p_c,p_d),p_e));
                    
                y_exp = Math.Log(y_exp);
                r=Math.Log(ff_target[i])-y_exp;
                sumOfSquare_r += r*r;
            }

            double return_val = (-1)*(nTotal*Math.Log(SS)+sumOfSquare_r/SS)/2;
            return return_val;
        }

        /// <summary>
        /// Calibration-only likelihood; MCMC_trial passes nPt = 1 with the target replicates as ff,
        /// so it then scores a candidate concentration with the curve fixed.
        /// </summary>
        override
        public double logLikelihood(int nPt, List<double> para, List<List<double>> ff, List<double> cc) {
            double sumOfSquare_r = 0, r;
            double p_a = para[0];
            double p_b = para[1];
            double p_c = para[2];
            double p_d = para[3];
            double p_e = para[4];
            double SS = para[5];

            int nTotal = 0;
            
            for (int i=0; i<nPt; ++i) {
                for (int j=0; j < ff[i].Count(); ++j) {
                    nTotal++;
                    double y_exp = p_b+(p_a-p_b)/(Math.Pow(1+Math.Pow(cc[i]/p_c,p_d),p_e));

                    y_exp = Math.Log(y_exp);

                    r=Math.Log(ff[i][j])-y_exp;
                    sumOfSquare_r += r*r;
                }
            }

            double return_val = (-1)*(nTotal*Math.Log(SS)+sumOfSquare_r/SS)/2;
            return return_val;
        }

        /// <summary>
        /// One Metropolis step over all six values with no prior term. A, B, C, E and tau get
        /// log-normal multiplicative proposals, which keep them positive; D moves additively, so it
        /// may change sign. A proposal is kept if it raises the likelihood, otherwise with
        /// probability exp(new - old). Returns the log-likelihood of the state kept.
        /// </summary>
        override 
        public double MCMCStep(int iA) {
            bool accept = false;
            double tmpLogPost;
            List<double> para = new List<double>(6);
            para.Add(A);
            para.Add(B);
            para.Add(C);
            para.Add(D);
            para.Add(E);
            para.Add(tau);
            double loglik = logLikelihood(nCalPts,para,a[iA].fCalib,a[iA].cCalib);
            double tmpA = Math.Exp(Math.Log(A)+0.05*zRand.NextDouble());
            double tmpB = Math.Exp(Math.Log(B)+0.05*zRand.NextDouble());
            double tmpC = Math.Exp(Math.Log(C)+0.05*zRand.NextDouble());
            double tmpD = D+0.005*zRand.NextDouble();
            double tmpE = Math.Exp(Math.Log(E)+0.005*zRand.NextDouble());
            double tmp_tau = Math.Exp(Math.Log(tau)+0.005*zRand.NextDouble());
            para[0]=tmpA;
            para[1]=tmpB;
            para[2]=tmpC;
            para[3]=tmpD;
            para[4]=tmpE;
            para[5]=tmp_tau;
            tmpLogPost = logLikelihood(nCalPts,para,a[iA].fCalib,a[iA].cCalib);

            if (tmpLogPost > loglik) {
                        accept = true;
            } else {
                // Comparing ln(u) with the difference is the exp(diff) test; a drop of 0.7 passes
                // when u is below about 0.50.
                if (Math.Log(uRand.NextDouble())<(tmpLogPost-loglik)) {
                    accept = true;
                } else {
                    accept = false;
                }
            }

            if (accept)
            {
                A=tmpA;
                B=tmpB;
                C=tmpC;
                D=tmpD;
                E=tmpE;
                tau=tmp_tau;
                return tmpLogPost;
            }
            return loglik;
        }

        /// <summary>
        /// Needs stats to have filled fCalMax, fCalMin and cCalMedian: A starts at the largest
        /// calibration response, B at the smallest, C at the median concentration.
        /// </summary>
        override
        public void reset_initial_parameters(int iA) {
            A = a[iA].fCalMax;
            B = a[iA].fCalMin;
            C = a[iA].cCalMedian;
            D =_D;
            E =_E;
            tau =_TAU;
        }

        /// <summary>
        /// Repeats confInt up to ten times against a known concentration conc and takes the first
        /// result whose median lies strictly between 0.5 and 2 times conc; conc 100 with median 150
        /// gives ratio 1.5 and stops. Otherwise the latest run with ratio between 1e-7 and 1e7 is
        /// kept, else zeros. cPtr needs at least three elements.
        /// </summary>
        public void run_confInt(int iA, double conc, List<double> fcalib_vec, ref double[] cPtr) {
            double[] tmpPtr = new double[3];
            double[] correct_answer = new double[3];
            correct_answer[0]=0;
            correct_answer[1]=0;
            correct_answer[2]=0;
            double ratio;
            double true_largest_ratio = 10000000;
            for (int k=0; k<10; ++k) {
                confInt(iA, fcalib_vec, ref tmpPtr);
                ratio = tmpPtr[1]/conc;
                if (ratio < 2 && ratio > 0.5)
                {
                    correct_answer[0]=tmpPtr[0];
                    correct_answer[1]=tmpPtr[1];
                    correct_answer[2]=tmpPtr[2];
                    break;
                }
                else if ((ratio < true_largest_ratio && ratio > 1/true_largest_ratio) || (ratio < 1/true_largest_ratio && ratio > true_largest_ratio))
                {
                    correct_answer[0]=tmpPtr[0];
                    correct_answer[1]=tmpPtr[1];
                    correct_answer[2]=tmpPtr[2];
                }
            }
            cPtr[0]=correct_answer[0];
            cPtr[1]=correct_answer[1];
            cPtr[2]=correct_answer[2];
        }

        /// <summary>
        /// Estimates the concentration behind responses x as the 5th, 50th and 95th percentiles of
        /// a chain over the concentration and all six curve values, scored by the joint likelihood.
        /// MCMC_trial first tunes the concentration step, then up to five passes of burnIn + niter
        /// steps adapt it every 1000 steps.
        /// </summary>
        override
        public void confInt(int iA, List<double> x, ref double[] cPtr) {
            int niter = 10000, burnIn = this.burn_in_steps, k;
            double[] allMCMC;
            double local_tmp, local_allProb0;
            int local_obsMCMC=0, local_obsMCMC2=0;
            double adjust_aRate = 0;
            double alg_adjust = 1;

            // Any replicate above a tenth of the fitted A or below ten times the fitted B raises
            // the kept samples from 10000 to 50000.
            for (k=0; k< x.Count(); ++k)
            {
                if (x[k] > a[iA].param_v[0]/10 || x[k] < a[iA].param_v[1]*10) {
                niter = 50000;
                break;
                }
            }
            double sigmaCI0 = MCMC_trial(iA,x, ref adjust_aRate);
            // After very high tuning acceptance, an extreme width is pulled back: above 2 it is
            // quartered, below 0.1 quadrupled.
            if (adjust_aRate > 0.9)
            {
                if (sigmaCI0 > 2)
                    sigmaCI0 /= 4;
                else if (sigmaCI0 < 0.1)
                    sigmaCI0 *= 4;
            }  
            allMCMC = new double[niter];
            List<double> conc = new List<double>(1);
            List<double> conc2 = new List<double>(1);
            conc.Add(0);
            conc[0]=cGuess(x,iA);
            conc2.Add(0);
            List<double> para = new List<double>(6);
            para.Add(a[iA].param_v[0]);
            para.Add(a[iA].param_v[1]);
            para.Add(a[iA].param_v[2]);
            para.Add(a[iA].param_v[3]);
            para.Add(a[iA].param_v[4]);
            para.Add(a[iA].param_v[5]);
            local_allProb0 = logLikelihood(nCalPts,para,a[iA].fCalib,a[iA].cCalib,x,conc[0]);

            bool accept = false;
            // alg_adjust divides ln(u) in the acceptance test; above 1 it shrinks that negative
            // number toward zero, so fewer downhill moves pass.
            if (adjust_aRate > 0.65)
            {
                alg_adjust = 10;
            }

            A=a[iA].param_v[0];
            B=a[iA].param_v[1];
            C=a[iA].param_v[2];
            D=a[iA].param_v[3];
            E=a[iA].param_v[4];
            tau=a[iA].param_v[5];
                
            conf_Rand.Sigma = sigmaCI0;

            for (int ks = 0; ks<5; ++ks) {
                bool skip_collecting_data = true;
                for (int step = 0; step < burnIn+niter; ++step) {
                    // conf_Rand has standard deviation sigmaCI0, so the log-scale concentration
                    // step has standard deviation 0.002*sigmaCI0.
                    conc2[0]=Math.Exp(Math.Log(conc[0])+0.002*conf_Rand.NextDouble());

                     // Curve steps are smaller than MCMCStep's, keeping the fit near its fitted
                     // values while the concentration moves.
                     double tmp_A = Math.Exp(Math.Log(A)+0.05*zRand.NextDouble());
                           double tmp_B = Math.Exp(Math.Log(B)+_TAU*zRand.NextDouble());
                           double tmp_C = Math.Exp(Math.Log(C)+0.002*zRand.NextDouble());
                           double tmp_D = D+0.001*zRand.NextDouble();
                           double tmp_E = Math.Exp(Math.Log(E)+0.001*zRand.NextDouble());
                           double tmp_tau = Math.Exp(Math.Log(tau)+0.001*zRand.NextDouble());
                           para[0]=tmp_A;
                           para[1]=tmp_B;
                           para[2]=tmp_C;
                           para[3]=tmp_D;
                           para[4]=tmp_E;
                           para[5]=tmp_tau;

                    local_tmp = logLikelihood(nCalPts,para,a[iA].fCalib,a[iA].cCalib,x,conc2[0]);
                
                    if (local_tmp > local_allProb0) {
                        accept = true;
                    } else {
                        if (Math.Log(uRand.NextDouble())/alg_adjust<(local_tmp-local_allProb0)) {
                            accept = true;
                        } else {
                            accept = false;
                        }
                    }

                    if (accept) {
                        // With tuning acceptance above 0.8, an accepted proposal is still dropped
                        // half the time.
                        if (adjust_aRate > 0.8)
                        {
                            if (uRand.NextDouble()>0.5)
                            {
                                conc[0]=conc2[0];
                                local_allProb0=local_tmp;
                                A= tmp_A;
                                B= tmp_B;
                                C= tmp_C;
                                D= tmp_D;
                                E= tmp_E;
                                tau= tmp_tau;
                                local_obsMCMC++;
                                local_obsMCMC2++;
                            }
                        }
                        else
                        {
                             conc[0]=conc2[0];
                             local_allProb0=local_tmp;
                             A= tmp_A;
                             B= tmp_B;
                             C= tmp_C;
                             D= tmp_D;
                             E= tmp_E;
                             tau= tmp_tau;
                             local_obsMCMC++;
                             local_obsMCMC2++;
                        }
                    }

                    // The first 1000-step checkpoint after burn-in only clears the counter, so the
                    // next one measures a full 1000-step window.
                    if (step > burnIn-1) {
                        if (step%1000==0) {
                            if (skip_collecting_data) {
                                skip_collecting_data = false;
                            } else {
                                // Over 70% accepted in the window doubles the width; under 7.5%
                                // halves it while above 0.00001, and under 2.5% also divides
                                // alg_adjust by 5 so more downhill moves pass.
                                if ((((double)local_obsMCMC2)/1000)>0.7)
                                {
                                    alg_adjust = alg_adjust*1;
                                    sigmaCI0 = sigmaCI0*2;
                                    conf_Rand.Sigma = sigmaCI0;
                                }
                                if ((((double)local_obsMCMC2)/1000) < 0.075)
                                {
                                    if ((((double)local_obsMCMC2)/1000) < 0.025)
                                    {
                                        alg_adjust = alg_adjust/5;
                                    }
                                    if (sigmaCI0>0.00001)
                                    {
                                        sigmaCI0 = sigmaCI0/2;
                                        conf_Rand.Sigma = sigmaCI0;
                                    }
                                }
                            }
                            local_obsMCMC2=0;
                        }
                        // step-burnIn runs 0..niter-1, so each pass refills allMCMC and a later
                        // pass overwrites it.
                        allMCMC[step-burnIn] = conc[0];
                    }
                };
                // A pass with overall acceptance below 90% is kept; otherwise alg_adjust returns
                // to 10 and another pass starts.
                if ((double)local_obsMCMC/(double)(niter+burnIn) < 0.9) {
                    break;
                } else {
                    alg_adjust = 10;
                }
                local_obsMCMC=0;
                conc[0]=cGuess(x,iA);
                // A guess below the calibration range grows by 1.2^(ks+1), one above shrinks by
                // 0.9^(ks+1); on the first retry a guess of 50 becomes 60.
                if (conc[0] < min(a[iA].cCalib))
                {
                    conc[0]*=Math.Pow(1.2, ks+1);
                }
                else if (conc[0] > max(a[iA].cCalib))
                {
                    conc[0]*=Math.Pow(0.9, ks+1);
                }
                para[0] = A;
                para[1] = B;
                para[2] = C;
                para[3] = D;
                para[4] = E;
                para[5] = tau;
                local_allProb0 = logLikelihood(nCalPts,para,a[iA].fCalib,a[iA].cCalib,x, conc[0]);
            }
                    
            // Percentiles come from the sorted last pass by index; for niter = 10000 these are
            // elements 500, 5000 and 9500.
            Array.Sort(allMCMC);
            cPtr[0]=allMCMC[(int)(0.05*niter)];
            cPtr[1]=allMCMC[(int)(0.5*niter)];
            cPtr[2]=allMCMC[(int)(0.95*niter)];
        }

        /// <summary>
        /// Averages each value over 20000 further MCMCStep calls from the current state, appends
        /// the means to param_v for the concentration methods and writes them to file.
        /// </summary>
        override
        public void update_parameters(int iA ) {
            double tLogPost;
            double tmp_a = 0;
            double tmp_b = 0;
            double tmp_c = 0;
            double tmpD = 0;
            double tmpE = 0;
            double tmp_tau = 0;
            double avg_logLike = 0;
            int niter = 20000;
            for (int i=0; i< niter; ++i)
            {
                tLogPost = this.MCMCStep(iA);
                tmp_a         += A;
                tmp_b         += B;
                tmp_c         += C;
                tmpD  += D;
                tmpE  += E;
                tmp_tau     += tau;
                avg_logLike += tLogPost;
            }
            A=tmp_a/niter;  
            B=tmp_b/niter; 
            C=tmp_c/niter;        
            D=tmpD/niter; 
            E=tmpE/niter; 
            tau=tmp_tau/niter;
            a[iA].param_v.Add(A);
            a[iA].param_v.Add(B);
            a[iA].param_v.Add(C);
            a[iA].param_v.Add(D);
            a[iA].param_v.Add(E);
            a[iA].param_v.Add(tau);
            write_parameter(iA);
        }

        /// <summary>
        /// Inverts the fitted curve at the geometric mean y of x: C*(((A-B)/(y-B))^(1/E) -
        /// 1)^(1/D), after clamping y to 0.9A above A or 1.1B below B. With A=8000, B=1800, C=200,
        /// D=-0.5, E=1, y=4900: 6200/3100 = 2, minus 1 is 1, 1^(-2) = 1, giving 200.
        /// </summary>
        override
        public double cGuess(List<double> x, int iA) {
            double tc=0;
            for (int i=0; i<x.Count(); ++i)
            {
                tc+=Math.Log(x[i]);
            }
            double pa = a[iA].param_v[0];
            double pb = a[iA].param_v[1];
            double pc = a[iA].param_v[2];
            double pd = a[iA].param_v[3];
            double pe = a[iA].param_v[4];
            tc = tc/x.Count();

            tc = Math.Exp(tc);
            if (tc > pa)
            {
                tc = pa*0.9;
            }
            if (tc < pb)
            {
                tc = pb*1.1;
            }

            // A negative ratio returns pb instead of the formula's value.
            if (((pa-pb)/(tc-pb)) < 0)
            {
                return pb;
            }

            return pc*Math.Exp(Math.Log(Math.Exp(Math.Log((pa-pb)/(tc-pb))/pe)-1)/pd);
        }

        /// <summary>
        /// Writes the model, current field values and SSE to &lt;name&gt;-params.txt; N4 adds group
        /// separators, so 8000 prints as 8,000.0000 where commas group digits.
        /// </summary>
        override
        public void write_parameter(int iA) {
            string fname2 = "-params.txt";
            FileInfo theSourceFile2 = new FileInfo(a[iA].name + fname2);
            StreamWriter sw2 = theSourceFile2.CreateText();
            sw2.WriteLine("model"+"\t"+"Y=B+(A-B)/(1+(X/C)^D)^E"); 
            sw2.WriteLine("A"+"\t"+A.ToString("N4"));
            sw2.WriteLine("B"+"\t"+B.ToString("N4"));
            sw2.WriteLine("C"+"\t"+C.ToString("N4"));
            sw2.WriteLine("D"+"\t"+D.ToString("N4"));
            sw2.WriteLine("E"+"\t"+E.ToString("N4"));
            sw2.WriteLine("tau"+"\t"+tau.ToString("N4"));
            sw2.WriteLine("SS"+"\t"+this.SSE(iA).ToString("N4"));
            sw2.Close();
        }

        /// <summary>
        /// Uses the current fields, not param_v, so the result depends on which chain last ran.
        /// </summary>
        override
        public double getExpectVal(int iA, double conc) {
            double yExp = B+(A-B)/(Math.Pow(1+Math.Pow(conc/C,D),E));
            return yExp;
        }

        /// <summary>
        /// Calibration replicates minus the six sampled values; 8 points with 2 replicates give 16
        /// - 6 = 10.
        /// </summary>
        override
        public int get_df(int iA) {
            int n=0;
            for (int k=0; k< nCalPts; ++k)
            {
                for (int j=0; j < a[iA].fCalib[k].Count(); ++j) {
                    n++;
                }
            }
            n = n-6;
            return n;
        }

        /// <summary>
        /// Tunes the concentration step with the curve fixed at param_v, scoring only the targets.
        /// Widths 0.01*2^ns for ns = 0..10 each run 3000 burn-in steps, then count acceptances
        /// against 1000, stopping at the first rate in [0.15, 0.5]. Otherwise ratio tests pick a
        /// fallback: from best_diff = -100, a rate of 0.9 passes the third since -100.4/0.5*(-1) =
        /// 200.8 &gt; 1.
        /// </summary>
        override
        public double MCMC_trial(int iA, List<double> x, ref double accept_rate) {
            int num_trials = 1000, burnIn = 3000, num_trial_sigma = 11;
            double sigma0 = 0.1, local_obs_MCMC=0, best_trial = 0.1, initial_sigma0 = 0.01,best_diff=-100;
            List<List<double>> x2 = new List<List<double>>();
            List<double> x3 = new List<double>(x);
            x2.Add(x3);
            List<double> conc_old = new List<double>();
            List<double> conc_new = new List<double>(1);
            conc_old.Add(cGuess(x,iA));
            conc_new.Add(0);
            // conc_old carries over between widths, so each trial continues where the last ended.
            double logPost_old = logLikelihood(1,a[iA].param_v, x2, conc_old);
            double logPost;     
            bool found_it = false;
            bool accept = false;
            double obs_aRate = 0;
            for (int ns = 0; ns<num_trial_sigma; ++ns) {
                local_obs_MCMC=0;
                conf_Rand.Sigma = initial_sigma0*Math.Pow(2,ns);
                for (int step = 0; step < num_trials + burnIn; ++step) {
                    // sigma0 = 0.1 scales the trial width held in conf_Rand.Sigma.
                    conc_new[0]=Math.Exp(Math.Log(conc_old[0])+sigma0*conf_Rand.NextDouble());
                    logPost = logLikelihood(1,a[iA].param_v, x2, conc_new);
                    if (logPost > logPost_old) {
                        accept = true;
                    } else {
                        if (Math.Log(uRand.NextDouble()) < (logPost-logPost_old)) {
                            accept = true;
                        } else {
                            accept = false;
                        }
                    }
                    if (accept) {
                        if (step > burnIn) {
                            local_obs_MCMC++;
                        }
                        conc_old[0]=conc_new[0];
                        logPost_old = logPost;
                    }
                };
                obs_aRate = local_obs_MCMC/num_trials;
                if (obs_aRate <= 0.5 && obs_aRate >= 0.15) {
                    best_trial = initial_sigma0*Math.Pow(2,ns);
                    best_diff = obs_aRate;
                    found_it = true;
                } else if (((best_diff - 0.5) / (obs_aRate - 0.5) > 1) || ((best_diff - 0.15) / (obs_aRate - 0.15) > 1)) {
                    best_diff = obs_aRate;              
                    best_trial = initial_sigma0*Math.Pow(2,ns);
                } else if (((best_diff - 0.4) / (obs_aRate - 0.4) * (-1) > 1)) {
                    best_diff = obs_aRate;              
                    best_trial = initial_sigma0*Math.Pow(2,ns);
                }
                if (found_it) break;
            }
            accept_rate = best_diff;
            return best_trial;
        }


        override
        public void output_trace_array(int burnIn, int iA) {
            string fname2 = "-params_posterior.txt";
            FileInfo theSourceFile2 = new FileInfo(a[iA].name + fname2);
            StreamWriter sw2 = theSourceFile2.CreateText();
            sw2.WriteLine("steps"+"\t"+"A"+"\t"+"B"+"\t"+"C"+"\t"+"D"+"\t"+"E"+"\t"+"tau");
            for (int i=0; i < burnIn; ++i) {
                sw2.WriteLine((i)+"\t"+
                    posterior_array[i*6].ToString("N4")+"\t"+
                    posterior_array[i*6+1].ToString("N4")+"\t"+
                    posterior_array[i*6+2].ToString("N4")+"\t"+
                    posterior_array[i*6+3].ToString("N6")+"\t"+
                    posterior_array[i*6+4].ToString("N6")+"\t"+
                    posterior_array[i*6+5].ToString("N6"));
            }
            sw2.Close();
        }

        override 
        public bool initialize_trace_array(int burnIn) {
            // Sized from the burn_in_steps field, six slots per step, matching save_trace_value.
            posterior_array = new double[burn_in_steps*6];
            return true;
        }
        override 
        public void save_trace_value(int steps) {
            // Slot steps*6+k holds value k in the order A, B, C, D, E, tau; steps must be below
            // burn_in_steps.
            posterior_array[steps*6]=A;
            posterior_array[steps*6+1]=B;
            posterior_array[steps*6+2]=C;
            posterior_array[steps*6+3]=D;
            posterior_array[steps*6+4]=E;
            posterior_array[steps*6+5]=tau;
        }
    }
}

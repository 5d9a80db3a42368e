/*
 * Holds the analyte data, random sources and sampling settings for a curve model and drives the
 * fitting steps that subclasses implement. The data fix an order: readCalibrationData, optionally
 * readTargetData, then stats, whose summaries reset_initial_parameters starts from, then MCMC for
 * an analyte. Only after that can confInt or validate run, since they read the fit from param_v.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Troschuetz.Random;

namespace baesc_csharp_lib 
{
    public abstract class panel
    {
        /// <summary>
        /// A data row keeps its first three non-empty cells as a prefix; index 2 holds the
        /// concentration, sample ID or analyte name, and responses start at index 3.
        /// </summary>
        const int PREFIX_COLS = 3;
        const int DESCRIPTION_INDEX = 2;

        public List<analyte> a;
        public int nAnalytes;
        public int nCalPts;
        public int parSampleSize; 
        public int nTargPts;
        /// <summary>
        /// zRand is standard normal for parameter steps, uRand uniform between 0 and 1 for
        /// acceptance, and conf_Rand normal with mean 0 and a width set by MCMC_trial and confInt.
        /// </summary>
        protected NormalDistribution zRand;
        protected ContinuousUniformDistribution uRand;
        protected NormalDistribution conf_Rand;
        protected bool posterior_output;
        public int burn_in_steps;
        /// <summary>
        /// Parameter trace, six values per step, written only when posterior_output is set.
        /// </summary>
        public double[] posterior_array;

        public abstract double MCMC_trial(int iA, List<double> x, ref double accept_rate);
        public abstract double logLikelihood(int nPt, List<double> para, List<List<double>> FI_vec, List<double> conc_vec);
        public abstract double logLikelihood(int nPt, List<double> para, List<List<double>> ff, List<double> cc, List<double> ff_target, double cc_target);
        public abstract double cGuess(List<double> x, int iA);
        public abstract void reset_initial_parameters(int iA);
        public abstract double MCMCStep(int iA);
        public abstract void confInt(int iA, List<double> x, ref double[] cPtr);
        public abstract void update_parameters(int iA);
        public abstract void write_parameter(int iA);
        public abstract double getExpectVal(int iA, double conc);
        public abstract int get_df(int iA);
        public abstract bool initialize_trace_array(int burnIn);
        public abstract void save_trace_value(int steps);
        public abstract void output_trace_array(int burnIn, int iA);

        public panel() {
            a = new List<analyte>();
            nAnalytes = 0;
            zRand = new NormalDistribution();
            zRand.Mu = 0;
            zRand.Sigma = 1;

            uRand = new ContinuousUniformDistribution();
            uRand.Alpha = 0;
            uRand.Beta = 1;

            conf_Rand = new NormalDistribution();
            conf_Rand.Mu = 0; 
            posterior_output = false;

            burn_in_steps = 5000;
        }

        public int readCalibrationData(string fname) {
            table t = new table();
            List<double> tList = new List<double>(3);
            tList.Add(0);
            tList.Add(1);
            tList.Add(2);
            if (t.read(fname) != 0)
            {
                return -1;
            }
            nAnalytes = 1;
            nCalPts = t.nRow-1;
            analyte an = new analyte();

            double conc, response;
            List<double> v;

            for (int i=0; i< nAnalytes; ++i)
            {
                a.Add(an);
                a[i].name = t.getElement(0,i+PREFIX_COLS-1);
                for (int j=0; j< nCalPts; ++j)
                {
                    try
                    {
                        conc = Convert.ToDouble(t.getElement(j+1,i+PREFIX_COLS-1));
                        a[i].cCalib.Add(conc);
                    }
                    catch (Exception)
                    {
                        return -2;
                    }
                    
                }
                for (int j=0; j < nCalPts; ++j) {
                    v = new List<double>();
                    // getNCalReps counts a row's non-empty cells, so the replicates number that
                    // count minus the three prefix cells.
                    for (int k=0; k < t.getNCalReps(j+1)-PREFIX_COLS; ++k ) {
                        try
                        {
                            response = Convert.ToDouble(t.getElement(j+1,i+DESCRIPTION_INDEX+1+k));
                            v.Add(response);
                        }
                        catch (Exception)
                        {
                            return -2;
                        }
                        
                    }
                    a[i].fCalib.Add(v);
                    // Each point gets the same placeholder list, which validate later replaces per
                    // point.
                    a[i].CIValid.Add(tList);
                }
            }
            return 0;
        }

        /// <summary>
        /// Loads target rows with the calibration layout. Every analyte must give the same row
        /// count or -1 is returned; the count goes to the nTargPts field, shadowed by a local of
        /// that name until the end.
        /// </summary>
        public int readTargetData(string tfname) {
            table tt = new table();
            double response;
            
            if (tt.read(tfname) != 0)
            {
                return -1;
            }

            int nTargPts_old = -1;
            int nTargPts = 0;
            string ID;
            List<double> v;
            List<double> tList = new List<double>(3);
            tList.Add(0);
            tList.Add(1);
            tList.Add(2);

            for (int i=0; i< nAnalytes; ++i)
            {
                
                a[i].targetMode = (int)analyte.TARGTYPE.TARGMODE_OBS;
                for (int j=0; j< tt.nRow-1; ++j)
                {
                    v = new List<double>();
                    ID = tt.getElement(j+1,DESCRIPTION_INDEX);
                    for (int k=0; k < tt.getNCalReps(j+1)-PREFIX_COLS; ++k )
                    {
                        try
                        {
                            response = Convert.ToDouble(tt.getElement(j+1,i+DESCRIPTION_INDEX+1+k));
                            v.Add(response);
                        }
                        catch (Exception)
                        {
                            return -2;
                        }
                        
                    }
                    ++nTargPts;
                    a[i].fTarg.Add(v);
                    a[i].CITarg.Add(tList);
                    a[i].ID.Add(ID);
                }

                if (nTargPts_old != -1 && nTargPts_old != nTargPts) 
                {
                    return -1;
                }
                nTargPts_old = nTargPts;
                nTargPts = 0;
            }
            this.nTargPts = nTargPts_old;
            return 0;
        }

        /// <summary>
        /// Summarises on the log scale: each target and calibration point gets a geometric mean and
        /// the sample variance of its logs, (sum of squares - sum^2/n)/(n-1). A single-replicate
        /// target gets variance 0.1; a single-replicate calibration point gets none, so fCalVar can
        /// be shorter than fCalMean. It also records the extreme responses, a median concentration,
        /// the mean log response and the mean concentration.
        /// </summary>
        public void stats() {
            
            double mean, tmp;
            double fCalMean_log_tmp = 0;
            int fCalMean_log_tmpIndex=0;

            double fCalMean_tmp=0;

            for (int i=0; i< nAnalytes; ++i) {
                if (a[i].targetMode == (int)analyte.TARGTYPE.TARGMODE_OBS) {
                    for (int j=0; j < nTargPts; ++j) {
                        mean = 0;
                        tmp = 0;
                        for (int k=0; k < a[i].fTarg[j].Count(); ++k) {
                            mean += Math.Log(a[i].fTarg[j][k]);
                            tmp += Math.Pow(Math.Log(a[i].fTarg[j][k]),2);
                        }
                        a[i].fTargMean.Add(Math.Exp(mean/a[i].fTarg[j].Count()));
                        if (a[i].fTarg[j].Count() > 1) {
                            a[i].fTargVar.Add((tmp-(mean*mean/a[i].fTarg[j].Count()))/(a[i].fTarg[j].Count()-1));
                        } else {
                             a[i].fTargVar.Add(0.1);
                        }
                    }
                }
            }

            for (int i=0; i< nAnalytes; ++i) {
                List<double> vc = new List<double>();
                List<double> listV = new List<double>();
                fCalMean_tmp=0;
                fCalMean_log_tmp = 0;
                fCalMean_log_tmpIndex=0;
                for (int j=0; j< nCalPts; ++j) {
                    mean = 0;
                    tmp = 0;
                    vc.Add(a[i].cCalib[j]);
                    fCalMean_tmp+=a[i].cCalib[j];
                    for (int k=0; k <  a[i].fCalib[j].Count(); ++k) {
                        listV.Add(a[i].fCalib[j][k]);
                        mean += Math.Log(a[i].fCalib[j][k]);
                        tmp += Math.Pow(Math.Log(a[i].fCalib[j][k]),2);
                        ++fCalMean_log_tmpIndex;
                        fCalMean_log_tmp += Math.Log(a[i].fCalib[j][k]);
                    }
                    a[i].fCalMean.Add(Math.Exp(mean/a[i].fCalib[j].Count()));
                    if (a[i].fCalib[j].Count() > 1) {
                        a[i].fCalVar.Add((tmp-(mean*mean/a[i].fCalib[j].Count()))/(a[i].fCalib[j].Count()-1));
                    }
                }

                vc.Sort();
                listV.Sort();

                a[i].fCalMin = listV[0];
                a[i].fCalMax = listV[listV.Count()-1];
                // Count/2 takes the upper middle for an even count, e.g. the 4th of 6 sorted
                // concentrations.
                a[i].cCalMedian = vc[vc.Count()/2];
                a[i].fCalMean_log = fCalMean_log_tmp/fCalMean_log_tmpIndex;
                a[i].cCalMean=fCalMean_tmp/nCalPts;
            }
        }

        /// <summary>
        /// Starts from data-based values, runs burn_in_steps MCMCStep calls, recording the trace if
        /// enabled, then update_parameters runs its own longer chain and stores the fit. The
        /// do-while body runs once, since counter is 1 at the first check.
        /// </summary>
        public void MCMC(int iA) {
            double logLike=0;
            int e_steps = burn_in_steps;
            reset_initial_parameters(iA);
            if (posterior_output && !initialize_trace_array(burn_in_steps)) {
                Console.WriteLine("Error in initialize the trace array, quit....\n");
                return;
            }
            int counter = 0;
            do 
            {
                for (int step = 0; step < e_steps; ++step) {
                        logLike = MCMCStep(iA);
                        if (posterior_output) {
                            save_trace_value(step);
                        }
                };
                counter++;
            }
            while (logLike < 30 && counter<1);

            if (posterior_output) {
                output_trace_array(burn_in_steps, iA);
            }
            update_parameters(iA);
            return;
        }

        /// <summary>
        /// Treats each calibration point's replicates as unknown and stores its 5th, 50th and 95th
        /// concentration percentiles; the list copies z because z is reused for the next point.
        /// </summary>
        public void validate(int iA) {
                double[] z = new double[3];
                for (int j=0; j < a[iA].cCalib.Count(); ++j) {
                    confInt(iA, a[iA].fCalib[j], ref z);
                    a[iA].CIValid[j] = new List<double>(z);
                }
        }

        public void output(int iA)
        {
            a[iA].output();
        }

        /// <summary>
        /// Sum of squared raw-scale residuals from getExpectVal, so it uses the current parameter
        /// fields.
        /// </summary>
        public double SSE(int iA) {
            double sum = 0;
            double r;
            analyte an = a[iA];
            for (int i=0; i< nCalPts; ++i) {
                double expVal = getExpectVal(iA, an.cCalib[i]);
                for (int j=0; j< an.fCalib[i].Count() ; ++j) {
                    r=(expVal - an.fCalib[i][j]);
                    sum += r*r;
                }
            }
            return sum;
        }

        public void set_burn_in_steps(int num) {
            burn_in_steps = num;
            return;
        }
        public void set_posterior_output(bool bl) {
            posterior_output = bl;
            return;
        }
    }
}

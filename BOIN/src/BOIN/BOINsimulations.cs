/*
 * Simulates interval-based dose-finding trials and summarises how often each dose is picked as the
 * maximum tolerated dose, with per-dose patient and toxicity averages. All state is static. The
 * constructor stores the design and the scenarios. GetBoundary then tabulates escalation,
 * de-escalation, elimination and stopping counts for every possible number of patients at a dose.
 * Simulate walks cohorts through each scenario's true toxicity probabilities using that table, and
 * after each trial the three-array SelectMTD picks a dose from isotonic (PAVA) posterior means.
 * Calls need the order constructor, GetBoundary, Simulate, PrintSummary, since each reads what the
 * one before wrote.
 */
using System;
using System.Collections.Generic;
using MNL;

namespace BOIN
{
    public class BOINsimulation
    {
        /// <summary>
        /// Row indices into _mBoundaries; eNumBoundaryTypes is not a row but the row count used
        /// when allocating it.
        /// </summary>
        public enum eBoundaryTypes
        {
            eNumPatientsTreated = 0,
            eEscalate = 1,
            eDe_escalate = 2,
            eEliminate = 3,
            eStop = 4,
            eNumBoundaryTypes = 5
        };

        /// <summary>
        /// Marks a boundary or result that does not apply. Being int.MaxValue, a test like
        /// toxicities &gt;= boundary is false against it, so counts that never cross a cutoff can
        /// never trigger elimination or stopping. SelectMTD also returns it when no dose can be
        /// chosen.
        /// </summary>
        public const int iNotApplicableFlag = int.MaxValue;
        /// <summary>
        /// Fills the per-dose arrays of MTDstats for doses that treated no patients.
        /// </summary>
        public const double dNAdoubleFlag = double.MaxValue;//1.7976931348623157E+308;

        /* Design parameters */
        private static double _dTarget;
        /// <summary>
        /// _numCohorts times _iCohortSize is the most patients a trial can enrol and the width of
        /// the boundary table.
        /// </summary>
        private static int _numCohorts;
        private static int _iCohortSize;
        /// <summary>
        /// Once the current dose holds this many patients, the trial ends before the next cohort
        /// and goes on to dose selection; it is not counted as an early stop.
        /// </summary>
        private static int _iEarlyStop;
        /// <summary>
        /// Lower and upper toxicity probabilities around _dTarget that set the escalation and
        /// de-escalation multipliers in GetBoundary.
        /// </summary>
        private static double _dProbLowerCutoff;
        private static double _dProbUpperCutoff;
        /// <summary>
        /// Posterior probability above which a dose is eliminated; _dOffset lowers it for the
        /// stopping row.
        /// </summary>
        private static double _dEliminationCutoff;
        /// <summary>
        /// Turns on the lowest-dose stopping check in Simulate and SelectMTD; GetBoundary fills the
        /// stop row either way.
        /// </summary>
        private static bool _bExtraSafe;
        private static double _dOffset;

        // Boundaries calculated by this.GetBoundary() 
        // Row 0: Number of patients treated at a dose;
        // Row 1: Decision cutoff to dose escalation
        // Row 2: Decision cutoff to dose de-escalation
        // Row 3: Elimination boundary
        // Row 4: Stopping boundary for extra safety
        public static int[,] Boundaries
        {
            // Returns the array itself, not a copy, so writes by callers change the table Simulate
            // uses; it is null until GetBoundary runs.
            get
            {
                return _mBoundaries;
            }
        }

        // Holds the probabilities of the distribution of responses for each dose (under each scenario)
        private static List<Scenario> _Scenarios;

        /// <summary>
        /// Zero-based dose index that each simulated trial starts at.
        /// </summary>
        private static int _iStartDose;

        /// <summary>
        /// Trials per scenario, and the divisor of every average and percentage in
        /// _ScenarioSummary.
        /// </summary>
        private static int _numTrials;

        // Boundaries calculated by this.GetBoundary(); rows typed with eBoundaryTypes
        private static int[,] _mBoundaries;

        // Dose level;
        // Percentage of trials that selected dose j as MTD;
        // Average number of patients treated
        // Average number of toxicities
        private static double[,] _ScenarioSummary;
        /// <summary>
        /// Rows are scenario-major: scenario s, dose d sits at row s*numDoses + d. Columns 0-3 are
        /// per dose; columns 4-6 (average total patients, average total toxicities, early-stop
        /// percentage) are set only on each scenario's first-dose row and stay 0 elsewhere.
        /// </summary>
        public static double[,] ScenarioSummary
        {
            get
            {
                return _ScenarioSummary;
            }
        }

        // Percentage of trials terminated early.
        private static double[] _vPercentEarlyStopping;

        /// <summary>
        /// Writes the static fields every method reads, so a new instance replaces the design for
        /// all callers. GetBoundary has to run afterwards, as its table depends on the cohort
        /// count, cohort size, target and cutoffs. The scenario list is kept by reference.
        /// </summary>
        public BOINsimulation(double dTarget, int numCohorts, int iCohortSize, int iEarlyStop, double dProbLowerCutoff, double dProbUpperCutoff, double dEliminationCutoff, bool bExtraSafe, double dOffset, List<Scenario> scenarios, int iStartDose, int numTrials)
        {
            _dTarget = dTarget;
            _numCohorts = numCohorts;
            _iCohortSize = iCohortSize;
            _iEarlyStop = iEarlyStop;
            _dProbLowerCutoff = dProbLowerCutoff;
            _dProbUpperCutoff = dProbUpperCutoff;
            _dEliminationCutoff = dEliminationCutoff;
            _bExtraSafe = bExtraSafe;
            _dOffset = dOffset;

            _Scenarios = scenarios;
            _iStartDose = iStartDose-1;// start dose is one based...here we use zero based
            _numTrials = numTrials;
        }
             
        // set _mBoundaries;
        public static void GetBoundary()
        {
            // numPatients is _mBoundaries[0,i];
            int numPatients = _numCohorts * _iCohortSize;

            // allocate room for _mBoundaries : For each number of patients: Num patients; escalation; de-escalation; elimination; termination 
            // allocate room for Max patients
            _mBoundaries = new int[(int)eBoundaryTypes.eNumBoundaryTypes, numPatients];

            // This local flag is always true, so the stop row is computed and printed whatever
            // _bExtraSafe holds.
            bool bUseExtraSafe = true;
            // Parameters are reset before every CDF call below; the (1,1) values are the uniform
            // prior behind the j+1, n-j+1 posterior shapes.
            BetaDistribution beta = new BetaDistribution(1, 1);

            // Column i describes a dose with i+1 patients, from 1 up to the trial maximum, so
            // Simulate and SelectMTD look up a column by patients minus 1.
            for (int i = 0; i < numPatients; i++)
            {
                // The multiplier depends only on the target and the lower cutoff, so it is the
                // same on every pass. Example, target 0.3 and lower cutoff 0.18:
                // ln(0.82/0.7)/ln(0.246/0.126) ≈ 0.158/0.669 ≈ 0.236.
                double lambda_e = Math.Log((1.0 - _dProbLowerCutoff) / (1.0 - _dTarget)) / Math.Log((_dTarget * (1.0 - _dProbLowerCutoff)) / (_dProbLowerCutoff * (1.0 - _dTarget)));
                // Example, target 0.3 and upper cutoff 0.42: ln(0.7/0.58)/ln(0.294/0.174) ≈
                // 0.188/0.525 ≈ 0.358.
                double lambda_d = Math.Log((1.0 - _dTarget) / (1.0 - _dProbUpperCutoff)) / Math.Log((_dProbUpperCutoff * (1.0 - _dTarget)) / (_dTarget * (1.0 - _dProbUpperCutoff)));
                int npatients = i + 1;
                _mBoundaries[(int)eBoundaryTypes.eNumPatientsTreated, i] = npatients;
                // Floor gives the largest toxicity count that still escalates: with 0.236, 3
                // patients give floor(0.71)=0 and 6 give floor(1.42)=1.
                _mBoundaries[(int)eBoundaryTypes.eEscalate, i] = (int)Math.Floor(lambda_e * npatients);
                // Ceiling gives the smallest count that de-escalates: with 0.358, 3 patients give
                // ceil(1.08)=2 and 6 give ceil(2.15)=3.
                _mBoundaries[(int)eBoundaryTypes.eDe_escalate, i] = (int)(Math.Ceiling(lambda_d * npatients));

                bool bEliminate = false;
                
                // With one or two patients no elimination count is set, and the flag keeps such
                // doses from ever being eliminated.
                if (npatients > 2)
                {
                    int j = 1;
                    // Searches upward for the smallest toxicity count j whose posterior Beta(j+1,
                    // n-j+1) puts more than _dEliminationCutoff probability above the target; the
                    // upper tail grows with j, so the first hit is the boundary.
                    for (; j <= npatients; j++)
                    {
                        beta.SetParameters(j + 1, npatients - j + 1);
                        if ((1.0 - beta.CDF(_dTarget)) > _dEliminationCutoff)
                        {
                            bEliminate = true;
                            break;
                        }
                    }
                    // If no count up to n passes, the dose cannot be eliminated at this size and
                    // the flag is stored.
                    if (bEliminate)
                    {
                        _mBoundaries[(int)eBoundaryTypes.eEliminate, i] = j;
                    }
                    else
                    {
                        _mBoundaries[(int)eBoundaryTypes.eEliminate, i] = iNotApplicableFlag;
                    }
                }
                else
                {
                    _mBoundaries[(int)eBoundaryTypes.eEliminate, i] = iNotApplicableFlag;
                }
                
                
                // Capping de-escalation at elimination means any count that eliminates the current
                // dose also meets the de-escalation test.
                if(bEliminate)
                {
                    if (_mBoundaries[(int)eBoundaryTypes.eDe_escalate, i] > _mBoundaries[(int)eBoundaryTypes.eEliminate, i])
                        _mBoundaries[(int)eBoundaryTypes.eDe_escalate, i] = _mBoundaries[(int)eBoundaryTypes.eEliminate, i];
                }
                
            }

            


            if (bUseExtraSafe)
            {
                // Same search as elimination but against _dEliminationCutoff minus _dOffset. With
                // a positive offset the threshold is lower, so the stopping count is never above
                // the elimination count.
                for (int i = 0; i < numPatients; i++)
                {
                    bool bStop = false;

                    if (_mBoundaries[(int)eBoundaryTypes.eNumPatientsTreated, i] > 2)
                    {
                        int j = 1;
                        for (; j <= _mBoundaries[(int)eBoundaryTypes.eNumPatientsTreated, i]; j++)
                        {
                            beta.SetParameters(j + 1, _mBoundaries[(int)eBoundaryTypes.eNumPatientsTreated, i] - j + 1);
                            if ((1.0 - beta.CDF(_dTarget)) > _dEliminationCutoff - _dOffset)
                            {
                                bStop = true;
                                break;
                            }
                        }
                        if (bStop)
                        {
                            _mBoundaries[(int)eBoundaryTypes.eStop, i] = j;
                        }
                        else
                        {
                            _mBoundaries[(int)eBoundaryTypes.eStop, i] = iNotApplicableFlag;
                        }
                    }
                    else
                    {
                        _mBoundaries[(int)eBoundaryTypes.eStop, i] = iNotApplicableFlag;
                    }
                }
            }


            // Print boundaries
            Console.Write("Number of patients treated ");
            // Each row lists one boundary type across patient counts; counts that do not apply
            // print as the full int.MaxValue digits.
            for (int i = 0; i < numPatients; i++)
            {
                Console.Write("{0, 2} ", _mBoundaries[(int)eBoundaryTypes.eNumPatientsTreated, i]);
            }
            Console.WriteLine();

            Console.Write("Escalate if # of DLT <=    ");
            for (int i = 0; i < numPatients; i++)
            {
                Console.Write("{0, 2} ", _mBoundaries[(int)eBoundaryTypes.eEscalate, i]);
            }
            Console.WriteLine();

            Console.Write("De-escalate if # of DLT >= ");
            for (int i = 0; i < numPatients; i++)
            {
                Console.Write("{0, 2} ", _mBoundaries[(int)eBoundaryTypes.eDe_escalate, i]);
            }
            Console.WriteLine();

            Console.Write("Eliminate if # of DLT >=   ");
            for (int i = 0; i < numPatients; i++)
            {
                Console.Write("{0, 2} ", _mBoundaries[(int)eBoundaryTypes.eEliminate, i]);
            }
            Console.WriteLine();


            if (bUseExtraSafe)
            {
                Console.Write("Stop trial if # of DLT >=  ");
                for (int i = 0; i < numPatients; i++)
                {
                    Console.Write("{0, 2} ", _mBoundaries[(int)eBoundaryTypes.eStop, i]);
                }
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Returns the n-1 successive differences x[i+1]-x[i]; a negative entry marks a drop. pava
        /// only calls it with at least two values.
        /// </summary>
        private static double[] diff(double[] x)
        {
            double[] d = new double[x.Length - 1];
            for (int i = 0; i < d.Length; i++)
            {
                d[i] = x[i + 1] - x[i];
            }
            return d;
        }

        /// <summary>
        /// Pool-adjacent-violators: it makes x non-decreasing by repeatedly replacing the first
        /// adjacent drop with the weighted mean of the two blocks involved. r holds a block label
        /// per element, starting at 1..n, and merged elements take the left label. The work is done
        /// on x in place and the same array is returned, so the caller's input is overwritten.
        /// </summary>
        public static double[] pava(double[] x, double[] wt)
        {
            int n = x.Length;
            int[] r = new int[n];

            // Zero or one value is already ordered and comes back untouched.
            if (n <= 1)
                return x;

            for (int i = 0; i < n; i++)
                r[i] = i + 1;

            bool[] bInBlock = new bool[n];

            int iLabel1, iLabel2;
            double dPooledMean, dWeightedSum, dSumOfWeights;
            double[] diffs;
            while (true)
            {
                // Differences are recomputed after each merge because pooling can create a new
                // drop against the block to its left.
                diffs = diff(x);
                int i = 0;
                for (; i < diffs.Length; i++)
                {
                    if (diffs[i] < 0)
                        break;
                }
                if (i == diffs.Length)
                    break;

                iLabel1 = r[i];
                iLabel2 = r[i + 1];

                // Marks every element carrying either label, not only positions i and i+1, so a
                // block merged earlier moves as a whole.
                for (int j = 0; j < n; j++)
                {
                    if (iLabel1 == r[j] || iLabel2 == r[j])
                        bInBlock[j] = true;
                    else
                        bInBlock[j] = false;
                }

                dWeightedSum = 0.0;
                dSumOfWeights = 0.0;

                for (int j = 0; j < n; j++)
                {
                    if (bInBlock[j])
                    {
                        dWeightedSum += x[j] * wt[j];
                        dSumOfWeights += wt[j];
                    }
                }


                // Example with unit weights: x = [0.2, 0.5, 0.3] drops at positions 1-2, both
                // become 0.4, giving [0.2, 0.4, 0.4] with no drop left. The weights in a block
                // need a non-zero sum.
                dPooledMean = dWeightedSum / dSumOfWeights;
                for (int j = 0; j < n; j++)
                {
                    if (bInBlock[j])
                    {
                        x[j] = dPooledMean;
                        r[j] = iLabel1;
                    }

                }
            }
            return x;
        }

        /// <summary>
        /// Takes a two-row matrix indexed by eMTDinputs with one column per dose, and needs
        /// GetBoundary to have run with room for each dose's patient count. It picks the dose
        /// through the three-array overload and also fills per-dose posterior summaries built from
        /// a Beta(0.05, 0.05) prior.
        /// </summary>
        public static MTDstats SelectMTD(int[,] mPatientDataByDose)
        {
            int numDoses = mPatientDataByDose.GetLength(1);

            int[] numToxicities = new int[numDoses];
            int[] numPatients = new int[numDoses];
            int[] eliminatedDose = new int[numDoses];

            for (int i = 0; i < numDoses; i++)
            {
                numToxicities[i] = mPatientDataByDose[(int)eMTDinputs.eNumToxicities, i];
                numPatients[i] = mPatientDataByDose[(int)eMTDinputs.eNumPatients, i];
                

                // A dose with at least 3 patients at or above its elimination count removes itself
                // and every higher dose. The count picks the boundary column, so it must not
                // exceed the table width.
                if (numPatients[i] >= 3 && numToxicities[i] >= _mBoundaries[(int)eBoundaryTypes.eEliminate, numPatients[i] - 1])
                {
                    for (int j = i; j < numDoses; j++)
                    {
                        eliminatedDose[j] = 1;
                    }
                }
               
            }
            // Extra safety looks only at the lowest dose; meeting its stop count removes all
            // doses, so the selection below returns iNotApplicableFlag.
            if (_bExtraSafe)
            {
                if (numPatients[0] >= 3 && numToxicities[0] >= _mBoundaries[(int)eBoundaryTypes.eStop, numPatients[0] - 1])
                {
                    for (int j = 0; j < numDoses; j++)
                    {
                        eliminatedDose[j] = 1;
                    }
                }
            }

            MTDstats mtdStats = new MTDstats();
            mtdStats.SelectedMTD = SelectMTD(numPatients, numToxicities, eliminatedDose);
            
            int[] ordNumPatients = new int[numDoses];
            int[] ordNumToxicities = new int[numDoses];
            int[] ordDosages = new int[numDoses];
            int k = 0;
            int n = 0;
            // Packs doses that treated anyone into the front of the ord arrays and keeps their
            // original index in ordDosages. Eliminated doses stay in here, unlike in the
            // three-array overload. n ends as the number packed.
            for (int i = 0; i < numDoses; i++)
            {
                if (numPatients[i]!=0)
                {
                    ordDosages[k] = i;
                    ordNumToxicities[k] = numToxicities[i];
                    ordNumPatients[k++] = numPatients[i];
                }
                n = k;
            }

            double[] qL = new double[n];
            double[] qU = new double[n];
            double[] postValue = new double[n];
            double[] unitWeights = new double[n];
            double[] postVar = new double[n];
            double[] invPostVar = new double[n];
            double[] x = new double[n];
            BetaDistribution beta = new BetaDistribution(1.0, 1.0);
            for (int i = 0; i < n; i++)
            {
                beta.SetParameters(ordNumToxicities[i]+0.05, ordNumPatients[i] - ordNumToxicities[i] + 0.05);
                postValue[i] = 1.0 - beta.CDF(_dTarget);// 1-pbeta(target, shape1=numToxicities[i]+0.05, shape2=(numPatients[i]-numToxicities[i])+0.05)$value;
                qL[i] = beta.CDFInverse(0.025); //qbeta(0.025, shape1=numToxicities[i]+0.05, shape2=(numPatients[i]-numToxicities[i])+0.05);
                qU[i] = beta.CDFInverse(0.975); // qbeta(0.975, shape1=numToxicities[i]+0.05, shape2=(numPatients[i]-numToxicities[i])+0.05
                unitWeights[i] = 1;
                // Posterior mean and variance of that Beta, where a+b is patients+0.1 and variance
                // is ab/((a+b)^2(a+b+1)). Example, 1 toxicity in 3: mean 1.05/3.1 ≈ 0.339,
                // variance 1.05*2.05/(9.61*4.1) ≈ 0.0546, weight ≈ 18.3.
                x[i] = (ordNumToxicities[i]+ 0.05)/(ordNumPatients[i]+0.1);
                postVar[i] = (ordNumToxicities[i] + 0.05) * (ordNumPatients[i] - ordNumToxicities[i] + 0.05) / ( Math.Pow(ordNumPatients[i] + 0.1,2) * (ordNumPatients[i] + 0.1 + 1));
                invPostVar[i] = (1.0) / (postVar[i]);
            }

            // Overdose probabilities are made non-decreasing with equal weights, and the means
            // with inverse-variance weights so doses with more patients pull harder; the quantiles
            // are left as computed.
            postValue = pava(postValue, unitWeights);
            x = pava(x, invPostVar);

            mtdStats.ProbOverdose = new double[numDoses];
            mtdStats.PostEstimate = new double[numDoses];
            mtdStats.Quantile_025 = new double[numDoses];
            mtdStats.Quantile_975 = new double[numDoses];

            
            // Doses with no patients keep dNAdoubleFlag in every array.
            for (int i = 0; i < numDoses; i++)
            {
                mtdStats.ProbOverdose[i] = dNAdoubleFlag;
                mtdStats.PostEstimate[i] = dNAdoubleFlag;
                mtdStats.Quantile_025[i] = dNAdoubleFlag;
                mtdStats.Quantile_975[i] = dNAdoubleFlag;
            }

            // Scatters the packed results back to their original dose positions.
            for (int i = 0; i < n; i++)
            {
                mtdStats.ProbOverdose[ordDosages[i]] = postValue[i];
                mtdStats.PostEstimate[ordDosages[i]] = x[i];
                mtdStats.Quantile_025[ordDosages[i]] = qL[i];
                mtdStats.Quantile_975[ordDosages[i]] = qU[i];
            }

            return mtdStats;
        }

        /// <summary>
        /// Returns the zero-based index of the dose whose isotonic posterior mean lies closest to
        /// the target. It returns iNotApplicableFlag when the lowest dose is eliminated or no
        /// patients sit on doses still in play. Only non-eliminated doses with patients take part,
        /// so the answer is never an eliminated or untried dose.
        /// </summary>
        public static int SelectMTD(int[] numPatients, int[] numToxicities, int[] doseEliminated)
        {
            int numPatients_Total = 0;
            int numDoses = numPatients.Length;
            for (int i = 0; i < numDoses; i++)
            {
                if (doseEliminated[i] == 0)
                    numPatients_Total += numPatients[i];
            }
            if (doseEliminated[0] == 1 || numPatients_Total == 0)
                return iNotApplicableFlag;


            int[] dosage = new int[numDoses];
            int[] ordNumToxicities = new int[numDoses];
            int[] ordNumPatients = new int[numDoses];
            int k = 0;
            int n = 0;
            // Past the check above, at least one dose is packed here, so x is non-empty and
            // dosage[iNearest] is valid.
            for (int i = 0; i < numDoses; i++)
            {
                if (numPatients[i] != 0 && doseEliminated[i] == 0)
                {
                    dosage[k] = i;
                    ordNumToxicities[k] = numToxicities[i];
                    ordNumPatients[k++] = numPatients[i];
                }
                n = k;
            
            }
            double[] x = new double[n];
            double postVar = 0;
            double[] invPostVar = new double[n];
            // For each dose, calculate the posterior mean toxicity rate and the inverse posterior variance
            for (int i = 0; i < n; i++)
            {
                x[i] = (ordNumToxicities[i] + 0.05) / (ordNumPatients[i] + 0.1);
                postVar = (ordNumToxicities[i] + 0.05) * (ordNumPatients[i] - ordNumToxicities[i] + 0.05) / ((ordNumPatients[i] + 0.1) * (ordNumPatients[i] + 0.1) * (ordNumPatients[i] + 0.1 + 1));
                invPostVar[i] = 1.0 / postVar;
            }

            // Weighted PAVA forces the estimates to rise with dose; pooled doses share one value.
            x = pava(x, invPostVar);

            double dMinDistance = 1e100;
            int iNearest = 0;
            // Adding (i+1)*1e-10 makes tied pooled values rise slightly. Among ties below the
            // target the higher dose wins, and above it the lower one. Example: target 0.3 with
            // pooled 0.25 and 0.25 picks the second. Strict < keeps the first of exactly equal
            // distances.
            for (int i = 0; i < x.Length; i++)
            {
                x[i] = x[i] + (i + 1) * 1e-10;  // for Break ties
                double dDistance = Math.Abs(_dTarget - x[i]);
                if (dDistance < dMinDistance)
                {
                    dMinDistance = dDistance;
                    iNearest = i;
                }
            }
            // Maps the packed position back to the original dose index.
            return dosage[iNearest];
        }

        public static string PrintMTDstatistics()
        {
            return "";
        }


        // For each cohort, set numToxicities, numPatients, numDoses,
        // for each scenario
        // update numToxicitySummary, numPatientsSummary, numDosesSummary
        public static void Simulate()
        {
            // Each scenario runs _numTrials trials from _iStartDose. Per-trial arrays are cleared
            // every trial and summary arrays every scenario. GetBoundary has to run first, and the
            // dose count comes from the first scenario.
            UniformDistribution uniformDistribution = new UniformDistribution(0.0, 1.0);

            int numDoses = _Scenarios[0].TrueProbabilities.Length;//Each scenario has a response distribution across a dose space: P1,P2,P3...
            int numCohorts = _numCohorts;
            int cohortSize = _iCohortSize;

            int[] numToxicities = new int[numDoses];
            int[] numPatientsTreated = new int[numDoses];
            int[] numDosesSummary = new int[numDoses];
            int[] numToxicitySummary = new int[numDoses];
            int[] numPatientsSummary = new int[numDoses];
            int[] doseEliminated = new int[numDoses];

            int numEarlyStopFromToxicity = 0;
            int numScenarios = _Scenarios.Count;

            // Seven columns: the four per-dose values plus three per-scenario totals stored on the
            // scenario's first-dose row.
            _ScenarioSummary = new double[numScenarios*numDoses,7];
            _vPercentEarlyStopping = new double[numScenarios];
            bool bReachTermBoundary = false;
            // For each scenario...
            for (int iscen = 0; iscen < numScenarios; iscen++)
            {

             
                Array.Clear(numDosesSummary, 0, numDoses);
                Array.Clear(numToxicitySummary, 0, numDoses);
                Array.Clear(numPatientsSummary, 0, numDoses);

                numEarlyStopFromToxicity = 0;
                // For each simulated trial
                for (int itrial = 0; itrial < _numTrials; itrial++)//
                {
                    Array.Clear(numToxicities, 0, numDoses);
                    Array.Clear(numPatientsTreated, 0, numDoses);
                    Array.Clear(doseEliminated, 0, numDoses);

                    int selectedDoseIndex = _iStartDose;
                    bReachTermBoundary = false;

                    // A trial uses at most numCohorts cohorts, so patients at any dose never
                    // exceed the boundary table width and the minus-1 column lookups stay in
                    // range.
                    for (int i = 0; i < numCohorts; ++i)//For each cohort in the trial
                    {
                        // For each patient in the cohort
                        // Determine if the patient has a toxicity at the current dose
                        double dRandom = 0;
                        for (int iPatient = 0; iPatient < cohortSize; ++iPatient)
                        {
                            dRandom = uniformDistribution.RandomValue();
                            // A draw below the scenario's true probability at the current dose
                            // counts as one toxicity.
                            if (dRandom <   _Scenarios[iscen].TrueProbabilities[selectedDoseIndex])
                            {
                                numToxicities[selectedDoseIndex]++;
                            }
                        }
                        numPatientsTreated[selectedDoseIndex] += cohortSize;
                        // Reaching _iEarlyStop at the current dose ends the trial before the
                        // decision rules. It still goes to dose selection and is not counted as
                        // stopped.
                        if (numPatientsTreated[selectedDoseIndex] >= _iEarlyStop)
                            break;

                        // The boundaries are indexed by the number of patients treated at the current dose
                        if (numToxicities[selectedDoseIndex] >= _mBoundaries[(int)eBoundaryTypes.eEliminate, numPatientsTreated[selectedDoseIndex] - 1])
                        {
                            // No patient-count guard is needed: with one or two patients the
                            // boundary is iNotApplicableFlag, so the test cannot pass. Elimination
                            // covers this dose and all above it.
                            for (int j = selectedDoseIndex; j < numDoses; j++)
                            {
                                doseEliminated[j] = 1;
                            }
                            // Eliminating the lowest dose leaves nothing to treat, so the trial
                            // ends as an early stop.
                            if (selectedDoseIndex == 0)
                            {
                                bReachTermBoundary = true;
                                break;
                            }
                        }

                       
                        // Applies only while on the lowest dose; with a positive offset the stop
                        // count can end the trial before that dose reaches elimination.
                        if (_bExtraSafe && selectedDoseIndex == 0 && numToxicities[selectedDoseIndex] >= Boundaries[(int)eBoundaryTypes.eStop, numPatientsTreated[selectedDoseIndex] - 1])
                        {
                            bReachTermBoundary = true;
                            break;
                        }

                        //Decision Rule (escalate/deescalate)
                        if (numToxicities[selectedDoseIndex] <= _mBoundaries[(int)eBoundaryTypes.eEscalate, numPatientsTreated[selectedDoseIndex] - 1] && selectedDoseIndex < numDoses - 1)
                        {
                            // Escalation is skipped when the next dose is eliminated, keeping the
                            // current dose; a count strictly between the two boundaries also keeps
                            // it.
                            if (doseEliminated[selectedDoseIndex + 1] == 0)
                                selectedDoseIndex++;
                        }
                        else if (numToxicities[selectedDoseIndex] >= _mBoundaries[(int)eBoundaryTypes.eDe_escalate, numPatientsTreated[selectedDoseIndex] - 1] && selectedDoseIndex > 0)
                        {
                            selectedDoseIndex--;
                        }
                    }

                    // Accumulate the number of patients treated at each dose; the number of toxicities observed, for the trial
                    for (int i = 0; i < numDoses; i++)
                    {
                        // Every trial, stopped or not, adds its counts to the averages.
                        numToxicitySummary[i] += numToxicities[i];
                        numPatientsSummary[i] += numPatientsTreated[i];
                    }

                    // If any of the conditions were met, then the trial was terminated, thus NoMTD;
                    // Otherwise, select MTD, and update that by 1
                    if (bReachTermBoundary)
                    {
                        numEarlyStopFromToxicity++;
                    }
                    else
                    {
                        int MTD = SelectMTD(numPatientsTreated, numToxicities, doseEliminated);
                        // Stopped trials and trials left with no MTD (iNotApplicableFlag) count as
                        // early stops, so selection percentages over doses add to 100 minus the
                        // early-stop percentage.
                        if (MTD == iNotApplicableFlag)
                            numEarlyStopFromToxicity++;
                        else
                            numDosesSummary[MTD] ++;
                    }
                }


                // Record the summary information
                for (int i = 0; i < numDoses; i++)
                {
                    // Example: 1000 trials with a dose selected 250 times gives 25 in column 1.
                    // Patients and toxicities are averaged over all trials, including stopped
                    // ones.
                    int ijIndex = numDoses*iscen + i;
                    _ScenarioSummary[ijIndex,0] = i + 1;//Dose level
                    _ScenarioSummary[ijIndex,1] = ((double)numDosesSummary[i]) / _numTrials  * 100; //Selection percentage of this dose level as the MTD
                    _ScenarioSummary[ijIndex,2] =  (double)numPatientsSummary[i] / _numTrials;      //Avg patients at each dose
                    _ScenarioSummary[ijIndex,3] =  (double)numToxicitySummary[i] / _numTrials;   //Avg # of toxicities at each dose
                }

                double total_toxicity = 0, total_numPatients = 0;
                for (int i = 0; i < numDoses; i++)
                {
                    total_numPatients += _ScenarioSummary[numDoses * iscen + i, 2];
                    total_toxicity += _ScenarioSummary[numDoses * iscen + i, 3];
                }
                // Totals are sums of the per-dose averages, kept only on the first-dose row.
                _ScenarioSummary[numDoses * iscen, 4] = total_numPatients;
                _ScenarioSummary[numDoses * iscen, 5] = total_toxicity;
                _ScenarioSummary[numDoses * iscen, 6] = (double)numEarlyStopFromToxicity/ _numTrials * 100;
                _vPercentEarlyStopping[iscen] = _ScenarioSummary[numDoses * iscen, 6];
            }
        }

        /// <summary>
        /// Reads _ScenarioSummary and _vPercentEarlyStopping, so Simulate has to run first; prints
        /// one block per scenario in list order.
        /// </summary>
        public static void PrintSummary()
        {
            int numDoses = _Scenarios[0].TrueProbabilities.Length;
            int numScenarios = _Scenarios.Count;

            Console.WriteLine();
            for (int i = 0; i < numScenarios; i++)
            {
                Console.Write("Selection percentage at each dose level (%):      ");
                for (int j = 0; j < numDoses; j++)
                {
                    Console.Write("{0, -10} ", _ScenarioSummary[numDoses * i + j, 1]);
                }
                Console.WriteLine();

                Console.Write("Number of patients treated at each dose level:    ");
                for (int j = 0; j < numDoses; j++)
                {
                    Console.Write("{0,-10:F2} ", _ScenarioSummary[numDoses * i + j, 2]);
                }
                Console.WriteLine();


                Console.Write("Number of toxicities observed at each dose level: ");
                for (int j = 0; j < numDoses; j++)
                {
                    Console.Write("{0, -10:F2} ", _ScenarioSummary[numDoses * i + j, 3]);
                }

                // Each scenario's totals and early-stop percentage sit on its first-dose row.
                Console.WriteLine();
                Console.WriteLine("Average number of toxicities: {0}", _ScenarioSummary[numDoses * i, 5]);
                Console.WriteLine("Average number of patients: {0}", _ScenarioSummary[numDoses * i, 4]);
                Console.WriteLine("Percentage of early stopping due to toxicity: {0}", _vPercentEarlyStopping[i]);
                Console.WriteLine("Risk of poor allocation: ");
                Console.WriteLine("Risk of high toxicity: ");
            }
          
        }
    }

    /// <summary>
    /// Row indices of the matrix passed to SelectMTD(int[,]): patients in row 0, toxicities in row
    /// 1.
    /// </summary>
    public enum eMTDinputs
    {
        eNumPatients = 0,
        eNumToxicities = 1,
    };
}

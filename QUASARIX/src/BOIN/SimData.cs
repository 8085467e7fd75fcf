/*
 * Holds trial-simulation inputs and trial-conduct data. Scenario keeps a matrix of true
 * probabilities flattened row-major into one array, with a separate row count. SimData bundles the
 * TrialDesign, the scenarios, the simulation count and seed, the recorded patients, a two-row
 * TrialData matrix and a flowchart file. Both classes keep 2-D data as flat arrays, and their Get
 * and Set methods convert between the flat and rectangular forms.
 */
using System;
using System.Collections.Generic;
using QUASARIX.Pelnovan.Utilities;

namespace BOIN
{
    [Serializable]
    public class Scenario
    {
        public String Name { get; set; }
        public Double[] TrueProbabilities { get; set; } //For Two Drug Trials, this needs to be m*n where m is Drug A and n is Drug B

        private int _iRowsPerScenario = 0;
        /// <summary>
        /// When this is 0 it falls back to the current array length, which means one probability per
        /// row. A null array throws.
        /// </summary>
        public int RowsPerScenario
        {
            get {
                if (_iRowsPerScenario == 0)
                    {
                        // With no stored row count, the array reads as a single column: six
                        // probabilities give six rows of one value each.
                        return TrueProbabilities.Length;
                    }
                    return this._iRowsPerScenario;
                }
            set { this._iRowsPerScenario = value; }
        }

        public double[,] GetTrueProbabilities()
        {
            // Integer division sets the shape. Six probabilities with two rows give 2x3, and
            // ret[1,2] takes TrueProbabilities[1*3+2], i.e. element 5. Seven with two rows still
            // give 2x3, and the seventh is dropped. An empty array with no row count divides by
            // zero.
            int colCount = TrueProbabilities.Length / RowsPerScenario;
            double[,] ret = new double[RowsPerScenario, colCount];
            for(int row = 0; row < RowsPerScenario; row++)
            {
                for(int col = 0; col < colCount; col++)
                {    
                    ret[row, col] = TrueProbabilities[row * colCount + col];
                }
            }
            return ret;
        }

        public void SetTrueProbabilities(double[,] mProbs)
        {
            int colCount = mProbs.GetLength(1);
            // The row count is stored so GetTrueProbabilities rebuilds the same shape. A matrix
            // with zero rows stores 0, which the getter reads as "use the array length".
            RowsPerScenario = mProbs.GetLength(0);
            double[] ret = new double[RowsPerScenario * colCount];

            for (int row = 0; row < RowsPerScenario; row++)
            {
                for (int col = 0; col < colCount; col++)
                {
                    ret[row * colCount + col] = mProbs[row, col];
                }
            }
            TrueProbabilities = ret;
        }
    }

    [Serializable]
    public class SimData
    {
       //Trial Simulator
       public TrialDesign TrialDesign { get; set; }
       public List<Scenario> Scenarios { get; set; }
       public int NumberOfSimulations { get; set; }
       public UInt32 Seed { get; set; }
       
        //Trial Conduct
       public List<Patient> Patients { get; set; }

        //A two-row array, where the first row is the number of patients at each dose and the second row is the number of toxicities
       public Int32[] TrialData { get; set; } 

        //Stored for reporting generation
        public Boolean IsTrialConduct()
        {
            // True once any patient is recorded. It requires Patients to be non-null, which the
            // constructor ensures.
            return (Patients.Count > 0);
        }

        public GenericFileEntity Flowchart { get; set; }

        public SimData()
        {
            this.TrialDesign = new TrialDesign();
            this.Scenarios = new List<Scenario>();
            this.Patients = new List<Patient>();
        }

        public void PopulateFrom(SimData SimulatorData)
        {
            // Only references are copied, so afterwards this object and SimulatorData share the
            // same TrialDesign, Scenarios, Patients, TrialData and Flowchart instances.
            this.TrialDesign = SimulatorData.TrialDesign;
            this.NumberOfSimulations = SimulatorData.NumberOfSimulations;
            this.Seed = SimulatorData.Seed;
            this.TrialData = SimulatorData.TrialData;
            this.Scenarios = SimulatorData.Scenarios;
            this.Patients = SimulatorData.Patients;
            this.Flowchart = SimulatorData.Flowchart;
        }

        public void SetTrialData(Int32[,] mTrialData)
        {
            // Expects exactly two rows, stored row 0 first: a 2x3 input [[3,3,6],[0,1,2]] becomes
            // [3,3,6,0,1,2].
            Int32 totalLength = mTrialData.Length;
            Int32 colCount = totalLength / 2;
            Int32[] ret = new Int32[totalLength];
            int i = 0;
            for(int row = 0; row < 2; row++)
            {
                for (int col = 0; col < colCount; col++)
                {
                    ret[i] = mTrialData[row, col];
                    i++;
                }
            }
            TrialData = ret;
        }

        public Int32[,] GetTrialData()
        {
            Int32 colCount = 0;
            Int32 rowCount = 0;
            // Null TrialData gives an empty 0x0 matrix. Otherwise the flat array is split in half,
            // with the first half becoming row 0.
            if (TrialData != null)
            {
                colCount = TrialData.Length / 2;
                rowCount = 2;
            }
            Int32[,] ret = new Int32[rowCount,colCount];
            int i = 0;
            for (int row = 0; row < rowCount; row++)
            {
                for (int col = 0; col < colCount; col++)
                {
                    ret[row, col] = TrialData[i];
                    i++;
                }
            }
            return ret;
        }
    }
}

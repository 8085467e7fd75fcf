using System;
using System.Text;

namespace MNL
{
    //--------------------------------------------------------------------------------
    // C# zero-based dense matrix, as used by LinearSolver
    //--------------------------------------------------------------------------------
    public class Matrix
    {
        private double[,] m_array;

        // create a matrix of zeros with the given dimensions
        public Matrix(int numRows, int numCols)
        {
            m_array = new double[numRows, numCols];
        }

        // create from another matrix
        public Matrix(Matrix M)
        {
            m_array = (double[,])M.m_array.Clone();
        }

        public int NumRows
        {
            get { return m_array.GetLength(0); }
        }

        public int NumCols
        {
            get { return m_array.GetLength(1); }
        }

        public double this[int i, int j]
        {
            get { return m_array[i, j]; }
            set { m_array[i, j] = value; }
        }

        // Display the matrix one row a line, with the given number of significant digits.
        public string ToString(int width)
        {
            StringBuilder sb = new StringBuilder();
            string ifmt = string.Format("G{0}", width);
            for (int i = 0; i < NumRows; i++)
            {
                sb.Append("[");
                for (int j = 0; j < NumCols; j++)
                {
                    sb.Append(m_array[i, j].ToString(ifmt));
                    if (j < NumCols - 1)
                        sb.Append(", ");
                }
                sb.Append("]\n");
            }
            return sb.ToString();
        }
    }
}

using System;

namespace MNL
{

    //--------------------------------------------------------------------------------
    // C# implementation of the LINPACK linear equation solver.  Utilizes
    // LU Factorization and gaussian elimination.
    // See Lapack User's Guide page 34 for more details.
    //--------------------------------------------------------------------------------
    public class LinearSolver
    {
        // number of equations/ rows in the matrix
        private int m_size;
        // keep track of row swaps seen during pivoting
        private int[] m_index;

        // Stores the LU factorization for the set matrix
        private Matrix m_factoredMatrix;

        public void SetMatrix(Matrix M)
        {
            if (M.NumRows != M.NumCols)
            {
                string msg = string.Format(
                    "{0} Received {1} by {2} matrix. {3}",
                    "LinearSolver requires a square matrix.",
                    M.NumRows,
                    M.NumCols,
                    "If you want to solve an over-determined system, use " +
                    "OverdeterminedLinearSolver.");
                throw new ArgumentException(msg);
            }

            m_size = M.NumRows;
            // A copy is factored, so the caller's matrix is left unchanged.
            m_factoredMatrix = new Matrix(M);
            m_index = new int[m_size];
            // Factoring once here lets repeated Solve calls reuse it.
            LU_Factor();
        }

        // Compute the determinant of the matrix passed to the solver.
        // Useful for debugging, but rarely used.
        public double Determinant()
        {
            // m_size is zero before SetMatrix and also after a 0-by-0 matrix.
            if (m_size == 0)
            {
                string msg =
                    "No matrix has been set. Call SetMatrix before any " +
                    "other methods on this class.";
                throw new ArgumentException(msg);
            }

            double result = 1.0;
            for (int i = 0; i < m_size; i++)
            {
                // The determinant is the product of U's diagonal, with the sign set by the row
                // swaps.
                result *= m_factoredMatrix[i, i];
                // every row interchange made during pivoting flips the sign
                if (m_index[i] != i)
                    result = -result;
            }
            return result;
        }

        // Solve a system of linear equations of the form
        // B = AX
        // rhs corresponds with vector B.
        public void Solve(Vector rhs, Vector solution)
        {
            // if m_size == 0, throw the same error message and return.
            if (m_size == 0)
            {
                string msg = "No matrix has been set. Call SetMatrix before " +
                    "any other methods on this class.";
                throw new ArgumentException(msg);
            }

            if (m_size != rhs.Length)
            {
                string msg = string.Format(
                    "Incompatibile input: Set matrix has dimension {0} but rhs " +
                    "vector has dimension {1}.",
                    m_size,
                    rhs.Length);
                throw new ArgumentException(msg);
            }
            // LU_Solve works on a copy of rhs; the result is copied into the caller's solution.
            Vector result;
            LU_Solve(rhs, out result);
            for (int i = 0; i < m_size; i++)
                solution[i] = result[i];
        }

        // Create an "LU" factorization of the matrix/ system.
        // Code is based upon the Lapack analog of "general square matrix lu 
        // decomposition"
        protected void LU_Factor()
        {
            for (int k = 0; k < m_size; k++)
            {
                int swapIndex = k;
                // Partial pivoting picks the largest magnitude in column k, which limits growth of
                // rounding error.
                double max = Math.Abs(m_factoredMatrix[k, k]);

                // scan down a single column k and store the index of the 
                // maximal element.  Maximal coefficient will be used as the diagonal
                // element
                for (int i = k + 1; i < m_size; i++)
                {
                    if (Math.Abs(m_factoredMatrix[i, k]) > max)
                    {
                        swapIndex = i;
                        max = Math.Abs(m_factoredMatrix[i, k]);
                    }
                }
                // m_index[k] records the row swapped with row k; Determinant and LU_Solve replay
                // these swaps in order.
                m_index[k] = swapIndex;

                // Throws only on an exactly zero pivot; nearly singular matrices pass with large
                // errors.
                if (m_factoredMatrix[swapIndex, k] == 0.0)
                {
                    string matrixText = m_factoredMatrix.ToString(13);
                    string errMsg = string.Format(
                        "Factorization failed because of zero pivot at ({0}, {1}).\n{2}",
                        swapIndex,
                        k,
                        matrixText);
                    throw new ApplicationException(errMsg);
                }

                // if index k is not "diagonal", swap rows in all columns
                if (swapIndex != k)
                {
                    // Whole rows are swapped, including earlier multipliers, so L stays consistent
                    // with the swaps.
                    for (int j = 0; j < m_size; j++)
                    {
                        max = m_factoredMatrix[k, j];
                        m_factoredMatrix[k, j] = m_factoredMatrix[swapIndex, j];
                        m_factoredMatrix[swapIndex, j] = max;
                    }

                }

                // compute the multipliers for the elimination step
                if (k < m_size)
                {
                    // The multipliers are stored below the diagonal, forming the unit lower factor
                    // L.
                    double gamma = 1.0 / m_factoredMatrix[k, k];
                    for (int i = k + 1; i < m_size; i++)
                    {
                        m_factoredMatrix[i, k] *= gamma;
                    }
                }

                // impact on the remaining elements
                if (k < m_size)
                {
                    for (int j = k + 1; j < m_size; j++)
                    {
                        for (int i = k + 1; i < m_size; i++)
                        {
                            // Subtracting the outer product updates the trailing submatrix for the
                            // next step.
                            m_factoredMatrix[i, j] -=
                                m_factoredMatrix[i, k] * m_factoredMatrix[k, j];
                        }
                    }
                }
            }
        }

        // perform forward and back substitution
        protected void LU_Solve(Vector rhs, out Vector solution)
        {
            // local indices for convenience of inspection
            int k, firstNonzeroRow;

            // leading zero entries of the right hand side are skipped during
            // forward substitution.
            bool firstNonzeroB = false;

            double temp = 0.0;
            // Work on a copy of rhs, so the caller's rhs is left unchanged.
            solution = new Vector(rhs);
            firstNonzeroRow = 0;

            for (k = 0; k < m_size; k++)
            {
                int swapIndex = m_index[k];
                // Each swap is applied to the right-hand side in the same order it was made during
                // factoring.
                temp = solution[swapIndex];
                solution[swapIndex] = solution[k];
                if (firstNonzeroB)
                {
                    // Sums start at firstNonzeroRow, the first nonzero entry, since earlier entries
                    // contribute zero.
                    for (int i = firstNonzeroRow; i <= k - 1; i++)
                    {
                        temp -= m_factoredMatrix[k, i] * solution[i];
                    }
                }
                else if (temp != 0)
                {
                    firstNonzeroRow = k;
                    firstNonzeroB = true;
                }
                solution[k] = temp;
            }

            // row echelon form - use back substitution with set matrix to solve for x
            for (int i = m_size - 1; i >= 0; i--)
            {
                k = i;
                temp = solution[k];
                for (int j = k + 1; j < m_size; j++)
                {
                    temp -= m_factoredMatrix[k, j] * solution[j];
                }
                // U's diagonal is nonzero, as checked during factoring.
                solution[k] = temp / m_factoredMatrix[k, k];

            }
        }
    }
}

using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace MNL
{
    //--------------------------------------------------------------------------------
    // C# zero-based vector class with common operations
    //--------------------------------------------------------------------------------
    public class Vector
    {
        #region Constructors and related methods
        /// <summary>
        /// Capacity may exceed Length after a shrink or parsing; entries beyond m_size are ignored.
        /// </summary>
        private double[] m_array;
        private int m_size;

        #region Properties

        public int Length
        {
            get { return m_size; }
        }

        public int Capacity
        {
            get { return m_array.Length; }
        }
        #endregion

        // delimiter used when displaying the vector.
        private String m_delimiter = ", ";

        // create a vector with the given size
        public Vector(int size)
        {
            // A negative size makes the array allocation throw.
            m_size = size;
            m_array = new double[m_size];
        }

        // or specify a default value for the entries
        public Vector(int size, double defaultValue)
        {
            m_size = size;
            m_array = new double[m_size];
            for (int i = 0; i < m_size; i++)
            {
                m_array[i] = defaultValue;
            }
        }

        // create from another vector
        public Vector(Vector v)
        {
            m_delimiter = v.m_delimiter;
            m_size = v.m_size;
            m_array = new double[m_size];
            // Only the first m_size entries are copied, so the new capacity equals the length.
            Array.Copy(v.m_array, m_array, m_size);
        }

        public Vector(double[] a)
        {
            m_size = a.Length;
            m_array = new double[m_size];
            a.CopyTo(m_array, 0);
        }

        // Cast a naked double[] object into a vector.  Have to use the explicit keyword
        // because am concerned about implicit naked arrays appearing as vectors in some
        // operations.
        public static explicit operator Vector(double[] a)
        {
            return new Vector(a);
        }

        // Get an iterator over the vector
        public IEnumerator GetEnumerator()
        {
            // Only the first Length entries are enumerated, not spare capacity.
            return ((double[])this).GetEnumerator();
        }

        // Display the vector, using the m_delimiter as a delimiter.
        // The default precision is 13 significant digits.
        public override string ToString()
        {
            return ToString(13);
        }

        // used to easily set the precision.
        public string ToString(int width)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[");

            string ifmt = string.Format("G{0}", width);
            for (int i = 0; i < m_size; i++)
            {
                // AppendFormat treats the value text as a format string.
                sb.AppendFormat(m_array[i].ToString(ifmt, CultureInfo.InvariantCulture));
                if (i < (m_size - 1))
                {
                    sb.Append(m_delimiter);
                }
            }
            sb.Append("]");
            return sb.ToString();
        }

        // read a string into a vector object
        // example
        // Vector v = new Vector("[2, 3, 4]");
        public Vector(String stringRep)
        {
            // Braces are required; "[]" or "[ ]" gives an empty vector.
            if (stringRep.Length < 2 || !stringRep.StartsWith("[")
                || !stringRep.EndsWith("]"))
                throw new ArgumentException("Invalid string format: " + stringRep);

            // strip the starting and ending braces off of the string
            String temp = stringRep.Substring(1, stringRep.Length - 2);
            temp = temp.Trim();

            // the string length is an upper bound on the number of entries
            m_array = new double[stringRep.Length];

            // splits on a comma followed by any amount of white space
            Regex rgx = new Regex(@",\s*");
            // Splitting on commas only; whitespace-separated numbers fail to parse.
            String[] components = rgx.Split(temp);
            m_size = 0;
            try
            {
                foreach (String component in components)
                {
                    // Empty pieces, as from a trailing comma, are skipped rather than parsed as
                    // zero.
                    if (component.Length > 0)
                    {
                        // The invariant culture is used, so the decimal separator is always '.',
                        // as ToString writes it, whatever the current culture.
                        m_array[m_size] = double.Parse(component, CultureInfo.InvariantCulture);
                        m_size++;
                    }
                }
            }
                // if the string was ill formatted, give the chance to catch this exception.
            catch (FormatException)
            {
                throw new ArgumentException("Unable to parse input: " + stringRep);
            }
        }
        // Cast a naked string object into a vector.  Have to use the explicit keyword
        // because am concerned about implicit string appearing as vectors in some
        // operations.
        // read a string into a vector object
        // example
        // Vector v = (Vector)"[1,3.5,6]";	
        public static explicit operator Vector(string str)
        {
            return new Vector(str);
        }

        // initialize all the values in the vector to a single value
        public void Initialize(double value)
        {
            for (int i = 0; i < m_size; i++)
            {
                m_array[i] = value;
            }
        }

        // Explicit cast into a double[]
        public static explicit operator double[](Vector v)
        {
            double[] x = new double[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                x[i] = v.m_array[i];
            }
            return x;
        }

        // validity conditions on the index
        protected void ValidateIndex(int i)
        {
            // Only the upper bound is checked here; a negative index is caught by the array access
            // itself.
            if (i >= m_size)
            {
                string msg = string.Format(
                    "Index too large: {0}. Maximum possible: {1}",
                    i,
                    m_size - 1);
                throw new IndexOutOfRangeException(msg);
            }
        }
        #endregion

        #region Accessor functions
        // retrieve indices
        public double this[int i]
        {
            get
            {
                // Checked against m_size, not capacity, so slots beyond Length are not reachable.
                ValidateIndex(i);
                return m_array[i];
            }
            set
            {
                ValidateIndex(i);
                m_array[i] = value;
            }
        }
        #endregion

        #region Static methods and functions
        // Compare two vectors for equality, with a given tolerance on the equality.
        // If the two vectors are of different dimension, return false
        public static bool ApproximatelyEqual(
            Vector lhs,
            Vector rhs,
            double tolerance)
        {
            if (lhs.m_size != rhs.m_size)
                return false;

            bool isEqual = true;
            // The loop stops at the first entry that differs by more than the tolerance.
            for (int i = 0; isEqual && i < lhs.m_size; i++)
            {
                isEqual = Math.Abs(lhs[i] - rhs[i]) <= tolerance;
            }
            return isEqual;
        }

        #region operators
        // Add two vectors together
        public static Vector operator +(Vector lhs, Vector rhs)
        {
            if (lhs.m_size != rhs.m_size)
            {
                string msg = string.Format(
                    "Cannot add vectors of different sizes: {0} and {1}.",
                    lhs.m_size,
                    rhs.m_size);
                throw new ArgumentException(msg);
            }

            // we need to copy the lhs vector before performing the addition because
            // we wish to preserve reference equalities.  Namely, we do not wish to store
            // the output in the lhs, but rather new reference.
            Vector v = new Vector(lhs);

            for (int i = 0; i < lhs.m_size; i++)
            {
                v[i] += rhs[i];
            }
            return v;
        }

        // Subtract two vectors 
        public static Vector operator -(Vector lhs, Vector rhs)
        {
            if (lhs.m_size != rhs.m_size)
            {
                string msg = string.Format(
                    "Cannot subtract vectors of different sizes: {0} and {1}.",
                    lhs.m_size,
                    rhs.m_size);
                throw new ArgumentException(msg);
            }
            // we need to copy the lhs vector before performing the subtraction because
            // we wish to preserve reference equalities.  Namely, we do not wish to store
            // the output in the lhs, but rather new reference.
            Vector v = new Vector(lhs);

            for (int i = 0; i < lhs.m_size; i++)
            {
                v[i] -= rhs[i];
            }
            return v;
        }

        // Multiply a vector by a scalar c
        public static Vector operator *(double c, Vector v)
        {
            // A copy keeps the operand vector unchanged.
            Vector result = new Vector(v);
            for (int i = 0; i < v.m_size; i++)
            {
                result[i] *= c;
            }
            return result;
        }

        // Multiply a vector by a scalar c
        public static Vector operator *(Vector v, double c)
        {
            return c * v;
        }
        #endregion

        #region DotProduct, L2Norm
        // calculate the dot product of two vectors.
        public static double DotProduct(
            Vector lhs,
            Vector rhs)
        {
            if (lhs.m_size != rhs.m_size)
            {
                string msg = string.Format(
                    "Cannot form dot product vectors of different sizes: {0} and {1}.",
                    lhs.m_size,
                    rhs.m_size);
                throw new ArgumentException(msg);
            }

            double sum = 0;
            for (int i = 0; i < lhs.m_size; i++)
            {
                sum += lhs[i] * rhs[i];
            }
            return sum;
        }

        // calculate the L2 norm of this vector
        public double L2Norm()
        {
            // Squaring in DotProduct can overflow for entries above about 1e154.
            return Math.Sqrt(DotProduct(this, this));
        }
        #endregion

        #endregion

        #region Other methods
        // Vector v = new Vector(5)
        // v[10] = 5 // raises index out of bounds exception
        // v.Resize(15);
        // v[10] = 5; // ok
        // If retainOldData is true the old entries are kept (copied into a new array when
        // one is needed); otherwise every entry starts at zero.
        public void Resize(int newSize, bool retainOldData = true)
        {
            // store the old data in a buffer array.
            // have to create an entirely new array anyways in this scenario because arrays
            // are immutably sized.
            if (newSize <= m_array.Length)
            {
                // array doesn't need to be resized; entries grown back into are zeroed, and
                // all of them when the old data is not retained
                for (int i = retainOldData ? m_size : 0; i < newSize; i++)
                    m_array[i] = 0;
                m_size = newSize;
                return;
            }

            double[] buffer = new double[newSize];

            if (retainOldData)
            {
                // Copies only the old Length entries, not spare capacity.
                Array.Copy(m_array, buffer, m_size);
            }
            // m_size is set after the copy, so the zero-fill loop below never runs; the new
            // array is already zeroed.
            m_size = newSize;

            for (int i = m_size; i < newSize; i++)
            {
                buffer[i] = 0;
            }

            // assign the member array.
            m_array = buffer;
        }

        // Sort the elements in the vector
        public void Sort()
        {
            // Only the first Length entries are sorted.
            Array.Sort(m_array, 0, Length);
        }
        #endregion
    }
}

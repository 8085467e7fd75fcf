#region Using Section

using System;
using System.Collections.Generic;
using System.Text;

#endregion // Using Section

namespace QUASARIX.Pelnovan.Utilities
{
	/// <summary>
	/// Class for creating a multi-line pretty-printable output
	/// </summary>
	/// 
	public class StringMatrix
	{
		/// <summary>
		/// Constructor.  Sets internals to create a list.
		/// </summary>
		public StringMatrix()
		{
			// Zero rows, so every index and SetRow throws until rows exist.
			Create(0, 0);
		} //Constructor
			/// ***************************************************************
		/// 
		/// <summary>
		/// Constructor.  Creates a matrix of the given dimensions.
		/// </summary>
		/// 
		public StringMatrix(int iRows, int iCols)
		{
			Create(iRows, iCols);
		}

		/// ***************************************************************
		/// 
		/// <summary>
		/// Performs the actual work of allocating space for the matrix.
		/// </summary>
		/// 
		private void Create(int iRows, int iCols)
		{
			m_Strings = new List<List<string>>();
			for (int i = 0; i < iRows; i++)
			{
				m_Strings.Add(new List<string>());
				for (int j = 0; j < iCols; j++)
				{
					m_Strings[i].Add("");
				}
			}
		} //Create

		/// ***************************************************************
		/// 
		/// <summary>
		/// String retrieval call for a 2-d matrix.
		/// </summary>
		/// 
		public string At(int iRow, int iCol)
		{
			return m_Strings[iRow][iCol];
		}

		/// ***************************************************************
		/// 
		/// <summary>
		/// Indexer for a 2-d string matrix.
		/// </summary>
		/// 
		public string this[int iRow, int iCol]
		{
			get
			{
				return m_Strings[iRow][iCol] ;
			}

			set
			{
				m_Strings[iRow][iCol] = value;
			}
		} //Indexer for a 2-d matrix

		/// ***************************************************************
		/// 
		/// <summary>
		/// Method for setting entire contents of a row.  List must have
		/// sufficient storage.
		/// </summary>
		/// 
		public void SetRow(int iRow, string[] aItems)
		{
			// A longer aItems than the row's width throws ArgumentOutOfRangeException. A shorter
			// one leaves the remaining cells unchanged.
			for (int i = 0; i < aItems.Length; i++)
			{
				m_Strings[iRow][i] = aItems[i];
			}
		} //SetRow

		/// ***************************************************************
		/// 
		/// <summary>
		/// This method sets the widths of each column, padding entries in the column as
		/// needed to make them left-justified.
		/// </summary>
		/// 
		public int[] SetColWidths()
		{
			int iStrLen = 0, iMaxLen = 0;
			int iRows = m_Strings.Count;
			int iCols = 0;

			if (iRows > 0)
			{
				// The column count comes from row 0, and every row must be at least that wide.
				// Cells must be non-null, since Length is read.
				iCols = m_Strings[0].Count;
			}

			int[] aRetVal = new int[iCols];

			//for each column
			string sFormat = "";
			for (int ic = 0; ic < iCols; ic++)
			{
				iMaxLen = 0;
				for (int ir = 0; ir < iRows; ir++)
				{
					iStrLen = m_Strings[ir][ic].Length;
					if (iStrLen > iMaxLen)
					{
						iMaxLen = iStrLen;
					}
				}

				aRetVal[ic] = iMaxLen;

				//pad each string with blanks as needed
				for (int ir = 0; ir < iRows; ir++)
				{
					iStrLen = m_Strings[ir][ic].Length;
					if (iStrLen < iMaxLen)
					{
						// A negative width left-justifies: a width of 5 gives "{0,-5}", so "ab"
						// becomes "ab   ".
						sFormat = "{" + string.Format("0,{0}", -iMaxLen) + "}";

						m_Strings[ir][ic] = string.Format(sFormat,
														  m_Strings[ir][ic]);
					}
				}
			}
			// Padding is applied in place, so a second call returns the same widths and changes
			// nothing.
			return aRetVal;
		} //setColWidths

		/// ***************************************************************
		/// 
		/// <summary>
		/// Returns the entire matrix, white-spaces and all, as a string.
		/// This method, without a call to setColWidths(), will result in 
		/// a simple string.
		/// </summary>
		/// 
		public override string ToString()
		{
			string sFormat = "";
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < m_Strings.Count; i++)
			{
				// Every row, including the first, starts with "\n", and cells are joined by two
				// spaces. Row {"ab","c"} becomes "\nab  c".
				sb.Append("\n");
				for (int j = 0; j < m_Strings[i].Count; j++)
				{
					sFormat = (j == 0) ? "{0}" : "  {0}";
					sb.AppendFormat(sFormat, m_Strings[i][j]);
				}
			}

			return sb.ToString();

		} //toString

		#region Member Data

		List<List<string>> m_Strings;

		#endregion //Member Data
	}
}

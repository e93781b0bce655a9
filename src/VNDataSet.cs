using System;
using System.Data;
using System.Linq;
using MqUtilsNET;
using System.Collections.Generic;

namespace CyneZo
{
	public class VNDataSet
	{

		/// <summary>
		/// Returns a CSV string based on the contents of the specified DataTable.
		/// </summary>
		/// <param name="sourceTable">Source table to convert to CSV.</param>
		/// <param name="includeHeaders">Boolean indicator as to whether to include a header row in the result.</param>
		/// <param name="sRowDelim">Row delimiter.</param>
		/// <param name="sColDelim">Column delimiter.</param>
		/// <param name="sValWrapChar">Character to wrap values in.</param>
		/// <returns>A CSV string.</returns>
		public static string ToCSV(DataTable sourceTable, bool includeHeaders, string sRowDelim, string sColDelim, string sValWrapChar)
		{
			// Every value, including the last on a line, is followed by sRowDelim, and string
			// concatenation per row makes large tables quadratic in cost.
			string sCSV = "";

			if (includeHeaders)
			{
				IEnumerable<string> headerValues = sourceTable.Columns
					.OfType<DataColumn>()
					.Select(column => VNString.QuoteValue(column.ColumnName, sValWrapChar));
				sCSV = string.Join(sColDelim, headerValues) + sRowDelim;
			}

			IEnumerable<string> items = null;

			foreach (DataRow row in sourceTable.Rows)
			{
				// DBNull converts to an empty string, so a null field and an empty string look
				// alike in the output.
				items = row.ItemArray.Select(field => VNString.QuoteValue(field.ToString(), sValWrapChar)).ToArray();
				sCSV += string.Join(sColDelim, items) + sRowDelim;
			}

			return sCSV;
		}
	}
}

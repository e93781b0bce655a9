/*
 * Lets a foreach walk the rows of a DataSet's first table, yielding each row as a new VNDataRow.
 * The object is its own enumerator, so every GetEnumerator call restarts one shared cursor, and
 * nested loops over one instance share a position.
 */
using System.Data;
using System.Collections;
using MqDBTools404;

namespace CyneZo
{
	public class VNDataRowCollection : IEnumerable, IEnumerator
	{
		IEnumerator _enumerator = null;
		DataRowCollection _drc = null;

		public VNDataRowCollection(DataSet ds)
		{
			if(ds !=null && ds.Tables.Count > 0) { _drc = ds.Tables[0].Rows; }
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			if (_drc != null)
			{
				// With no table, _enumerator stays null and MoveNext returns false.
				_enumerator = _drc.GetEnumerator();
			}

			return this;
		}

		object IEnumerator.Current
		{
			get
			{
				// A fresh wrapper is built on each read of Current.
				VNDataRow vrow = new VNDataRow((DataRow)_enumerator.Current);
				return vrow;
			}
		}


		bool IEnumerator.MoveNext()
		{
			return _enumerator != null && _enumerator.MoveNext();
		}

		void IEnumerator.Reset()
		{
			_enumerator.Reset();
		}

	}
}

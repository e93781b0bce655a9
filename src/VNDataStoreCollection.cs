/*
 * Wraps each store of a CMqDataStoreCollection in a VNDataStore and finds them by datastore type.
 * A lookup miss logs warnings and returns null.
 */
using MqDBTools404;
using MqUtilsNET;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace CyneZo
{
	public class VNDataStoreCollection: IEnumerable
	{
		private List<VNDataStore> _dataStores = null;

		public VNDataStoreCollection(CMqDataStoreCollection mqDataStores)
		{
			try
			{
				_dataStores = new List<VNDataStore>();
				int index = 0;
				Array items = mqDataStores.ItemsArray();
				Array oList = mqDataStores.Keys();
				// The key values are not read; they only set how many items are wrapped, each
				// taken from ItemsArray at the same running index.
				foreach (int item in oList)
				{
					VNDataStore ds = new VNDataStore((CMqDataStore)items.GetValue(index));
					_dataStores.Add(ds);
					index++;
				}
			}
			catch (Exception ex)
			{
				// A failure is only logged, and stores added before it stay, so Count can be
				// smaller than the source collection.
				MqEventLog.LogWarning(ex);
			}
		}

		public VNDataStore Get(VNDataStore.DataStoreType dataStoreID)
		{
			return Get((int)dataStoreID);
		}
		public VNDataStore Get(int dataStoreID)
		{
			// ID is the wrapped store's DataStoreType, so with duplicate types the first one added
			// wins.
			var datastore = _dataStores.FirstOrDefault(x => x.ID == dataStoreID);
			if(datastore == null)
			{
				StackTrace t = new StackTrace();
				MqEventLog.LogWarning("VNDataStoreCollection.Get, No datastore found for id:" + dataStoreID + ", Datastores count:" + _dataStores.Count + ", Stack:" + t);
				if(_dataStores.Count > 0)
				{
					var first = _dataStores.First();
					if(first != null)
					{
						MqEventLog.LogWarning("VNDataStoreCollection.Get, The first datastore in the collection is:" + first.DatabaseFullName);
					}
				}
			}
			return datastore;
		}

		#region IEnumerable Members
		public IEnumerator GetEnumerator()
		{
			return _dataStores.GetEnumerator();
		}
		#endregion

		public int Count
		{
			get { return _dataStores.Count; }
		}
		public VNDataStore FirstOrDefault(Func<VNDataStore, bool> predicate)
		{
			return _dataStores.FirstOrDefault(predicate);
		}
	}
}

// Stand-in for CMqDataStoreCollection of MqDBTools404 (the maker's COM data-store library), which
// is not to be had here: the data stores keyed by their data-store type, in the order added.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MqDBTools404
{
    public class CMqDataStoreCollection
    {
        private readonly List<CMqDataStore> _stores = new List<CMqDataStore>();

        /// <summary>Adds the store under its data-store type, replacing a store of the same type.</summary>
        public void Add(CMqDataStore store)
        {
            int index = _stores.FindIndex(s => s.DataStoreType == store.DataStoreType);
            if (index >= 0) _stores[index] = store;
            else _stores.Add(store);
        }

        public Array Keys()
        {
            return _stores.Select(s => (int)s.DataStoreType).ToArray();
        }

        public Array ItemsArray()
        {
            return _stores.ToArray();
        }
    }
}

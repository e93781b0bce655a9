// Stand-in for ADODB.Recordset (Windows COM): an in-memory, disconnected recordset. Fields are
// appended while it is closed; once open, AddNew adds a record that becomes current, and Update
// saves it.
using System;
using System.Collections.Generic;

namespace ADODB
{
    public class Recordset
    {
        private readonly List<Dictionary<string, object>> _records = new List<Dictionary<string, object>>();
        private Dictionary<string, object> _current;

        public Recordset()
        {
            Fields = new Fields(this);
        }

        public Fields Fields { get; }
        public object ActiveConnection { get; set; }
        public CursorLocationEnum CursorLocation { get; set; }
        public CursorTypeEnum CursorType { get; set; }
        public LockTypeEnum LockType { get; set; }

        internal bool IsOpen { get; private set; }

        /// <summary>The saved records, in the order they were added.</summary>
        internal IReadOnlyList<Dictionary<string, object>> Records
        {
            get { return _records; }
        }

        public void Open(object source, object activeConnection, CursorTypeEnum cursorType, LockTypeEnum lockType, int options)
        {
            if (Fields.Count == 0) throw new InvalidOperationException("A recordset without a source needs fields before it is opened.");
            IsOpen = true;
        }

        public void AddNew()
        {
            if (!IsOpen) throw new InvalidOperationException("The recordset is closed.");
            _current = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (Field field in Fields) _current[field.Name] = DBNull.Value;
            _records.Add(_current);
        }

        public void Update()
        {
            if (_current == null) throw new InvalidOperationException("There is no current record.");
        }

        internal Dictionary<string, object> CurrentRecord()
        {
            if (_current == null) throw new InvalidOperationException("There is no current record.");
            return _current;
        }
    }
}

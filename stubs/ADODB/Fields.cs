// Stand-in for ADODB.Fields (Windows COM): the columns of an in-memory Recordset.
using System;
using System.Collections;
using System.Collections.Generic;

namespace ADODB
{
    public class Fields : IEnumerable
    {
        private readonly Recordset _recordset;
        private readonly List<Field> _fields = new List<Field>();

        internal Fields(Recordset recordset)
        {
            _recordset = recordset;
        }

        /// <summary>Adds a column; as in ADO, only while the recordset is closed.</summary>
        public void Append(string name, DataTypeEnum type, int definedSize, FieldAttributeEnum attrib, object fieldValue)
        {
            if (_recordset.IsOpen) throw new InvalidOperationException("Fields cannot be appended to an open recordset.");
            if (Find(name) != null) throw new ArgumentException("Field " + name + " already exists.");
            // attrib and fieldValue are dropped here, whereas ADO applies both to the new field.
            _fields.Add(new Field(_recordset, name, type, definedSize));
        }

        /// <summary>
        /// This stub looks fields up by name only, whereas ADO also takes an ordinal.
        /// </summary>
        public Field this[string name]
        {
            get
            {
                Field field = Find(name);
                if (field == null) throw new ArgumentException("Item " + name + " cannot be found in the collection.");
                return field;
            }
        }

        public int Count
        {
            get { return _fields.Count; }
        }

        internal Field Find(string name)
        {
            return _fields.Find(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator GetEnumerator()
        {
            return _fields.GetEnumerator();
        }
    }
}

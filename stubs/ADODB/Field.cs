// Stand-in for ADODB.Field (Windows COM): one column of an in-memory Recordset, whose Value is
// read and written on the recordset's current record.
using System;

namespace ADODB
{
    public class Field
    {
        private readonly Recordset _recordset;

        internal Field(Recordset recordset, string name, DataTypeEnum type, int definedSize)
        {
            _recordset = recordset;
            Name = name;
            Type = type;
            DefinedSize = definedSize;
        }

        public string Name { get; }
        public DataTypeEnum Type { get; }
        public int DefinedSize { get; }

        public object Value
        {
            get { return _recordset.CurrentRecord()[Name]; }
            set
            {
                string text = value as string;
                if (text != null && text.Length > DefinedSize)
                {
                    throw new InvalidOperationException("Field " + Name + " takes at most " + DefinedSize + " characters.");
                }
                _recordset.CurrentRecord()[Name] = value;
            }
        }
    }
}

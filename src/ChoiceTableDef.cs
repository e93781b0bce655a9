/*
 * Holds the settings of one choice table: its caption and source table, default choices given as
 * strings or as an enum type, the data store it lives in, its list type, and flags for custom
 * order, editing and filtering.
 */
using System;

namespace CyneZo
{
    public class ChoiceTableDef
    {
        public int ID { get; set; }
        public string Caption { get; set; }
        public string SourceTableName { get; set; }
        public string[] DefaultChoices { get; set; }
        public Type DefaultChoicesEnum { get; set; }
        /// <summary>
        /// Unless set, the table is taken to live in the cenUsers data store.
        /// </summary>
        public VNDataStore.DataStoreType DSType { get; set; } = VNDataStore.DataStoreType.cenUsers;
        public bool CustomOrder { get; set; }
        public bool Editable { get; set; }
        public bool FilterContext { get; set; }
        public int FilterProject { get; set; }

        public ChoiceTable.Type ListType { get; set; }
    }
}

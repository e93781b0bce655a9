namespace CyneZo
{
    /// <summary>
    /// How a field's table relates to the main table, stored in tblDtsFields.nRelationshipType.
    /// </summary>
    public enum TableRelationshipType
    {
        RelationshipTypeMainTable = 1,
        RelationshipType1_1Table = 2
    }
}

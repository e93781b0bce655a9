namespace CyneZo
{
    /// <summary>
    /// The data type of a field, stored as a number in tblDtsFields.nDataType.
    /// </summary>
    public enum DataType
    {
        SingleChoice = 1,
        Number = 2,
        Decimal = 3,
        Date = 4,
        Time = 5,
        DateTime = 6,
        Memo = 7,
        MultiChoice = 8,
        HTML = 9,
        Text = 10,
        Password = 11,
        Currency = 12,
        Boolean = 13
    }
}

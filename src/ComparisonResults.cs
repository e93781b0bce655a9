namespace CyneZo
{
    /// <summary>
    /// Outcome of comparing one row with the rows of another table.
    /// </summary>
    public enum ComparisonResults
    {
        NotFound,
        Same,
        Different
    }
}

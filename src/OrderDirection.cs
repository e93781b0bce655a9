namespace CyneZo
{
    /// <summary>
    /// Sort direction of an ORDER BY key.
    /// </summary>
    public enum OrderDirection
    {
        Ascending,
        Descending
    }
}

namespace CyneZo
{
    /// <summary>
    /// One row of an alias table: the ID of the item it names and the alias itself.
    /// </summary>
    public interface IAliasTable
    {
        int Id { get; set; }
        string Name { get; set; }
    }
}

namespace CyneZo
{
    /// <summary>
    /// Alias data
    /// </summary>
    public class AliasTable : IAliasTable
    {
        /// <summary>
        /// Identifier
        /// </summary>
        public int CompositeID { get; set; }

        /// <summary>
        /// The ID of the item on VNDB
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The name of the alias
        /// </summary>
        public string Name { get; set; }
    }
}

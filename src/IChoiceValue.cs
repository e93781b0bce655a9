namespace CyneZo
{
    /// <summary>
    /// One value of a choice list: its ID and its name.
    /// </summary>
    public interface IChoiceValue
    {
        int ID { get; set; }
        string Name { get; set; }
    }
}

namespace RegTable.Model
{
    /// <summary>
    /// Key of a debug problem; problems are filed under its Name.
    /// </summary>
    public class DbgKey
    {
        public string Name { get; set; }
    }
}

namespace FileParser
{
    /// <summary>
    /// This is a simple place holder that is given to items that are in our data
    /// but not in our switch. It keeps the category and index of the item.
    /// </summary>
    public class UnknownItem : UpdateClass
    {
        public int Category { get; set; }
        public int Index { get; set; }

        /// <summary>
        /// The constructor sets both values; neither is checked, so any int is kept as given.
        /// </summary>
        public UnknownItem(int cat, int index)
        {
            Category = cat;
            Index = index;
        }
    }
}

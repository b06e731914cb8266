/*
 * Plain data holder for one stat: name, type, four string values, an integer code and an optional
 * index.
 */
namespace FileParser
{
    public class StatItem
    {
        public string StatName { get; set; }
        public string StatType { get; set; }
        public string Value { get; set; }
        public string Value2 { get; set; }
        public string Value3 { get; set; }
        public string Value4 { get; set; }
        public int TheType { get; set; }
        /// <summary>
        /// Null means no index was set, which is distinct from index zero.
        /// </summary>
        public int? Index { get; set; }
    }
}

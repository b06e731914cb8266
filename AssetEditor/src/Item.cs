using FileParser;
using System.Collections.ObjectModel;

namespace Asset_Editor
{
    /// <summary>
    /// One node of the tree. Items follow the order of Base.TheSubs; TheStat is null for the
    /// table sections, which have no rows of their own.
    /// </summary>
    public class Item : UpdateClass
    {
        public CoreItem Base { get; set; }
        public string Tag { get; set; }
        public ObservableCollection<SaveObject> TheStat { get; set; }
        public ObservableCollection<Item> Items { get; } = new ObservableCollection<Item>();

        private bool isExpanded;

        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                if (isExpanded == value)
                    return;
                isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }
    }
}

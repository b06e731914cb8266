using FileParser;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Asset_Editor
{
    /// <summary>
    /// Builds the tree of a package: the five table sections, then a section per export with its
    /// subs below it.
    /// </summary>
    public class ItemProvider
    {
        public ObservableCollection<Item> DirItems { get; } = new ObservableCollection<Item>();

        public ItemProvider(ReadFile fileData)
        {
            if (fileData.Bytes == null)
                return;
            foreach (string table in new[] { "Header List", "Linked Sectors", "Section Sizes", "Random Ints", "Strings" })
            {
                DirItems.Add(new Item { Tag = table });
            }
            for (int i = 0; i < fileData.ContentArray.Count; i++)
            {
                // The section's Base holds the export's own list, so what is added under it is saved.
                var section = new CoreItem { TheSubs = fileData.ContentArray[i].TheSubs };
                var item = new Item { Base = section, Tag = Utils.GetConst(i + 1), TheStat = section.TheStats };
                AddSubs(item, section.TheSubs);
                DirItems.Add(item);
            }
        }

        private static void AddSubs(Item parent, List<CoreItem> subs)
        {
            foreach (CoreItem sub in subs)
            {
                var item = new Item { Base = sub, Tag = CoreClass.GetHeaderString(sub.PropertyName), TheStat = sub.TheStats };
                AddSubs(item, sub.TheSubs);
                parent.Items.Add(item);
            }
        }
    }
}

/*
 * Code-behind for a window where picking a tree node rebinds five grids to the ReadFile tables and
 * fills an info panel from the node's Base values. SelectedSection holds the picked node;
 * RowCount, fed by row loading, caps the row-insert box; and PinnedInfo, when set, keeps the panel
 * on one node while selection moves. Header numbers that are non-zero are turned into text by
 * CoreClass.GetHeaderString. Closing is handed to the CoreClass data context's command.
 */
using FileParser;
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Navigation;
using Asset_Editor.Properties;
namespace Asset_Editor
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception s)
            {
                // The exception text goes to outerror.txt in the working directory and
                // construction carries on.
                File.WriteAllText("outerror.txt", s.ToString());
            }
        }
        public Item SelectedSection { get; set; }
        /// <summary>
        /// True only for a selected Item whose TheStat is set; it gates both the context menu and
        /// the info panel.
        /// </summary>
        public bool ContentVis => SelectedSection is not null && SelectedSection.TheStat is not null;
        /// <summary>
        /// Starts at -1 and follows the highest row index loaded, so after rows 0, 1 and 2 load it
        /// reads 2, and rows that a scrolling grid loads again do not raise it.
        /// </summary>
        public int RowCount = -1;
        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SelectedItemHelper.Content = e.NewValue;
            SelectedSection = SelectedItemHelper.Content as Item;
            if (ContentVis)
            {
                SolutionTree.ContextMenu = SolutionTree.Resources["ContentContext"] as ContextMenu;
            }
            RowInsert.Text = null;
            // Reset before the grids rebind, so DataGrid_LoadingRow rebuilds the maximum from the
            // new rows' indices.
            RowCount = -1;
            // The tables are plain lists: each is handed to its grid anew, so rows added since show.
            foreach (var (grid, rows) in new (DataGrid, IEnumerable)[] { (HeadGrid, ReadFile.HeadArray), (LinkGrid, ReadFile.LinkArray),
                (CatGrid, ReadFile.CatArray), (IntGrid, ReadFile.IntArray), (StringGrid, ReadFile.StringArray) })
            {
                // Clearing first means that setting the same list again still makes the grid
                // reload.
                grid.ItemsSource = null;
                grid.ItemsSource = rows;
            }
            Update_Info();
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            (DataContext as CoreClass)?.MainWindowClose.Execute(e);
        }

        private void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Climbs from the clicked element to its TreeViewItem, if any, so the right-clicked
            // node gets focus before its context menu opens.
            var treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);

            if (treeViewItem is not null)
            {
                treeViewItem.Focus();
                e.Handled = true;
            }
        }

        static TreeViewItem VisualUpwardSearch(DependencyObject source)
        {
            // Stops at the first TreeViewItem or at the root, where GetParent yields null and the
            // method returns null.
            while (source is not null && source is not TreeViewItem)
                source = VisualTreeHelper.GetParent(source);

            return source as TreeViewItem;
        }

        private void Validate_RowInsert(object sender = null, EventArgs e = null)
        {
            // Text that is not a whole number, or is above RowCount, becomes RowCount: with rows 0
            // to 2 loaded, "7" becomes "2". Negative numbers are kept, and with no rows loaded the
            // box reads "-1".
            if (!int.TryParse(RowInsert.Text, out _) ||
                (int.TryParse(RowInsert.Text, out _) && int.Parse(RowInsert.Text) > RowCount))
            {
                RowInsert.Text = RowCount.ToString();
            }
        }

        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = e.Row.GetIndex().ToString();
            RowCount = Math.Max(RowCount, e.Row.GetIndex());
        }

        private void DataGrid_LoadingOneRow(object sender, DataGridRowEventArgs e)
        {
            // One-based headers: index 0 shows "1".
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }

        private void DataGrid_LoadingNegRow(object sender, DataGridRowEventArgs e)
        {
            // Negated one-based headers: index 0 shows "-1", index 2 shows "-3".
            e.Row.Header = ((e.Row.GetIndex() + 1) * -1).ToString();
        }

        private void DataGrid_Documents_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Only a DataGridRow may scroll its grid into view. Requests from any other source,
            // such as a focused cell, are marked handled so the grid stays where it is.
            e.Handled = e.OriginalSource is not DataGridRow;
        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            textBox.Focus();
            textBox.SelectAll();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true });
        }

        public Item PinnedInfo { get; set; }
        /// <summary>
        /// Pins match by Tag, not by reference, so a different Item with the same Tag counts as
        /// pinned.
        /// </summary>
        private bool Check_Pin(object s, RoutedEventArgs e) => PinnedInfo is not null && SelectedSection is not null && PinnedInfo.Tag == SelectedSection.Tag;
        private void Pin_Info(object s, RoutedEventArgs e) => PinnedInfo = SelectedSection;
        private void Unpin_Info(object s, RoutedEventArgs e)
        {
            PinnedInfo = null;
            Update_Info();
        }
        public void Update_Info()
        {
            if (!ContentVis) return;
            // A pin outranks the selection, though the early return still needs a valid selection.
            var baseHolder = PinnedInfo ?? SelectedSection;
            var indexInt = baseHolder.Base.Index;
            var nameInt = baseHolder.Base.PropertyName;
            var typeInt = baseHolder.Base.PropertyType;
            var structInt = baseHolder.Base.SubStruct;
            var arrayInt = baseHolder.Base.ArrayType;

            IntIndex.Text = indexInt.ToString();
            // A value of zero or less shows "N/A". The name number always shows, while the type,
            // struct and array numbers are left blank.
            StringName.Text = nameInt > 0 ? CoreClass.GetHeaderString(nameInt) : "N/A"; IntName.Text = nameInt.ToString();
            StringType.Text = typeInt > 0 ? CoreClass.GetHeaderString(typeInt) : "N/A"; IntType.Text = typeInt > 0 ? typeInt.ToString() : null;
            StringStruct.Text = structInt > 0 ? CoreClass.GetHeaderString(structInt) : "N/A"; IntStruct.Text = structInt > 0 ? structInt.ToString() : null;
            StringArray.Text = arrayInt > 0 ? CoreClass.GetHeaderString(arrayInt) : "N/A"; IntArray.Text = arrayInt > 0 ? arrayInt.ToString() : null;
            Terminate.Text = baseHolder.Base.Terminate.ToString();
            Trail.Text = baseHolder.Base.Trail.ToString();
        }
    }
}

/*
 * Edits a tree of FoamDictionaryFolder objects shown in FoldersTreeView. New folders go under the
 * root folder, which is the data context, or under the selected folder. Deletion is handed to the
 * selected folder's Parent. Renaming happens in place: the selected item's TextBlock is hidden, a
 * TextBox is shown, and Return writes the text back to the folder. FindSelectedTreeViewItem
 * supplies the item container that the rename steps search. PreviewBySubFolders switches the
 * preview box between following the tree's selection and keeping its inherited data context.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using FantasticFoam;

namespace FantasticModeler.OpenFoam
{
    /// <summary>
    /// Interaction logic for FoamDictionary.xaml
    /// </summary>
    public partial class FoamDictionary : System.Windows.Controls.UserControl
    {
        public FoamDictionary()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The new child goes under the selected folder, not the root, and always gets the fixed
        /// name "New Folder".
        /// </summary>
        private void NewSubDirectoryMenuItem_Click(object sender, RoutedEventArgs e)
        {
            FoamDictionaryFolder selectedFolder = (FoamDictionaryFolder)FoldersTreeView.SelectedItem;
            selectedFolder.AddFolder("New Folder");
        }

        /// <summary>
        /// The selected folder is removed by asking its Parent to delete it, not by removing it
        /// from the tree view.
        /// </summary>
        private void DeleteSubDirectoryMenuItem_Click(object sender, RoutedEventArgs e)
        {
            FoamDictionaryFolder selectedFolder = (FoamDictionaryFolder)FoldersTreeView.SelectedItem;
            selectedFolder.Parent.Delete(selectedFolder);
        }

        /// <summary>
        /// Empty text is ignored. After a successful add the box is cleared, so the next click
        /// needs new text.
        /// </summary>
        private void NewFolder_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(NewFolderTextBox.Text) == false)
            {
                FoamDictionaryFolder currentFolder = (FoamDictionaryFolder)this.DataContext;
                currentFolder.AddFolder(NewFolderTextBox.Text);
                NewFolderTextBox.Text = string.Empty;
            }
        }

        private void TextBoxNode_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Return)
            {
                TextBox currenTextBox = sender as TextBox;
                // This relies on the label being the first visual child of the same parent that
                // holds the text box.
                TextBlock currentTextBlock = VisualTreeHelper.GetChild(currenTextBox.Parent, 0) as TextBlock;
                currenTextBox.Visibility = Visibility.Collapsed;
                // The folder takes the new name; the label then reads it back from the folder.
                ((FoamDictionaryFolder)currenTextBox.DataContext).Name = currenTextBox.Text;
                currentTextBlock.GetBindingExpression(TextBlock.TextProperty).UpdateTarget();
                currentTextBlock.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Searches depth-first and returns the first match in pre-order. Each child is tested and
        /// then searched all the way down before the next sibling is looked at. A TextBlock nested
        /// inside a first child Border is therefore found before a TextBlock that is the second
        /// direct child. Returns null for a null start or when nothing matches.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            if (obj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                    if (child is T)
                        return (T)child;
                    else
                    {
                        T childItem = FindVisualChild<T>(child);
                        if (childItem != null) return childItem;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The tree's own generator returns containers only for top-level items, so a nested
        /// selection gives null. The loop then pushes the selection and its ancestors onto a stack
        /// until it reaches an ancestor that has a top-level container, and pops back down one
        /// generator level at a time. For Root &gt; A &gt; B &gt; C with A at top level, it pushes
        /// C and B, starts from A's container, and pops B and then C to reach C's container.
        /// </summary>
        TreeViewItem FindSelectedTreeViewItem()
        {
            TreeViewItem parentOfSelected =
                (TreeViewItem)FoldersTreeView.ItemContainerGenerator.ContainerFromItem(FoldersTreeView.SelectedItem);
            if (parentOfSelected == null)
            {
                FoamDictionaryFolder itemToFind = (FoamDictionaryFolder)FoldersTreeView.SelectedItem;
                Stack<FoamDictionaryFolder> path = new Stack<FoamDictionaryFolder>();
                TreeViewItem parent = null;
                while (parent == null)
                {
                    path.Push(itemToFind);
                    itemToFind = itemToFind.Parent;
                    parent = (TreeViewItem)FoldersTreeView.ItemContainerGenerator.ContainerFromItem(itemToFind);
                }
                parentOfSelected = parent;
                while (path.Count > 0)
                {
                    FoamDictionaryFolder item = path.Pop();
                    parentOfSelected = (TreeViewItem)parentOfSelected.ItemContainerGenerator.ContainerFromItem(item);
                }
            }
            return parentOfSelected;
        }

        /// <summary>
        /// SelectAll runs before Focus so that typing replaces the old name at once.
        /// </summary>
        private void RenameSubDirectoryMenuItem_Click(object sender, RoutedEventArgs e)
        {
            TreeViewItem parentOfSelected = FindSelectedTreeViewItem();
            TextBlock currentText = FindVisualChild<TextBlock>(parentOfSelected);
            currentText.Visibility = Visibility.Collapsed;
            TextBox currenTextBox = FindVisualChild<TextBox>(parentOfSelected);
            currenTextBox.Visibility = Visibility.Visible;
            currenTextBox.SelectAll();
            currenTextBox.Focus();
        }

        /// <summary>
        /// Delete removes the selected folder through its parent. F2 goes through the same rename
        /// steps as the menu item. Both require a selection.
        /// </summary>
        private void TreeView_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if(e.Key == Key.Delete && FoldersTreeView.SelectedItem != null)
            {
                FoamDictionaryFolder selectedFolder = (FoamDictionaryFolder)FoldersTreeView.SelectedItem;
                selectedFolder.Parent.Delete(selectedFolder);
            }
            if(e.Key == Key.F2 && FoldersTreeView.SelectedItem != null)
            {
                TreeViewItem parentOfSelected = FindSelectedTreeViewItem();
                TextBlock currentText = FindVisualChild<TextBlock>(parentOfSelected);
                currentText.Visibility = Visibility.Collapsed;
                TextBox currenTextBox = FindVisualChild<TextBox>(parentOfSelected);
                currenTextBox.Visibility = Visibility.Visible;
                currenTextBox.SelectAll();
                currenTextBox.Focus();
            }
        }

        FoamDictionaryFolder RootFolder
        {
            get
            {
                return this.DataContext as FoamDictionaryFolder;
            }
        }

        /// <summary>
        /// Return in the new-folder box does the same as the add button: non-empty text becomes a
        /// child of the root, and the box is cleared.
        /// </summary>
        private void NewFolderTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                if (string.IsNullOrEmpty(NewFolderTextBox.Text) == false)
                {
                    FoamDictionaryFolder currentFolder = (FoamDictionaryFolder)this.DataContext;
                    currentFolder.AddFolder(NewFolderTextBox.Text);
                    NewFolderTextBox.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// False by default, so the preview box keeps its inherited data context until the setter
        /// binds it.
        /// </summary>
        bool _PreviewBySubFolders = false;
        public bool PreviewBySubFolders
        {
            get { return _PreviewBySubFolders; }
            set
            {
                _PreviewBySubFolders = value;
                if(value)
                {
                    // Binding by element name makes the preview's DataContext track
                    // FoldersTreeView's SelectedValue, so it changes with each selection. Clearing
                    // the binding lets DataContext fall back to the value inherited from above.
                    Binding myBinding = new Binding("SelectedValue");
                    myBinding.ElementName = "FoldersTreeView";
                    PreviewTextBox.SetBinding(DataContextProperty, myBinding);
                }
                else
                {
                    BindingOperations.ClearBinding(PreviewTextBox, DataContextProperty);
                }
            }
        }
    }
}

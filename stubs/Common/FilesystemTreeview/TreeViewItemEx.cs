// Stand-in for the maker's shared WPF framework: the item type of its file system tree view.
using System.Windows.Controls;

namespace Common.FilesystemTreeview
{
    /// <summary>
    /// A plain TreeViewItem.
    /// </summary>
    public class TreeViewItemEx : TreeViewItem
    {
    }
}

using System.Windows;
using System.Windows.Media;

namespace BGR.classes.utils
{
    public static class Utils
    {
        /// <summary>
        /// Recursive function for searching a parent of a control of a special control-type <T>.
        /// </summary>
        /// <typeparam name="T">DependencyObject</typeparam>
        /// <param name="current">The current control to evaluate.</param>
        /// <param name="bReturnTopMost">Return the upper most element</param>
        public static T FindAncestor<T>(DependencyObject current, bool bReturnTopMost = false)
           where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    if(bReturnTopMost)
                    {
                        // The recursive call returns null when no higher T exists, and the current
                        // match is used instead.
                        DependencyObject parent = FindAncestor<T>(VisualTreeHelper.GetParent(current), bReturnTopMost);
                        if(parent != null && parent is T)
                        {
                            return (T)parent;
                        }
                        else
                        {
                            // upmost is not found, take the current
                            return (T)current;
                        }
                    }
                    else
                    {
                        // no the first found is taken
                        return (T)current;
                    }
                }

                if (current == null)
                {
                    return null;
                }

                // get the parents parent until the item is found or we run into null.
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);

            return null;
        }
    }
}

using System.Windows;
using System.Windows.Media;

namespace Infrastructure.ExternalHelpers
{
    //https: //stackoverflow.com/questions/4796872/how-to-find-the-parent-of-a-dependencyobject
    //https: //stackoverflow.com/questions/20485105/wpf-child-element-of-contentpresenter-dynamically-added
    public static class VisualHelpers
    {
        /// <summary>
        /// Finds a parent of a given item on the visual tree.
        /// </summary>
        /// <typeparam name="T">The type of the queried item.</typeparam>
        /// <param name="child">A direct or indirect child of the
        /// queried item.</param>
        /// <returns>The first parent item that matches the submitted
        /// type parameter. If not matching item can be found, a null
        /// reference is being returned.</returns>
        public static T TryFindParent<T>(this DependencyObject child)
            where T : DependencyObject
        {
          //get parent item
          DependencyObject parentObject = GetParentObject(child);
          //we've reached the end of the tree
          if (parentObject == null) return null;
          //check if the parent matches the type we're looking for
          T parent = parentObject as T;
          if (parent != null)
            return parent;
          else
            //use recursion to proceed with next level
            return TryFindParent<T>(parentObject);
        }

        /// <summary>
        /// Finds a Child of a given item in the visual tree. 
        /// </summary>
        /// <typeparam name="T">The type of the queried item.</typeparam>
        /// <param name="parent">A direct parent of the queried item.</param>
        /// <returns>The first child item that matches the submitted type 
        /// parameter. If not matching item can be found, 
        /// a null reference is being returned.</returns>
        public static T TryFindChild<T>(this DependencyObject parent)
            where T : DependencyObject
        {
            // The child count is read again on every pass; the search is depth-first, so a direct
            // child of type T is returned before any deeper match in a later sibling.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                    return (T)child;
                // Descend into this child's subtree before moving to the next sibling.
                child = TryFindChild<T>(child);
                if (child != null)
                    return (T)child;
            }
            // Also returned when parent has no visual children.
            return null;
        }
    public static DependencyObject GetParentObject(this DependencyObject child)
    {
        // A null child ends the walk in TryFindParent, which then returns null.
        if (child == null) return null;

        //handle content elements separately
        var contentElement = child as ContentElement;
            if (contentElement != null)
            {
                // Content elements such as Run or Paragraph are not Visuals, so
                // VisualTreeHelper.GetParent cannot be used for them.
                var parent = ContentOperations.GetParent(contentElement);
                if (parent != null)
                {
                    return parent;
                }

                var fce = contentElement as FrameworkContentElement;
                // When the content parent is null, the logical parent is the only fallback left; a
                // plain ContentElement with no content parent yields null.
                return fce != null ? fce.Parent : null;
            }

            //also try searching for parent in framework elements (such as DockPanel, etc)
            var frameworkElement = child as FrameworkElement;
            if (frameworkElement != null)
            {
                // The logical parent is tried first and covers elements that are not yet in a
                // visual tree.
                var parent = frameworkElement.Parent;
                if (parent != null)
                {
                    return parent;
                }
            }

            //if it's not a ContentElement/FrameworkElement, rely on VisualTreeHelper
            return VisualTreeHelper.GetParent(child);
        }

    }
}

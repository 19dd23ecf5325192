/*
 * Extension methods that read and set which ListBox item sits at the start of the viewport, by
 * using the scroll offset of the inner VirtualizingStackPanel as an item index. The offset is cast
 * to int and used directly as an index, so this matches item-based scrolling. To set the first
 * item, the code finds the item's container, scrolling the item into view if no container is
 * realized yet, and then moves the panel offset to that container's index.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Infrastructure.ExternalHelpers
{
    public static class ListBoxExtension
    {
        public static void SetFirstVisibleItem(this ListBox listBox, object item)
        {
            PerformScroll(listBox, item);
        }

        public static object GetFirstVisibleItem(this ListBox listBox)
        {
            if (listBox.Items.Count <= 0)
                return null;

            // When no panel is found, GetPanelOffset yields 0 and the first item is returned; an
            // offset of 3.7 truncates to index 3.
            return listBox.Items[listBox.GetPanelOffset()];
        }

        private static int GetPanelOffset(this ListBox listBox)
        {
            VirtualizingStackPanel panel = listBox.GetPanel();

            if (panel != null)
                return (int)((panel.Orientation == Orientation.Horizontal) ?
                            panel.HorizontalOffset : panel.VerticalOffset);

            return 0;
        }

        private static void SetPanelOffset(this ListBox listBox, int offset)
        {
            VirtualizingStackPanel panel = listBox.GetPanel();

            if (panel != null)
            {
                if (panel.Orientation == Orientation.Horizontal)
                    panel.SetHorizontalOffset(offset);
                else
                    panel.SetVerticalOffset(offset);
            }
        }

        public static VirtualizingStackPanel GetPanel(this ListBox listBox)
        {
            return VisualHelpers.TryFindChild<VirtualizingStackPanel>(listBox);
        }

        private static void PerformScroll(ListBox listBox, object item)
        {
            DependencyObject container = listBox.ItemContainerGenerator.ContainerFromItem(item);

            if (container == null)
            {
                // A virtualized item has no container until it is realized, so ScrollIntoView
                // creates one and the lookup is repeated; if it still fails, nothing further
                // happens.
                listBox.ScrollIntoView(item);
                container = listBox.ItemContainerGenerator.ContainerFromItem(item);
            }

            if (container != null)
            {
                int offset = listBox.ItemContainerGenerator.IndexFromContainer(container);
                // The offset is written only when it differs; an item at index 5 with a current
                // offset of 2 moves the panel to 5.
                if (listBox.GetPanelOffset() != offset)
                    listBox.SetPanelOffset(offset);
            }
        }

        public static ScrollViewer GetScrollViewer(this ListBox listBox)
        {
            VirtualizingStackPanel panel = VisualHelpers.TryFindChild<VirtualizingStackPanel>(listBox);
            // Null here also means there is no ScrollViewer to return.
            if (panel == null)
                return null;

            return panel.ScrollOwner;
        }
    }
}

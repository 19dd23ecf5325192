/*
 * Lists the page-navigation moves, kept internal to this assembly.
 */
using System.Windows;
using System.Windows.Controls;

namespace ComponentsWPF.Controls
{
    internal enum PageChanges { First, Previous, Current, Next, Last };
}

/*
 * Carries a routed page-change notification holding the page left, the page entered and the page
 * count, each set once in the constructor.
 */
using System.Windows;

namespace ComponentsWPF.Controls
{
  public class PageChangedEventArgs : RoutedEventArgs
  {
    public uint OldPage { get; private set; }
    public uint NewPage { get; private set; }
    public uint TotalPages { get; private set; }


    public PageChangedEventArgs(RoutedEvent EventToRaise, uint OldPage, uint NewPage, uint TotalPages)
      : base(EventToRaise)
    {
      this.OldPage = OldPage;


      this.NewPage = NewPage;
      this.TotalPages = TotalPages;
    }
  }
}

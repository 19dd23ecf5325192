/*
 * Picks the item template: a DigitalChannelViewModel with a non-null Interpreter gets
 * InterpreterTemplate, and any other item, including null, gets DefaultTemplate.
 */
using ComponentsWPF.Device.ViewModels;
using System.Windows.Controls;
using System.Windows;

namespace ComponentsWPF.TemplateSelectors
{
  public class InterpreterTemplateSelector : DataTemplateSelector
  {
    public DataTemplate DefaultTemplate { get; set; }
    public DataTemplate InterpreterTemplate { get; set; }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
      if (item is DigitalChannelViewModel && (item as DigitalChannelViewModel).Interpreter != null)
        return InterpreterTemplate;

      return DefaultTemplate;
    }
  }
}

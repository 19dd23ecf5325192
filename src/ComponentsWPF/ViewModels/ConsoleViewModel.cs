/*
 * Keeps a size-limited console log for display, fed by ConsoleWritelineEvent messages delivered on
 * the UI thread. Each message is time-stamped, prefixed with a dash and appended as its own line.
 */
using Infrastructure;
using Infrastructure.Base;
using Microsoft.Practices.Prism.Events;
using CommonServiceLocator;
using System;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using Infrastructure.Events;

namespace ComponentsWPF.ViewModels
{
  public class ConsoleViewModel : ViewModelBase
  {
    const int TextMaxCapacity = 32768;
    const double HiTreshold = 0.9;
    const double LoTreshold = 0.1;

    StringBuilder _text;
    public string Text
    {
      get { return _text.ToString(); }
      private set
      {
        // Past 0.9 × 32768 characters (29492 or more), everything up to and including the first
        // newline at or after position 3277 is dropped, so whole lines are kept.
        if (_text.Length > HiTreshold * TextMaxCapacity)
        {
          string st = _text.ToString();
          _text.Clear();
          _text.Append(st.Substring(st.IndexOf("\n", Convert.ToInt32(LoTreshold * TextMaxCapacity)) + "\n".Length));
        }
        _text.AppendLine(System.String.Format("- {0}", value));

        RaisePropertyChanged("Text");
      }
    }

    void OnConsoleWritelineEvent(string s)
    {
      Text = Helpers.TimeStampedMessageLine(s);
    }

    public ConsoleViewModel()
    {
      _text = new StringBuilder(TextMaxCapacity);

      IEventAggregator aggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
      // The subscriber reference is kept alive, so this object stays subscribed until
      // DeregisterComponents unsubscribes it.
      aggregator.GetEvent<Infrastructure.Events.ConsoleWritelineEvent>().Subscribe(OnConsoleWritelineEvent, ThreadOption.UIThread, true);
    }

    public override void DeregisterComponents()
    {
      IEventAggregator aggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
      aggregator.GetEvent<Infrastructure.Events.ConsoleWritelineEvent>().Unsubscribe(OnConsoleWritelineEvent);
      base.DeregisterComponents();
    }
  }
}

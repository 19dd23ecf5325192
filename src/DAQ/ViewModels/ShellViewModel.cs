/*
 * Holds the shell window title, which starts empty, and sets it from each
 * ShellViewTitleChangedEvent payload formatted with the localized FormatShellViewTitle string.
 */
using Infrastructure.Base;
using Infrastructure.Events;
using Infrastructure.Resources;
using Microsoft.Practices.Prism.Events;
using CommonServiceLocator;
using System;

namespace DAQ.ViewModels
{
	public class ShellViewModel : ViewModelBase
	{
		#region CONSTRUCTOR /DESTRUCTOR
		public ShellViewModel() : base()
		{
			Title = "";

			IEventAggregator eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
			// Handlers run on the UI thread, so events published from other threads can still set
			// Title. The strong reference is released in DeregisterComponents.
			eventAggregator.GetEvent<ShellViewTitleChangedEvent>().Subscribe(OnShellViewTitleChangedEvent, ThreadOption.UIThread, true);
		}

		public override void DeregisterComponents()
		{
			IEventAggregator eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
			eventAggregator.GetEvent<ShellViewTitleChangedEvent>().Unsubscribe(OnShellViewTitleChangedEvent);
			base.DeregisterComponents();
		}

		#endregion

		#region PROPERTIES
		private string _title;
		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				if (_title != value)
				{
					_title = value;
					base.RaisePropertyChanged("Title");
				}
			}
		}
		#endregion

		#region METHODS

		#region EVENTS / FIRERS
		private void OnShellViewTitleChangedEvent(string t)
		{
			// t is passed as the only format argument.
			Title = string.Format(Strings.FormatShellViewTitle, t);
		}
		#endregion

		#endregion

	}
}

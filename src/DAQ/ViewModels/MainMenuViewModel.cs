/*
 * Builds two lists for the main menu view. The first holds the coordinator windows in the
 * CoordinatorRegistry. The second holds the languages from Constants.LanguagesArray, each marked
 * by whether it matches the current resource culture. The constructor subscribes to the
 * coordinator attach, remove and change events, each of which rebuilds the window list, and then
 * fills both lists once.
 */
using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Events;
using Infrastructure.Resources;
using Microsoft.Practices.Prism.Events;
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DAQ.ViewModels
{
	public class MainMenuViewModel : ViewModelBase
	{
		#region CONSTRUCTOR /DESTRUCTOR
		public MainMenuViewModel() : base()
		{
			var eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
			// The true argument keeps a strong reference to this view model, so it stays
			// subscribed until DeregisterComponents unsubscribes all three handlers.
			eventAggregator.GetEvent<CoordinatorAttached>().Subscribe(OnCoordinatorAttached, true);
			eventAggregator.GetEvent<CoordinatorRemoved>().Subscribe(OnCoordinatorRemoved, true);
			eventAggregator.GetEvent<CoordinatorChange>().Subscribe(OnCoordinatorChanged, true);

			RebuildList();
			RebuildLanguages();
		}

		public override void DeregisterComponents()
		{
			var eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
			eventAggregator.GetEvent<CoordinatorAttached>().Unsubscribe(OnCoordinatorAttached);
			eventAggregator.GetEvent<CoordinatorRemoved>().Unsubscribe(OnCoordinatorRemoved);
			eventAggregator.GetEvent<CoordinatorChange>().Unsubscribe(OnCoordinatorChanged);
			base.DeregisterComponents();
		}

		#endregion

		#region PROPERTIES
		private List<ViewModelCoordinatorBase> _windowlist;
		public List<ViewModelCoordinatorBase> WindowList
		{
			get
			{
				return _windowlist;
			}
			set
			{
				if (value != _windowlist)
				{
					_windowlist = value;
					base.RaisePropertyChanged("WindowList");
				}
			}
		}

		private List<Tuple<string, string, bool>> _languageslist;
		public List<Tuple<string, string, bool>> LanguagesList
		{
			get
			{
				return _languageslist;
			}
			set
			{
				if (value != _languageslist)
				{
					_languageslist = value;
					base.RaisePropertyChanged("LanguagesList");
				}
			}
		}

		#endregion

		#region METHODS
		/// <summary>
		/// Reuses the existing list and fills it in place with one tuple per culture: the display
		/// name in the current resource culture, the culture name, and whether it is the selected
		/// one.
		/// </summary>
		private void RebuildLanguages()
		{
			if (_languageslist == null)
				_languageslist = new List<Tuple<string, string, bool>>();

			LanguagesList.Clear();

			// Currently Selected Language
			string selectedlang = Strings.Culture.Name;

			foreach (string cult in Constants.LanguagesArray)
			{
				string twolet = cult.Substring(0, 2); // Always exists
				string twolet2 = null;
				if (cult.Length >= 5)
					twolet2 = cult.Substring(3, 2);  // US, GB, DE, etc.

				// For example "en-US" gives twolet "en", twolet2 "US" and the key
				// LanguageName_en_US, while "de" gives LanguageName_de.
				string culturemnemonic = (string.IsNullOrWhiteSpace(twolet2)) 
					? string.Format("LanguageName_{0}", twolet)
					: string.Format("LanguageName_{0}_{1}", twolet, twolet2);

				// Language description in the language of the current user selection
				string languagedesc = Strings.ResourceManager.GetString(culturemnemonic, Strings.Culture);

				bool isselected = false;
				// A two-letter entry matches any region of its language, so "de" is selected for
				// de-AT, while "en-US" is selected only for en-US. Substring(0, 2) needs the
				// current culture name to have at least two characters.
				if (string.IsNullOrWhiteSpace(twolet2) && twolet == selectedlang.Substring(0,2))
				{
					isselected = true;
				}
				if (!string.IsNullOrWhiteSpace(twolet2) && twolet == selectedlang.Substring(0, 2)
					&& selectedlang.Length >= 5 && twolet2 == selectedlang.Substring(3, 2))
				{
					isselected = true;
				}

				LanguagesList.Add(new Tuple<string, string, bool>(languagedesc, cult, isselected));
			}
		}


		private void RebuildList()
		{
			// A new list is built on every call, so the setter's reference comparison always sees
			// a change and raises WindowList change notification.
			WindowList = new List<ViewModelCoordinatorBase>(ServiceLocator.Current.GetInstance<CoordinatorRegistry>().ToList());
		}

		// EVENTS / FIRERS
		private void OnCoordinatorAttached(object o)
		{
			RebuildList();
		}

		private void OnCoordinatorRemoved(object o)
		{
			RebuildList();
		}

		private void OnCoordinatorChanged(object o)
		{
			RebuildList();
		}
		#endregion

	}
}

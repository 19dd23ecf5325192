/*
 * Edits one sensor of a sensor collection in a modal dialog, working on copies of its fields until
 * the user confirms. RunSensorDialog creates the view, binds it to this object, copies the
 * sensor's values into the bound properties and blocks in ShowDialog. The OK command validates
 * through IsDialogOk, writes the copies back through SaveOkDialog and closes with a result code.
 * SensorType and SensorTypeSelectedIndex keep each other in step through the sensor-type option
 * list. The inherited RunDialog entry point only returns the failure code.
 */
using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Interfaces;
using System.ComponentModel;
using ComponentsWPF.Device.ViewModels;
using Infrastructure.Resources;
using SensorCollection = Infrastructure.SensorDB;
using System.Windows;
using ComponentsWPF.Device.Views;

namespace ComponentsWPF.Device.ViewModels
{
  public class SensorViewModel : ViewModelInterpreterBase
	{
    private SensorCollection Sensors;
		private Sensor _editedsensor;
		/// <summary>
		/// Position of the edited sensor in the collection, or -1 for a new sensor or one not
		/// found; IsNameOk skips this position so a sensor never clashes with its own name.
		/// </summary>
		private int EditedItemNumber;

		public SensorViewModel(SensorCollection sns, Sensor eitem, bool isnew)
		{
			Sensors = sns;
			EditedSensor = eitem;
			IsNew = isnew;

		  // Loaded before anything assigns SensorType, because the SensorType setter looks the
		  // value up in this list.
		  SensorTypeList = OptionLists.GetOptionList(OptionListKey.olkSensorType);

		  EditedItemNumber = -1;
			// For an existing sensor, finds its position using Equals; if nothing matches, the
			// index stays -1 and every entry takes part in the name check.
			if (!IsNew)
				for (int i = 0; i < Sensors.Count; i++)
					if (Equals(Sensors[i], EditedSensor))
					{
						EditedItemNumber = i;
						break;
					}
		}

    public override void DeregisterComponents()
    {
      base.DeregisterComponents();
    }

		public Sensor EditedSensor
		{
		  get { return _editedsensor; }
		  set
		  {
		    if (!Equals(_editedsensor, value))
		    {
		      _editedsensor = value;
		      RaisePropertyChanged("EditedSensor");
		    }
		  }
		}

		private string _name;
		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
				RaisePropertyChanged("Name");
			}
		}

		private string _description;
		public string Description
		{
			get { return _description; }
			set
			{
				_description = value;
				RaisePropertyChanged("Description");
			}
		}

		private double _sensitivity1;
		public double Sensitivity1
		{
			get { return _sensitivity1; }
			set
			{
				_sensitivity1 = value;
				RaisePropertyChanged("Sensitivity1");
			}
		}

    private double _sensitivity2;
    public double Sensitivity2
    {
      get { return _sensitivity2; }
      set
      {
        _sensitivity2 = value;
        RaisePropertyChanged("Sensitivity2");
      }
    }

    private SensorTypeType _sensortype;
    public SensorTypeType SensorType
    {
      get { return _sensortype; }
      set
      {
        if (_sensortype != value)
        {
          _sensortype = value;
          RaisePropertyChanged("SensorType");
          // Setting the index sets SensorType back from the same list entry, which then equals the
          // current value, so the equality checks end the loop after one round.
          SensorTypeSelectedIndex = SensorTypeList.GetIndex((int)SensorType);
        }
      }
    }

    private bool IsNew;

    private OptionList _sensortypelist;
	  public OptionList SensorTypeList
	  {
	    get { return _sensortypelist; }
      private set
      {
        _sensortypelist = value;
        RaisePropertyChanged("SensorTypeList");
      }
	  }

    private int _sensortypeselectedindex;
    public int SensorTypeSelectedIndex
    {
      get { return _sensortypeselectedindex; }
      set
      {
        if (!Equals(_sensortypeselectedindex, value))
        {
          _sensortypeselectedindex = value;
          RaisePropertyChanged("SensorTypeSelectedIndex");
          // A negative index, such as -1 for no selection, leaves SensorType as it was.
          if (_sensortypeselectedindex >= 0)
          {
            SensorType = (SensorTypeType) SensorTypeList[_sensortypeselectedindex].PayLoad;
          }
        }
      }
    }


		#region "Operations - Commands"

		#region "Operations - Edit"

		protected override bool CommandEditCanExecute(int op)
		{
			switch (op)
			{
				case 0: //Cancel
					return true;
				case 1: //OK
					return true;
				default:
					return false;
			}
		}

		protected override void CommandEditExecute(int op)
		{
			switch (op)
			{
				case 0: //Cancel
          StopDialog((int)Infrastructure.OperationResult.OperationCanceled);
					break;
				case 1: //Ok
				  // On a failed check IsDialogOk has already shown a message, and the dialog stays
				  // open for correction.
				  if (IsDialogOk())
				  {
				    SaveOkDialog();
				    StopDialog((int) Infrastructure.OperationResult.OperationOk);
				  }
					break;
			}
		}

		#endregion

		#endregion


		#region "Operations - RunDialog"

	  public override int RunDialog(IInterpreter interpreter,
      int itemnumber,
      object DigitalChannelList,
      object ilist,
      object inactiveilist,
      object dchannel
      )
		{
      // Returns OperationFailed without showing any view; the sensor dialog is opened through
      // RunSensorDialog instead.
      return (int)Infrastructure.OperationResult.OperationFailed;
		}

    public int RunSensorDialog()
    {
      // Preset to failure, which is what gets returned if nothing changes it before ShowDialog
      // returns.
      OperationResult = (int)Infrastructure.OperationResult.OperationFailed;

      var view = new SensorView();
      view.DataContext = this;
      MyView = view;

      // The sensor's values are copied into this object, so edits in the window leave the sensor
      // untouched until SaveOkDialog; cancelling changes nothing.
      Name = EditedSensor.Name;
      Description = EditedSensor.Description;
      Sensitivity1 = EditedSensor.Sensitivity1;
      Sensitivity2 = EditedSensor.Sensitivity2;
      SensorType = EditedSensor.SensorType;

      MyView.ShowInTaskbar = false;
      MyView.Topmost = false;
      MyView.ResizeMode = ResizeMode.NoResize;
      // Blocks until the window closes.
      MyView.ShowDialog();
      // Closing by the window's close box skips StopDialog; leave the shared command here too.
      Stop();
      return OperationResult;
    }

	  #endregion


		/// <summary>
		/// A name passes when it is not blank and differs, by case-sensitive comparison, from every
		/// other sensor's name. Example: with sensors "A" and "B" and position 1 being edited, "B"
		/// passes and "A" fails; a new sensor has position -1 and is compared against both.
		/// </summary>
		private bool IsNameOk()
		{
			bool res = !string.IsNullOrWhiteSpace(Name);
			if (res)
			{
				for (int i = 0; i < Sensors.Count; i++)
				{
					if (i != EditedItemNumber)
					if (Name == Sensors[i].Name)
					{
						res = false;
						break;
					}
				}
			}
			return res;
		}

		private bool IsDescriptionOk()
		{
			return !string.IsNullOrWhiteSpace(Description);
		}

		/// <summary>
		/// Both checks run, but only one message is shown, and a bad name is reported in preference
		/// to a bad description.
		/// </summary>
		protected override bool IsDialogOk()
		{
			bool nameok = IsNameOk();
			bool descok = IsDescriptionOk();

			string str = null;
			if (!nameok)
				str = Strings.MsgBoxErrorSensorName;
			else if (!descok)
				str = Strings.MsgBoxErrorSensorDescription;

			if (!string.IsNullOrWhiteSpace(str))
			{
				MessageBox.Show(str, Strings.MsgBoxTitleError, MessageBoxButton.OK);
				return false;
			}

			return true;
		}

		protected override void SaveOkDialog()
		{
			EditedSensor.Name = Name;
			EditedSensor.Description = Description;
			EditedSensor.Sensitivity1 = Sensitivity1;
      EditedSensor.Sensitivity2 = Sensitivity2;
			EditedSensor.SensorType = SensorType;
			// A new sensor is added only once it is valid, so cancelling leaves the collection
			// untouched; an edited one tells the lists that show it.
			if (IsNew) Sensors.Add(EditedSensor);
			else EditedSensor.RaisePropertyChanged();
      // Runs for both new and edited sensors, after the add or the notification.
      Sensors.Rewrite();
		}
	}
}

/*
 * Fills the display for one balancing plane, chosen by the plane number that
 * BalancePlane.GetPlaneNr derives from Signature. The constructor subscribes to two local events.
 * BalanceMeasureChanged delivers a tuple of measurement and planes, and OnBalanceMeasureChanged
 * turns the selected plane into formatted voltage statistics, temperature, a vibration array,
 * angle, imbalance and split vector components, then announces them all at once.
 * BalanceDisplayedVibrationChanged only switches SelectedUnit. Signature must be set before events
 * arrive, because the handler and the event filter both read it when an event is raised.
 * DeregisterComponents must be called to drop both subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Calculations;
using Infrastructure.Calculations.Enums;
using Infrastructure.Events;
using Infrastructure.Interfaces;
using Infrastructure.Resources;
using Microsoft.Practices.Prism.Events;

namespace ComponentsWPF.Device.ViewModels
{
  /// <summary>
  /// Shows signal, temperature, angle and imbalance for the one balancing plane selected by
  /// Signature.
  /// </summary>
  public class BalanceSignalParametersViewModel : ViewModelBase
  {
    /// <summary>
    /// This text is shown in place of any value that is unavailable; the constructor and the
    /// handler both fall back to it.
    /// </summary>
    public const string EmptyValue = "n.a";

    /// <summary>
    /// Re-read on every get, so each of the four component properties in the handler checks the
    /// current hardware option.
    /// </summary>
    public bool IsVectorComponentsSplit
    {
      get
      {
        try
        {
          // Any failure to read the option, such as a missing hardware context, is treated as no
          // split.
          return Coordinator.UsedHardwareContext.HardwareOptions.IntOption("VectorSplitCount") > 1;
        }
        catch (Exception)
        {
          return false;
        }
      }
    }

    /// <summary>
    /// Both subscriptions pass true for keeping the subscriber reference alive, so the aggregator
    /// holds this view model until these calls remove it.
    /// </summary>
    public override void DeregisterComponents()
    {
      Coordinator.LocalEventAggregator.GetEvent<BalanceMeasureChanged>().Unsubscribe(OnBalanceMeasureChanged);
      Coordinator.LocalEventAggregator.GetEvent<BalanceDisplayedVibrationChanged>().
        Unsubscribe(OnDisplayedVibrationChanged);
    }

    /// <summary>
    /// If Coordinator is null, nothing is subscribed and every text keeps the placeholder set
    /// below.
    /// </summary>
    public BalanceSignalParametersViewModel(int tg):base(tg)
    {
      if (Coordinator != null)
      {
        Coordinator.LocalEventAggregator.GetEvent<BalanceMeasureChanged>().Subscribe(OnBalanceMeasureChanged, true);
        // The filter passes only events for this view's own plane.
        Coordinator.LocalEventAggregator.GetEvent<BalanceDisplayedVibrationChanged>().Subscribe(OnDisplayedVibrationChanged,
          ThreadOption.UIThread, true,
          args => args.PlaneIdx == BalancePlane.GetPlaneNr(Signature));
      }
      TextAVG = EmptyValue;
      TextRMS = EmptyValue;
      TextPkPk = EmptyValue;
      TextMax = EmptyValue;
      TextMin = EmptyValue;
      TextTemperature = EmptyValue;
      SensorName = EmptyValue;
      Angle = EmptyValue;
      // Velocity is the unit used until the first BalanceDisplayedVibrationChanged event for this
      // plane arrives.
      SelectedUnit = UnitsVibration.Velocity;
      Disbalance = EmptyValue;
    }

    /// <summary>
    /// Exposes the constant as an instance property, so it can be reached by whatever needs a
    /// property and not a const.
    /// </summary>
    public string InstEmptyValue
    {
      get { return EmptyValue; }
    }

    private string _signature;

    public string Signature
    {
      get { return _signature; }
      set
      {
        _signature = value;
      }
    }

    public string Component1Angle { get; private set; }
    public string Component2Angle { get; private set; }
    public string Component1Value { get; private set; }
    public string Component2Value { get; private set; }

    public double[] Vibration { get; private set; }

    public string Angle { get; set; }

    public UnitsVibration SelectedUnit { get; private set; }
    public string Disbalance { get; private set; }
    public bool IsNotResult { get; private set; }

    private int _planescount;
    public int PlanesCount
    {
      get { return _planescount; }
      set
      {
        // ParametersRow and ParametersColumn are derived from this value, so they are announced
        // together with it. For example, going from 2 to 3 planes moves the parameters from row 1,
        // column 0 to row 0, column 1.
        if (_planescount != value)
        {
          _planescount = value;
          RaisePropertyChanged("PlanesCount", "ParametersRow", "ParametersColumn");
        }
      }
    }

    public int ParametersRow
    {
      // With up to two planes the parameters go in row 1, column 0; with more they move to row 0,
      // column 1.
      get { if (PlanesCount <= 2) return 1; else return 0; }
    }
    public int ParametersColumn
    {
      get { if (PlanesCount <= 2) return 0; else return 1; }
    }

    private string plane;
    /// <summary>
    /// Only sets the header text: plane numbers 0 to 3 map to channels A to D, and any other number
    /// leaves it empty. PlaneHeader is an auto-property, so this change is not announced.
    /// </summary>
    public string Plane
    {
      get { return plane; }
      set
      {
        plane = value;
        switch (BalancePlane.GetPlaneNr(plane))
        {
          case 0:
            PlaneHeader = Strings.TabOptionsTxtChannelA;
            break;
          case 1:
            PlaneHeader = Strings.TabOptionsTxtChannelB;
            break;
          case 2:
            PlaneHeader = Strings.TabOptionsTxtChannelC;
            break;
          case 3:
            PlaneHeader = Strings.TabOptionsTxtChannelD;
            break;
          default:
            PlaneHeader = "";
            break;
        }
      }
    }
    
    /// <summary>
    /// The green and red LEDs are complementary while a measure exists. Both read state that only
    /// the handler updates, and the handler then announces them.
    /// </summary>
    public Visibility LedGreenVisibility
    {
      get
      {
        // With no measurement neither LED is shown.
        if (UsedMeasure == null) return Visibility.Collapsed;
        if (!ChannelOverRanged)
          return Visibility.Visible;
        else return Visibility.Collapsed;
      }
    }
    public Visibility LedRedVisibility 
    {
      get
      {
        if (UsedMeasure == null) return Visibility.Collapsed;
        if (!ChannelOverRanged)
          return Visibility.Collapsed;
        else return Visibility.Visible;
      }
    }

    public string PlaneHeader { get; set; }

    private string sensorName;
    public string SensorName
    {
      get { return sensorName; }
      set
      {
        sensorName = value;
        RaisePropertyChanged("SensorName");
      }
    }

    /// <summary>
    /// Holds the measure of the selected plane from the last handled event. It is null until then,
    /// or when that plane had no measure.
    /// </summary>
    private Measure UsedMeasure;

    /// <summary>
    /// Raw readings filled by CalculateAnalogValues. Each is divided by 1000 before formatting.
    /// </summary>
    private double AVGVal;
    private double RMSVal;
    private double PkPkVal;
    private double MaxVal;
    private double MinVal;
    private double TemperatureVal;

    public string TextAVG { get; private set; }
    public string TextRMS { get; private set; }
    public string TextPkPk { get; private set; }
    public string TextMax { get; private set; }
    public string TextMin { get; private set; }

    public string TextTemperature { get; private set; }

    public string UnitAVG { get; private set; }
    public string UnitRMS { get; private set; }
    public string UnitPkPk { get; private set; }
    public string UnitMax { get; private set; }
    public string UnitMin { get; private set; }
    public string UnitTemperature { get; private set; }

    /// <summary>
    /// Set only when a measure is present, so it keeps its old value when the measure becomes null.
    /// The LEDs then ignore it because UsedMeasure is null.
    /// </summary>
    private bool ChannelOverRanged;


    /// <summary>
    /// Runs on the UI thread and only for this view's plane, because of the subscription filter.
    /// </summary>
    private void OnDisplayedVibrationChanged(BalanceDisplayedVibrationChangedEventArgs obj)
    {
      SelectedUnit = obj.Unit;
      RaisePropertyChanged("SelectedUnit");
    }

    private void OnBalanceMeasureChanged(object ob)
    {
      // Any payload that is not exactly this tuple type is ignored without effect.
      var tuple =
          ob as Tuple<BalanceMeasurement, List<BalancePlane>, List<ObservableCollection<BalanceDisbalancePoints>>>;
      if (tuple != null)
      {
        var measurement = tuple.Item1;
        var idx = BalancePlane.GetPlaneNr(Signature);
        // Events for a plane the list does not contain are ignored and the previous values stay on
        // screen.
        if (idx >= 0 && tuple.Item2.Count > idx)
        {
          var plane = tuple.Item2[idx];
          var planenum = BalancePlane.GetPlaneNr(Signature);
          UsedMeasure = plane.Measure;
          // Only the five voltage texts and the temperature text are reset here. The unit strings
          // keep their previous values, and the temperature is set again below.
          if (UsedMeasure == null)
          {
            TextAVG = EmptyValue;
            TextRMS = EmptyValue;
            TextPkPk = EmptyValue;
            TextMax = EmptyValue;
            TextMin = EmptyValue;

            TextTemperature = EmptyValue;
          }
          else
          {
            // Fills all five raw fields for this plane number in one call.
            UsedMeasure.CalculateAnalogValues(planenum, out RMSVal, out AVGVal, out PkPkVal, out MaxVal, out MinVal);

            // The same pattern repeats for AVG, RMS, PkPk, Max and Min: pick a prefix from the
            // scaled value, round in that prefix, and append "V" to the prefix.
            string unitavg;
            // Values are divided by 1000 before scaling, so a reading of 2500 becomes 2.5 and is
            // then shown in the unit prefix picked by GetProperUnit.
            double multiplieravg = Helpers.GetProperUnit(AVGVal / 1000.0, out unitavg);
            TextAVG = Helpers.RoundInUnit(AVGVal * multiplieravg / 1000.0).ToString();
            UnitAVG = unitavg + "V";

            string unitrms;
            double multiplierrms = Helpers.GetProperUnit(RMSVal / 1000.0, out unitrms);
            TextRMS = Helpers.RoundInUnit(RMSVal * multiplierrms / 1000.0).ToString();
            UnitRMS = unitrms + "V";

            string unitpkpk;
            double multiplierpkpk = Helpers.GetProperUnit(PkPkVal / 1000.0, out unitpkpk);
            TextPkPk = Helpers.RoundInUnit(PkPkVal * multiplierpkpk / 1000.0).ToString();
            UnitPkPk = unitpkpk + "V";

            string unitmax;
            double multipliermax = Helpers.GetProperUnit(MaxVal / 1000.0, out unitmax);
            TextMax = Helpers.RoundInUnit(MaxVal * multipliermax / 1000.0).ToString();
            UnitMax = unitmax + "V";

            string unitmin;
            double multipliermin = Helpers.GetProperUnit(MinVal / 1000.0, out unitmin);
            TextMin = Helpers.RoundInUnit(MinVal * multipliermin / 1000.0).ToString();
            UnitMin = unitmin + "V";

            int chnum = planenum;
            // Planes 2 and 3 map back to channels 0 and 1, so plane 3 checks overrange on channel
            // 1.
            if (chnum > 1) chnum -= 2;

            ChannelOverRanged = UsedMeasure.IsOverRanged(chnum);
          }

          
          TemperatureVal = plane.Temperature;
          // The temperature is shown only when the plane reports it as measured. Otherwise the
          // text is the placeholder and the unit is empty.
          TextTemperature = plane.TemperatureMeasured ? Helpers.RoundInCelsius(TemperatureVal).ToString() : EmptyValue;
          UnitTemperature = (plane.TemperatureMeasured) ? "°C" : "";

          // The order is fixed: voltage, acceleration, velocity, displacement. Whatever reads
          // Vibration relies on these indices.
          Vibration = new double[]
          {
            plane.Voltage,
            plane.Acceleration,
            plane.Velocity,
            plane.Displacement
          };

          // Angle and imbalance are read by reflection from properties named "P" + Signature + "2"
          // or "3"; a Signature with no matching property makes GetProperty return null and the
          // call throws.
          string anglename = string.Format("P{0}2", Signature);
          string disbalancename = string.Format("P{0}3", Signature);

          // The property must hold a string, or the cast throws. For example, a Signature of X
          // reads PX2 for the angle and PX3 for the imbalance.
          Angle = (string)measurement.GetType().GetProperty(anglename).GetValue(measurement, null);
          Disbalance = (string)measurement.GetType().GetProperty(disbalancename).GetValue(measurement, null);

          // A blank or null reflected value shows as the placeholder and is not left empty.
          if (String.IsNullOrWhiteSpace(Angle))
            Angle = EmptyValue;
          if (String.IsNullOrWhiteSpace(Disbalance))
            Disbalance = EmptyValue;

          // Components appear only for a result or tuning measurement when the vector split count
          // is above 1. VectorComponentAngle then needs at least two entries. The format pads to
          // six characters with two decimals, so 12.345 becomes " 12.35°".
          Component1Angle = (measurement.IsResult || measurement.IsTunning) && IsVectorComponentsSplit
            ? string.Format("{0,6:0.00}°", measurement.VectorComponentAngle[0])
            : EmptyValue;

          Component2Angle = (measurement.IsResult || measurement.IsTunning) && IsVectorComponentsSplit
            ? string.Format("{0,6:0.00}°", measurement.VectorComponentAngle[1])
            : EmptyValue;

          // As the row's own mass: the ratio times the test mass, in its unit.
          Component1Value = (measurement.IsResult || measurement.IsTunning) && IsVectorComponentsSplit
            ? string.Format(measurement.MassTest > 0.0 ? "m = {0:0.0000} {1}" : "k = {0:0.0000}", 
            measurement.VectorComponentRatio[0] * (measurement.MassTest > 0.0 ? measurement.MassTest : 1), measurement.MassUnit)
            : EmptyValue;

          // With a positive MassTest, a ratio of 0.25 and a MassTest of 8 give "m = 2.0000"
          // followed by MassUnit. With MassTest at 0 or below, the ratio is multiplied by 1 and
          // shown as "k = 0.2500", and the k format never prints MassUnit.
          Component2Value = (measurement.IsResult || measurement.IsTunning) && IsVectorComponentsSplit
            ? string.Format(measurement.MassTest > 0.0 ? "m = {0:0.0000} {1}" : "k = {0:0.0000}",
            measurement.VectorComponentRatio[1] * (measurement.MassTest > 0.0 ? measurement.MassTest : 1), measurement.MassUnit)
            : EmptyValue;

          // Only IsResult is checked, so a tuning measurement also counts as not a result.
          IsNotResult = !measurement.IsResult;

          // The auto-properties raise no notification themselves, so every displayed value is
          // announced here in one call.
          RaisePropertyChanged(
            "TextAVG", "TextRMS", "TextPkPk", "TextMax", "TextMin", "TextTemperature", 
            "UnitAVG", "UnitRMS", "UnitPkPk", "UnitMax", "UnitMin", "UnitTemperature", 
            "LedGreenVisibility", "LedRedVisibility",
            "Vibration", "Angle", "Disbalance", "IsNotResult",
            "Component1Angle", "Component2Angle", "Component1Value", "Component2Value");
        }
      }
    }
  }
}

using System;
using System.ComponentModel;

namespace Infrastructure.Calculations {
  /// <summary>
  /// One mass of a balancing head, drawn on the plane's circle at its angle.
  /// </summary>
  public class BalanceMass : INotifyPropertyChanged {
    public BalanceMass(Int32 idx) {
      Name = idx.ToString();
    }

    public String Name { get; private set; }

    public Double Angle { get; set; }

    public Double CircleDiameter { get; set; }
    public Double RealAngle { get; set; }

    public void RecalcProperties(Double sz, Boolean IsClockwise) {
      // Clockwise flips the angle's sign, as for BalanceDisbalancePoints.
      int a = IsClockwise ? -1 : 1;

      RealAngle = Angle * a;

      // A mass sits on the full circle of the draw area.
      CircleDiameter = sz;

      // Setters raise nothing, so the view sees new values only after this call.
      RaisePropertyChanged("Name", "Angle", "RealAngle", "CircleDiameter");
    }

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void RaisePropertyChanged(String propertyName) {
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
    }

    protected void RaisePropertyChanged(params String[] propertyNames) {
      if(propertyNames == null) 
        throw new ArgumentNullException("propertyNames");

      foreach (String pn in propertyNames)
          this.RaisePropertyChanged(pn);
    }

    #endregion
  }
}

/*
 * Holds a named angle and disbalance pair and derives the values used to draw it. RecalcProperties
 * negates the angle for clockwise orientation and turns the percent disbalance, capped at 100,
 * into a diameter scaled by the given size. It then raises change notifications for all five
 * properties.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Infrastructure.Calculations {
  public class BalanceDisbalancePoints : INotifyPropertyChanged {
    public BalanceDisbalancePoints(String nm, Double a, Double d) {
      Name = nm;
      Angle = a;
      Disbalance = d;
    }

    /// <summary>
    /// The index becomes the name as text; for example, 3 gives "3".
    /// </summary>
    public BalanceDisbalancePoints(Int32 idx, BalancePlane bcd) {
      Name = idx.ToString();
      Angle = bcd.Angle;
      Disbalance = bcd.Disbalance;
    }

    public String Name { get; private set; }

    public Double Angle { get; private set; }

    /// <summary>
    /// Setting this raises no notification, and CircleDiameter only follows it after
    /// RecalcProperties.
    /// </summary>
    public Double Disbalance { get; set; }

    public Double CircleDiameter { get; set; }
    public Double RealAngle { get; set; }

    public void RecalcProperties(Double sz, Boolean IsClockwise) {
      // A clockwise direction flips the sign, so an angle of 30 gives a RealAngle of -30.
      int a = IsClockwise ? -1 : 1;

      RealAngle = Angle * a;

      var dPercent2Mkm = Disbalance / 100d; // Делим проценты на 100
      var dMkm2Mm      = dPercent2Mkm * 1d; // Из-за графики - замкнутого круга - выгоднее так рассчитывать

      // The cap keeps the diameter at or below sz. For example, with sz 200, a disbalance of 50
      // gives 100, while 150 still gives 200.
      var DisbalanceRadius = Math.Min(dMkm2Mm, 1d); // Из-за графики - замкнутого круга - выгоднее так рассчитывать
      CircleDiameter       = DisbalanceRadius * sz;

      RaisePropertyChanged("Name", "Angle", "Disbalance", "RealAngle", "CircleDiameter");
    }

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void RaisePropertyChanged(String propertyName) {
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// A null array throws. Otherwise each name is raised in order through the single-name
    /// overload.
    /// </summary>
    protected void RaisePropertyChanged(params String[] propertyNames) {
      if(propertyNames == null) 
        throw new ArgumentNullException("propertyNames");

      foreach (String pn in propertyNames)
          this.RaisePropertyChanged(pn);
    }

    #endregion
  }
}

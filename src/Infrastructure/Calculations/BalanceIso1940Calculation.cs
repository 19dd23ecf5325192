using System;
using Infrastructure.Calculations.Enums;
using Infrastructure.ExternalHelpers;
using Infrastructure.Interfaces;
using Infrastructure.MeasureExtraData;

namespace Infrastructure.Calculations
{
    /// <summary>
    /// Works out the largest residual unbalance allowed in each correction plane from the rotor
    /// data and the ISO 1940 balance grade.
    /// </summary>
    public class BalanceIso1940Calculation
    {
        private readonly IHardware hardware;

        private RotorType Type;
        private Double Mass;
        private bool RotorMassCenter;
        private Double Speed;
        private RotorClass BalancingClass;
        private Double dA;
        private Double dB;
        private Double a;
        private Double b;
        public Double l;
        private Double s;

        /// <summary>
        /// Permissible residual unbalance of planes A and B as a mass at the plane's radius (dA,
        /// dB). Get writes into this array by index.
        /// </summary>
        public double[] MaxPlaneDisbalance = new double[2];

        /// <summary>
        /// ISO 1940 grade values G in mm/s, from G4000 down to G0.4.
        /// </summary>
        public static double[] ClassFigure = new[] {4000.0, 1600.0, 630.0, 250.0, 100.0, 40.0, 16.0, 6.3, 2.5, 1.0, 0.4 };

        public BalanceIso1940Calculation(IHardware hardware)
        {
            this.hardware = hardware;
        }

        public Boolean IsEnable
        {
            get
            {
                // Assumes History[0] holds BalanceExtraData; any other type throws a
                // NullReferenceException here.
                if ((hardware.History[0].ExtraData as BalanceExtraData).Type == RotorType.RotorUnknown)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// True when the correction mass of the plane (0 for A, 1 for B) is within that plane's
        /// permissible residual unbalance. Mass is in kg, Speed in revolutions per second and the
        /// radii in mm, so the limits and correctionMass are in g.
        /// </summary>
        public Boolean Get(byte plane, double correctionMass)
        {
            // Rotor data comes from the first run's record on every call.
            Type = (hardware.History[0].ExtraData as BalanceExtraData).Type;
            Mass = (hardware.History[0].ExtraData as BalanceExtraData).Mass;
            RotorMassCenter = (hardware.History[0].ExtraData as BalanceExtraData).MassCenter;
            Speed = (hardware.History[0].ExtraData as BalanceExtraData).RotorSpeed;
            BalancingClass = (hardware.History[0].ExtraData as BalanceExtraData).BalancingClass;
            dA = (hardware.History[0].ExtraData as BalanceExtraData).dA;
            dB = (hardware.History[0].ExtraData as BalanceExtraData).dB;
            a = (hardware.History[0].ExtraData as BalanceExtraData).a;
            b = (hardware.History[0].ExtraData as BalanceExtraData).b;
            l = (hardware.History[0].ExtraData as BalanceExtraData).l;
            s = (hardware.History[0].ExtraData as BalanceExtraData).s;

            // Converts the speed to angular velocity, ω = 2π·Speed. The result is only right if
            // Speed is in revolutions per second.
            Double speedMeasured = 6.283185307179586*Speed;
            // Permitted total unbalance U = 1000·m·G/ω. For example, m = 10, G = 6.3 and ω =
            // 314.16 give U ≈ 200.5. Zero speed divides by zero, which gives Infinity.
            Double quality = 1000*Mass*BalancingClass.Value()/speedMeasured;

            switch (Type)
            {
                case RotorType.Rotor1P:
                    // calculate disbalance for A plane
                    MaxPlaneDisbalance[0] = quality/dA;
                    break;

                case RotorType.RotorA:
                    // Each plane is allowed half the total, divided by that plane's radius to
                    // give a mass.
                    MaxPlaneDisbalance[0] = quality/2.0/dA;
                    MaxPlaneDisbalance[1] = quality/2.0/dB;
                    break;

                case RotorType.RotorB:
                    // The factor l/(2b) scales the half share to the distance between the planes.
                    MaxPlaneDisbalance[0] = quality/dA*(l/b/2.0);
                    MaxPlaneDisbalance[1] = quality/dB*(l/b/2.0);
                    break;

                case RotorType.Rotor2P:
                    Double Coeff1;
                    Double Coeff2;

                    // RotorMassCenter tells whether the mass-centre position s is known.
                    if (RotorMassCenter)
                    {
                        Coeff1 = (s - a)/(a + b - s);
                        Coeff2 = 1.0 - s/l;
                    }
                    else
                    {
                        // Defaults treat the mass as centred, giving the two planes equal shares.
                        Coeff1 = 1.0;
                        Coeff2 = 0.5;
                    }

                    Double MaxDisbalance1;
                    Double MaxDisbalance2;
                    Double MaxDisbalance3;
                    Double MaxDisbalance4;
                    Double MaxDisbalance;

                    // Four bounds, one for each sign combination; the smallest of them is taken so
                    // that every combination stays within the limit. A zero denominator gives
                    // Infinity, which Math.Min then passes over.
                    MaxDisbalance1 = Math.Abs((quality*(Coeff2*l))/(l - a + Coeff1*(l - a - b)));
                    MaxDisbalance2 = Math.Abs((quality*(Coeff2*l))/(l - a - Coeff1*(l - a - b)));
                    MaxDisbalance3 = Math.Abs((quality*((1.0 - Coeff2)*l))/(a + Coeff1*(a + b)));
                    MaxDisbalance4 = Math.Abs((quality*((1.0 - Coeff2)*l))/(a - Coeff1*(a + b)));

                    MaxDisbalance = Math.Min(MaxDisbalance1, MaxDisbalance2);
                    MaxDisbalance = Math.Min(MaxDisbalance, MaxDisbalance3);
                    MaxDisbalance = Math.Min(MaxDisbalance, MaxDisbalance4);

                    // calculate disbalance
                    MaxPlaneDisbalance[0] = Math.Abs(MaxDisbalance)/dA;
                    // Plane B gets the same limit scaled by Coeff1, and each plane's limit is
                    // divided by its own radius.
                    MaxPlaneDisbalance[1] = Math.Abs(MaxDisbalance*Coeff1)/dB;

                    break;

                case RotorType.RotorUnknown:
                    return true;
            }

            return correctionMass <= MaxPlaneDisbalance[plane];
        }
    }
}

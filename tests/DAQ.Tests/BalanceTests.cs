using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Infrastructure;
using Infrastructure.Calculations;
using Infrastructure.Calculations.Enums;
using Infrastructure.Interfaces;
using Infrastructure.MeasureExtraData;
using Microsoft.Practices.Prism.UnityExtensions;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace DAQ.Tests
{
    /// <summary>
    /// The common service locator is one for the process, so tests that set it run alone, after
    /// the parallel ones.
    /// </summary>
    [CollectionDefinition("ServiceLocator", DisableParallelization = true)]
    public class ServiceLocatorCollection
    {
    }

    /// <summary>
    /// Balancing runs as the VibroDAQ hardware records them: one Measure per run in History, each
    /// with its BalanceExtraData, and the two plane signals in AnalogBuffer 0 and 1.
    /// </summary>
    [Collection("ServiceLocator")]
    public class BalanceTests
    {
        /// <summary>
        /// The container as the bootstrapper sets it up: SensorDB a singleton, the common service
        /// locator over Unity. Plane A and B use sensor 0 (100 mV per unit).
        /// </summary>
        private static BalanceCalculation Calculation(IHardware hardware)
        {
            UnityContainer container = new UnityContainer();
            container.RegisterType<SensorDB>(new ContainerControlledLifetimeManager());
            container.Resolve<SensorDB>().Add(new Sensor("A1", "accelerometer", 0.1, 0, SensorTypeType.sttA));
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocatorAdapter(container));
            return new BalanceCalculation(hardware);
        }

        private static Complex Polar(double magnitude, int degrees)
        {
            return new Complex().ToComplex(magnitude, degrees);
        }

        [Theory]
        [InlineData(PlaceType.Light, 225)]
        [InlineData(PlaceType.Heavy, 45)]
        public void OnePlaneCorrectionFromInitialAndTrialRuns(PlaceType place, int correctionAngle)
        {
            // Influence of the 1 g trial mass at 0°: a = 1∠90°. Unbalance u = 2∠45° (in trial
            // masses), so the initial run reads mt = a·u = 2∠135° and the trial run mti = mt + a.
            // u = mt / (mti - mt) = 2∠45°: the heavy place; a 2 g mass goes at the light place,
            // 225° (at the heavy place, 45°, it would be removed).
            // A 10 kg rotor of grade G6.3 at 50 rev/s allows 1000·10·6.3/(2π·50) = 200.5 g·mm;
            // one plane at 100 mm radius takes half of it, 1.0027 g.
            BalanceExtraData Settings() => new BalanceExtraData
            {
                MassPlace = place, MassTest = 1, Type = RotorType.Rotor1P, Mass = 10,
                BalancingClass = RotorClass.G6_3, RotorSpeed = 50, dA = 100
            };
            Complex a = Polar(1, 90);
            Complex mt = Polar(2, 135);
            RunHistory hardware = new RunHistory();
            hardware.AddRun(Settings(), mt);
            hardware.AddRun(Settings(), mt + a);

            // Each run is evaluated when it is captured, which stores its vector.
            BalanceCalculation calculation = Calculation(hardware);
            BalanceCalculation.Measurement initial = calculation.MeasurementsGet(0)[0];
            Assert.Equal(MeasurementTypeEnum.Mesurement, initial.MeasurementType);
            Assert.Equal(135, initial.Angle);
            Assert.Equal(100, initial.Disbalance, 9);
            // Speed 10000 · 4 / 400 = 100 Hz, 6000 rpm. Vibration: |mt| = 2 V, / 0.1 V per unit
            // = 20, / (2π·100) = 0.03183.
            Assert.Equal(100, initial.Speed[0], 9);
            Assert.Equal(6000, initial.Speed[1], 9);
            Assert.Equal(2, initial.Vibration[0], 9);
            Assert.Equal(20, initial.Vibration[1], 9);
            Assert.Equal(20 / (2 * Math.PI * 100), initial.Vibration[2], 6);
            // The trial run: |mt + a| = |(-√2, √2 + 1)| = 2.7979, 139.9 % of the initial run.
            Assert.Equal(139.8966, calculation.MeasurementsGet(1)[0].Disbalance, 4);

            // The session reopened: a new calculation over the stored runs shows the result
            // (measurement number 2, which has no record of its own) before any other row.
            calculation = Calculation(hardware);
            BalanceCalculation.Measurement result = calculation.MeasurementsGet(2)[0];
            Assert.Equal(MeasurementTypeEnum.Result, result.MeasurementType);
            Assert.Equal(correctionAngle, result.Angle);
            Assert.Equal(2, result.Ratio, 9);
            Assert.False(result.IsIso1940);

            // The trim run after the correction: 0.1∠45° is left, read as a·0.1∠45° = 0.1∠135°.
            hardware.AddRun(Settings(), Polar(0.1, 135));
            BalanceCalculation.Measurement trim = calculation.MeasurementsGet(3)[0];
            Assert.Equal(MeasurementTypeEnum.Tunning, trim.MeasurementType);
            Assert.Equal(correctionAngle, trim.Angle);
            Assert.Equal(0.1, trim.Ratio, 9);
            Assert.Equal(5, trim.Disbalance, 9);
            Assert.True(trim.IsIso1940);
        }

        [Fact]
        public void TwoPlaneCorrectionFromInitialAndTrialRuns()
        {
            // Influence coefficients (plane response to the trial mass in a plane):
            // a11 = 1 (A to A), a12 = 0.5i (A to B), a21 = 0.5 (B to A), a22 = i (B to B).
            // Unbalance u1 = 2 (plane A, 0°), u2 = i (plane B, 90°):
            // mt1 = a11·u1 + a21·u2 = 2 + 0.5i,  mt2 = a12·u1 + a22·u2 = -1 + i.
            // Solving back: det = a11·a22 - a21·a12 = i - 0.25i = 0.75i,
            // u1 = (a22·mt1 - a21·mt2) / det = (2i - 0.5 + 0.5 - 0.5i) / 0.75i = 2,
            // u2 = (a11·mt2 - a12·mt1) / det = (-1 + i - i + 0.25) / 0.75i = i.
            // Masses added at the light place: 2 at 180° in A, 1 at 270° in B.
            Complex a11 = new Complex(1, 0), a12 = new Complex(0, 0.5), a21 = new Complex(0.5, 0), a22 = new Complex(0, 1);
            Complex mt1 = new Complex(2, 0.5), mt2 = new Complex(-1, 1);
            RunHistory hardware = new RunHistory();
            hardware.AddRun(new BalanceExtraData { MassPlace = PlaceType.Light }, mt1, mt2);
            hardware.AddRun(new BalanceExtraData { MassPlace = PlaceType.Light }, mt1 + a11, mt2 + a12);
            hardware.AddRun(new BalanceExtraData { MassPlace = PlaceType.Light }, mt1 + a21, mt2 + a22);
            BalanceCalculation calculation = Calculation(hardware);
            // Each run is evaluated when it is captured, which stores its vectors.
            for (int n = 0; n < 3; n++)
                calculation.MeasurementsGet(n);

            BalanceCalculation.Measurement[] result = calculation.MeasurementsGet(3);

            Assert.Equal(MeasurementTypeEnum.Result, result[0].MeasurementType);
            Assert.Equal(new[] { 180, 270 }, new[] { result[0].Angle, result[1].Angle });
            Assert.Equal(2, result[0].Ratio, 9);
            Assert.Equal(1, result[1].Ratio, 9);
        }

        [Fact]
        public void Iso1940PermissibleUnbalancePerPlane()
        {
            // U = 1000·m·G/ω = 1000·10·6.3/(2π·50) = 200.5352 g·mm; radii dA = 100, dB = 50 mm.
            RunHistory hardware = new RunHistory();
            BalanceExtraData rotor = hardware.AddRun(new BalanceExtraData
            {
                Mass = 10, BalancingClass = RotorClass.G6_3, RotorSpeed = 50, dA = 100, dB = 50,
                a = 100, b = 100, l = 400, s = 150
            });
            BalanceIso1940Calculation iso = new BalanceIso1940Calculation(hardware);
            double u = 1000 * 10 * 6.3 / (2 * Math.PI * 50);

            // Type A: half of U in each plane, over its radius: 1.0027 g and 2.0054 g.
            rotor.Type = RotorType.RotorA;
            Assert.True(iso.Get(0, 1.0));
            Assert.Equal(new[] { u / 2 / 100, u / 2 / 50 }, iso.MaxPlaneDisbalance);
            Assert.False(iso.Get(1, 2.1));

            // Type B: U·l/(2b) = 2U over each radius.
            rotor.Type = RotorType.RotorB;
            iso.Get(0, 0);
            Assert.Equal(new[] { 2 * u / 100, 2 * u / 50 }, iso.MaxPlaneDisbalance);

            // Type C with the mass centre unknown (c1 = 1, c2 = 0.5): the bounds are
            // 0.5·l·U / (l - a ± (l - a - b)) = 200U/500, 200U/100 and
            // 0.5·l·U / (a ± (a + b)) = 200U/300, 200U/100; the least is 0.4U.
            rotor.Type = RotorType.Rotor2P;
            rotor.MassCenter = false;
            iso.Get(0, 0);
            Assert.Equal(0.4 * u / 100, iso.MaxPlaneDisbalance[0], 12);
            Assert.Equal(0.4 * u / 50, iso.MaxPlaneDisbalance[1], 12);

            // With the centre at s = 150: c1 = (s - a)/(a + b - s) = 1, c2 = 1 - s/l = 0.625;
            // bounds 250U/500, 250U/100, 150U/300, 150U/100; the least is 0.5U.
            rotor.MassCenter = true;
            iso.Get(0, 0);
            Assert.Equal(0.5 * u / 100, iso.MaxPlaneDisbalance[0], 12);
            Assert.Equal(0.5 * u / 50, iso.MaxPlaneDisbalance[1], 12);
        }

        [Fact]
        public void VectorAverageOverTheLastRuns()
        {
            RunHistory hardware = new RunHistory();
            hardware.AddRun(new BalanceExtraData { Averages = 3 });
            BalanceVectorAverage average = new BalanceVectorAverage(hardware);

            // (2, 0), then ((2, 0) + (0, 2)) / 2, then all three / 3, then the fourth replaces the
            // first: ((0, 2) + (4, 4) + (-1, 0)) / 3 = (1, 2).
            Assert.Equal(new Complex(2, 0), average.Get(new Complex(2, 0)));
            Assert.Equal(new Complex(1, 1), average.Get(new Complex(0, 2)));
            Assert.Equal(new Complex(2, 2), average.Get(new Complex(4, 4)));
            Assert.Equal(new Complex(1, 2), average.Get(new Complex(-1, 0)));
        }

        [Fact]
        public void VectorSplitIntoTwoNeighbouringPositions()
        {
            // Three positions, 120° apart. 2∠130° lies between 120° and 240°; by the sine rule
            // the shares are 2·sin 110°/sin 120° = 2.1701 at 120° and 2·sin 10°/sin 120° = 0.4010
            // at 240°, and the two add up to the vector again.
            RunHistory hardware = new RunHistory();
            hardware.AddRun(new BalanceExtraData { VectorSplitCount = 3 });
            BalanceVectorComponents components = new BalanceVectorComponents(hardware);
            BalanceCalculation.Result result = new BalanceCalculation.Result { Vector = Polar(2, 130), Angle = 130, Ratio = 2 };

            components.Get(ref result);

            Assert.Equal(new[] { 120, 240 }, result.VectorComponentAngle);
            Assert.Equal(2.1701, result.VectorComponentRatio[0], 4);
            Assert.Equal(0.4010, result.VectorComponentRatio[1], 4);
            Complex sum = result.VectorComponent[0] + result.VectorComponent[1];
            Assert.Equal(result.Vector.real, sum.real, 9);
            Assert.Equal(result.Vector.imaginary, sum.imaginary, 9);
        }
    }
}

/*
 * Turns recorded vibration runs into rotor balancing figures for one to four correction planes.
 * For each plane's sensor it takes the vector at rotation frequency from the run's analog buffer
 * and may average it. It then writes that vector back into the run's stored extra data, where the
 * solvers and later rows read it. Rows 0 to planesCount are the initial run and one trial-mass run
 * per plane, the next row is the result, and later rows are tuning runs solved with the same
 * influence coefficients. MeasurementsGet sets the row number, plane count and mass place that
 * every private helper reads, so the helpers give meaningful values only after it runs.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Calculations.Enums;
using Infrastructure.Interfaces;
using Infrastructure.MeasureExtraData;
using Unity;
using CommonServiceLocator;

namespace Infrastructure.Calculations
{
    /// <summary>
    /// Per-call state (current row, plane count, mass place, running averages) lives in fields. One
    /// instance therefore serves one session's rows, and calling MeasurementsGet again for the same
    /// row keeps feeding the same averages.
    /// </summary>
    public class BalanceCalculation
    {
        /// <summary>
        /// MeasurementTypeGet reports rows above 16 as Undefined; row 16 itself is still a tuning
        /// row.
        /// </summary>
        public const int MaxMeasurementCount = 16;
        /// <summary>
        /// Sizes the Vibration array of a new Measurement; VibrationGet later replaces that array
        /// with one of MaxVibrationUnitsCount entries.
        /// </summary>
        public const byte MaxUnitsCount = 4;

        /// <summary>
        /// Списки Представления текста в протоколе.
        /// </summary>
        private readonly List<string[]> balanceTexts = new List<string[]>
        {
            balanceOnePlaneText,
            balanceTwoPlanesText,
            balanceThreePlanesText,
            balanceFourPlanesText
        };
        /// <summary>
        /// Both lists hold the same four arrays in the same order and are indexed by planesCount −
        /// 1. Within an array the index is the row: initial run, one trial-mass text per plane,
        /// results, then tuning. The static arrays are set before any instance exists, so neither
        /// list holds nulls.
        /// </summary>
        private readonly List<string[]> balanceHeadTexts = new List<string[]>
        {
            balanceOnePlaneText,
            balanceTwoPlanesText,
            balanceThreePlanesText,
            balanceFourPlanesText
        };

        /// <summary>
        /// Массив представления текста в протоколе для Одной плоскости.
        /// </summary>
        private static readonly string[] balanceOnePlaneText = new string[]
        {
            Infrastructure.Resources.Strings.VibroDAQNoTestMassTxt,
            Infrastructure.Resources.Strings.VibroDAQTestMassOnPlaneATxt,
            Infrastructure.Resources.Strings.VibroDAQBalancingResultsTxt,
            Infrastructure.Resources.Strings.VibroDAQBalanceTunningTxt
        };

        /// <summary>
        /// Массив представления текста в протоколе для Двух плоскостей.
        /// </summary>
        private static readonly string[] balanceTwoPlanesText = new string[]
        {
            Infrastructure.Resources.Strings.VibroDAQNoTestMassTxt,
            Infrastructure.Resources.Strings.VibroDAQTestMassOnPlaneATxt,
            Infrastructure.Resources.Strings.VibroDAQTestMassOnPlaneBTxt,
            Infrastructure.Resources.Strings.VibroDAQBalancingResultsTxt,
            Infrastructure.Resources.Strings.VibroDAQBalanceTunningTxt
        };

        /// <summary>
        /// Массив представления текста в протоколе для Трех плоскостей.
        /// </summary>
        private static readonly string[] balanceThreePlanesText = new string[]
        {
            Infrastructure.Resources.Strings.VibroDAQNoTestMassTxt,
            Infrastructure.Resources.Strings.VibroDAQTestMassOnPlaneATxt,
            Infrastructure.Resources.Strings.VibroDAQTestMassOnPlaneBTxt,
            Infrastructure.Resources.Strings.VibroDAQTestMassOnPlaneCTxt,
            Infrastructure.Resources.Strings.VibroDAQBalancingResultsTxt,
            Infrastructure.Resources.Strings.VibroDAQBalanceTunningTxt
        };

        /// <summary>
        /// Массив представления текста в протоколе для Четырех плоскостей.
        /// </summary>
        private static readonly string[] balanceFourPlanesText = new string[]
        {
            Infrastructure.Resources.Strings.VibroDAQNoTestMassTxt,
            Infrastructure.Resources.Strings.VibroDAQTestMassOnPlaneATxt,
            Infrastructure.Resources.Strings.VibroDAQTestMassOnPlaneBTxt,
            Infrastructure.Resources.Strings.VibroDAQTestMassOnPlaneCTxt,
            Infrastructure.Resources.Strings.VibroDAQTestMassOnPlaneDTxt,
            Infrastructure.Resources.Strings.VibroDAQBalancingResultsTxt,
            Infrastructure.Resources.Strings.VibroDAQBalanceTunningTxt
        };


        /// <summary>
        /// Класс Измерений для протокола.
        /// </summary>
        public class Measurement
        {
            public MeasurementTypeEnum MeasurementType;
            public double Temperature;
            /// <summary>
            /// For measurement rows this is the angle of the plane's measured vector; for result
            /// and tuning rows it is the angle of the correction result.
            /// </summary>
            public int Angle;
            public bool BalanceAnglesValid = true;
            /// <summary>
            /// The current vector's magnitude as a percentage of the first run's, filled for
            /// measurement and tuning rows.
            /// </summary>
            public double Disbalance;
            public string Description = "";
            /// <summary>
            /// Magnitude of the correction result, filled for result and tuning rows.
            /// </summary>
            public double Ratio;
            /// <summary>
            /// Entry 0 is the raw vector magnitude and entry 1 is that divided by the sensor's
            /// sensitivity. Entries 2 and 3 are each divided once more by the angular speed.
            /// </summary>
            public double[] Vibration = new double[MaxUnitsCount];
            public int[] HeadPointAngles = new int[BalanceHeadCalculation.MaxPointsCount];
            /// <summary>
            /// This field and the next are filled only while vector splitting is on. The Result's
            /// arrays are assigned, not copied, so both objects share them.
            /// </summary>
            public double[] VectorComponentRatio = new double[2];
            public int[] VectorComponentAngle = new int[2];
            /// <summary>
            /// Entry 0 is RotorSpeed's rotations per sampling-rate time unit and entry 1 is sixty
            /// times that, e.g. 100 per second becomes 6000 per minute.
            /// </summary>
            public double[] Speed = new double[2];

            /// <summary>
            /// Stays true unless the ISO 1940 check is enabled and returns false for this plane.
            /// </summary>
            public bool IsIso1940 = true;
        }

        /// <summary>
        /// Класс Результаты.
        /// </summary>
        public class Result
        {
            public int Angle;
            public double Ratio;
            /// <summary>
            /// The solved complex correction, negated when the mass place is Light; Angle and Ratio
            /// are derived from it after that step.
            /// </summary>
            public Complex Vector;
            public Complex[] VectorComponent = new Complex[] { new Complex(0, 0), new Complex(0, 0) };
            public int[] VectorComponentAngle = new int[2];
            public double[] VectorComponentRatio = new double[2];
        }


        /// <summary>
        /// Аппаратная часть.
        /// </summary>
        private IHardware hw;
        public IHardware hardware
        {
            get
            {
                return hw;
            }
            private set
            {
                hw = value;
            }
        }

        #region FieldsAndConstants


        /// <summary>
        /// When IsBalanceHead is set, this fills HeadPointAngles in MeasurementsGet and also
        /// chooses the text list in Description.
        /// </summary>
        private BalanceHeadCalculation headPoints;
        private BalanceVectorComponents vectorComponents;
        /// <summary>
        /// One running average for each plane, so one plane's vectors never enter another's.
        /// </summary>
        private BalanceVectorAverage[] vectorAverages = new BalanceVectorAverage[BalancePlane.MaxCount];
        /// <summary>
        /// The History slot of the run the averages hold.
        /// </summary>
        private int averagedHistoryIndex;
        private BalanceIso1940Calculation iso1940;


        /// <summary>
        /// Количество плоскостей балансировки.
        /// </summary>
        private byte planesCount = 2;

        /// <summary>
        /// MaxVibrationUnitsCount - maximum vibration measurement units 
        /// (for example, if max number of units is 4 velocity, displacement, amplitude, acceleration )
        /// </summary>
        public static byte MaxVibrationUnitsCount = 4;

        /// <summary>
        /// Дескрипторы.
        /// </summary>
        private int measurementNumber;
        /// <summary>
        /// MeasurementsGet copies this from the current run's MassPlace. Light turns every non-zero
        /// result vector by 180 degrees.
        /// </summary>
        private PlaceType lightPlace;
        /// <summary>
        /// VibrationGet indexes this by a plane's sensor id to read that sensor's Sensitivity1.
        /// </summary>
        private SensorDB sensorBase;

        #endregion

        /// <summary>
        /// SensorDB comes from the Unity container behind the global ServiceLocator, so the locator
        /// must be configured first. One average is made for every possible plane, not only those
        /// in use.
        /// </summary>
        public BalanceCalculation(IHardware hardware)
        {
            this.hardware = hardware;
            sensorBase = ServiceLocator.Current.GetInstance<IUnityContainer>().Resolve<SensorDB>();
            headPoints = new BalanceHeadCalculation(this.hardware);
            vectorComponents = new BalanceVectorComponents(this.hardware);
            iso1940 = new BalanceIso1940Calculation(this.hardware);
            for (int i = 0; i < vectorAverages.Length; i++)
                vectorAverages[i] = new BalanceVectorAverage(this.hardware);
        }

        /// <summary>
        /// Вычисление скалярного произведения
        /// </summary>
        private Complex ScalarProduct(byte plane)
        {
            Complex balance = new Complex(0, 0);
            BalanceExtraData extraData = hardware.History[HistoryIndexGet(measurementNumber)].ExtraData as BalanceExtraData;

            // Returns the zero vector when the run has no balance extra data, or when SyncAddress
            // is 0 or exceeds the stored buffer size.
            if (extraData == null || extraData.SyncAddress == 0 || extraData.SyncAddress > hardware.History[HistoryIndexGet(measurementNumber)].BufferSize)
                return balance;

            // SyncAddress samples span SyncCount rotations, so phi is the phase step per sample at
            // rotation frequency, and the loop is a single-bin Fourier sum. E.g. SyncCount 10 over
            // SyncAddress 1000 gives phi = 2π/100, one turn every 100 samples.
            double phi = 2 * Math.PI * extraData.SyncCount / extraData.SyncAddress;
            Measure historyItem = hardware.History[HistoryIndexGet(measurementNumber)];
            double[] AnalogBuffer = historyItem.AnalogBuffer[plane];
            for (int k = 0; k < extraData.SyncAddress; k++)
            {
                balance.real += AnalogBuffer[k] * Math.Cos(k * phi);
                balance.imaginary += AnalogBuffer[k] * Math.Sin(k * phi);
            }

            // Dividing by the sample count gives a pure cosine of amplitude A at rotation
            // frequency a vector of length A/2, whatever the record length.
            balance.real /= extraData.SyncAddress;
            balance.imaginary /= extraData.SyncAddress;
            return balance;

        }



        /// <summary>
        /// Получение описания результата замера
        /// </summary>
        private string Description()
        {
            List<string[]> text;
            if (headPoints.IsBalanceHead)
            {
                text = balanceTexts;
            }
            else
            {
                text = balanceHeadTexts;
            }
            // Rows past the array's end reuse its last (tuning) text; with two planes the array
            // has 5 entries, so rows 4, 5, 6 and on all get it. planesCount must be 1 to 4.
            if (measurementNumber < text[planesCount - 1].Length)
                return text[planesCount - 1][measurementNumber];
            return text[planesCount - 1][text[planesCount - 1].Length - 1];
        }

        /// <summary>
        /// Вычисление скорости вращения ротора.
        /// </summary>
        private double RotorSpeed()
        {
            // Returns 0 instead of dividing when the run has no balance extra data or SyncAddress
            // is 0.
            BalanceExtraData item = hardware.History[HistoryIndexGet(measurementNumber)].ExtraData as BalanceExtraData;
            if (item == null)
            {
                return 0;
            }
            if (item.SyncAddress == 0)
            {
                return 0;
            }
            else
            {
                // E.g. SamplingRate 10000 with SyncCount 10 over SyncAddress 1000 gives 100
                // rotations per time unit.
                return hardware.History[HistoryIndexGet(measurementNumber)].SamplingRate *
                    ((double)item.SyncCount / (double)item.SyncAddress);
            }          
        }

        /// <summary>
        /// Вычисление дисбаланса в процентах.
        /// </summary>
        private double DisbalancePercentage(byte plane)
        {
            Complex mt = new Complex(0, 0);
            // The first run (History slot 0) is the reference that every later run is compared
            // with.
            BalanceExtraData firstCalcBalanceExtraData = hardware.History[0].ExtraData as BalanceExtraData;
            BalanceExtraData balanceExtraData = hardware.History[HistoryIndexGet(this.measurementNumber)].ExtraData as BalanceExtraData;

            double ret = 0;

            if (firstCalcBalanceExtraData == null)
            {
                return ret;
            }

            if (this.measurementNumber == 0)
            {
                ret = 100.0f;
            }
            else 
            {
                // 999.9 marks a zero reference vector in place of a division by zero.
                if (firstCalcBalanceExtraData.BalanceVector[plane].Abs() == 0f)
                {
                    ret = 999.9;
                }
                else
                {
                    // E.g. a reference magnitude of 2 and a current magnitude of 0.5 give 25.
                    ret = 100.0f * (balanceExtraData.BalanceVector[plane].Abs()/firstCalcBalanceExtraData.BalanceVector[plane].Abs());
                }
            }
            return ret;
        }

        public MeasurementTypeEnum MeasurementTypeGet()
        {
            return MeasurementTypeGet(this.measurementNumber);
        }
        public MeasurementTypeEnum MeasurementTypeGet(int measurementNumber)
        {
            // The checks below read planesCount, so it must already hold the session's value.
            if (measurementNumber > MaxMeasurementCount)
                return MeasurementTypeEnum.Undefined;

            // первые planesCount замеров - Измерения
            if (measurementNumber < planesCount + 1)
                return MeasurementTypeEnum.Mesurement;

            // (planesCount + 1) - замер результата
            if (measurementNumber == planesCount + 1)
                return MeasurementTypeEnum.Result;

            // все оставшиеся замеры - подбалансировки
            return MeasurementTypeEnum.Tunning;
        }

        /// <summary>
        /// Returns null unless the current row is a result or tuning row, then lets the plane count
        /// pick the solver. For a count outside 1 to 4, the array of fresh, empty Results made
        /// first is returned.
        /// </summary>
        private Result[] ResultGet()
        {
            Result[] ret = new Result[planesCount];
            for (int i = 0; i < planesCount; i++)
            {
                ret[i] = new Result();
            }

            if (MeasurementTypeGet() != MeasurementTypeEnum.Result && MeasurementTypeGet() != MeasurementTypeEnum.Tunning)
                return null;

            switch (this.planesCount)
            {
                case 1:
                    ret = OnePlaneResult();
                    break;
                case 2:
                    ret = TwoPlanesResult();
                    break;
                case 3:
                    ret = ThreePlaneResult();
                    break;
                case 4:
                    ret = FourPlaneResult();
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Вычисление вибрации в заданных единицах измерения для заданной плоскости
        /// </summary>
        /// <param name="plane">
        /// Плоскость.
        /// </param>
        private double[] VibrationGet(byte plane)
        {
            // Reads the current run's stored vector, which the first pass of MeasurementsGet has
            // already written.
            BalanceExtraData extraData = hardware.History[HistoryIndexGet(this.measurementNumber)].ExtraData as BalanceExtraData;

            // Angular speed, e.g. RotorSpeed 50 gives about 314.16; the value passes through
            // float, so it keeps only float precision.
            double ro = (float)(2.0f * Math.PI * this.RotorSpeed());

            double[] ret = new double[MaxVibrationUnitsCount];

            ret[0] = extraData.BalanceVector[plane].Abs();
            // Each later division by ω integrates a sinusoid at rotation frequency once: entry 1
            // of 10 at ω 314.16 gives about 0.0318, then 0.000101. A rotor speed of 0 makes these
            // entries infinite or NaN.
            ret[1] = ret[0] / sensorBase[extraData.PlaneSensor[plane]].Sensitivity1;
            ret[2] = ret[1] / ro;
            ret[3] = ret[2] / ro;

            return ret;
        }

        /// <summary>
        /// The result row has no run of its own, so each result row from 2 up to the given row
        /// lowers the index by one. With two planes, rows 0 to 5 map to slots 0, 1, 2, 2, 3, 4.
        /// </summary>
        public int HistoryIndexGet(int measurementNumber)
        {
            int historyNumber = measurementNumber;

            if (measurementNumber >= 2)
            {
                for (int i = measurementNumber; i >= 2; i--)
                {
                    if (MeasurementTypeGet(i) == MeasurementTypeEnum.Result)
                    {
                        historyNumber--;
                    }
                }
            }

            return historyNumber;
        }

        /// <summary>
        /// Получить массив с измерениями
        /// </summary>
        public Measurement[] MeasurementsGet(int measurementNumber)
        {
            // Stored first because every helper reads this field.
            this.measurementNumber = measurementNumber;

            // planesCount must come from the stored data before HistoryIndexGet, Description,
            // MeasurementTypeGet or ResultGet run, because all of them read it. The first run's
            // record always exists and holds the session's plane count.
            this.planesCount = (byte)(hardware.History[0].ExtraData as BalanceExtraData).PlanesCount;
            // Each plane's average starts again when the run it evaluates changes (the result
            // row shares the last trial run's slot).
            if (HistoryIndexGet(this.measurementNumber) != averagedHistoryIndex)
            {
                averagedHistoryIndex = HistoryIndexGet(this.measurementNumber);
                for (int i = 0; i < vectorAverages.Length; i++)
                    vectorAverages[i] = new BalanceVectorAverage(this.hardware);
            }
            BalanceExtraData extraData = hardware.History[HistoryIndexGet(this.measurementNumber)].ExtraData as BalanceExtraData;
            this.lightPlace = extraData.MassPlace;
            Measurement[] retArray = new Measurement[this.planesCount];
            Complex[] measurementVector = new Complex[this.planesCount];
            Result[] measurementResult = new Result[this.planesCount];

            // First pass: for each plane it sets the text, type and speed, and computes and stores
            // that plane's vector, so the solvers see every plane's current vector.
            for (byte i = 0; i < this.planesCount; i++)
            {
                retArray[i] = new Measurement();

                retArray[i].Temperature = new Random().NextDouble() * new Random().Next(5, 10);    
                retArray[i].Description = Description();
                retArray[i].MeasurementType = MeasurementTypeGet();

                retArray[i].Speed[0] = RotorSpeed();
                retArray[i].Speed[1] = 60 * retArray[i].Speed[0];

                switch (retArray[i].MeasurementType)
                {
                    case MeasurementTypeEnum.Mesurement:
                        measurementVector[i] = ScalarProduct(i);
                        // When averaging is on, this plane's running average takes in the new
                        // vector and returns the average, which repeated calls for the same row
                        // refine.
                        if (vectorAverages[i].IsVectorAverages == true)
                        {
                            measurementVector[i] = vectorAverages[i].Get(measurementVector[i]);
                        }
                        if (extraData != null)
                        {
                            // Once written into the stored extra data, this is the run's vector
                            // for later rows; slot 0's vector, for instance, becomes the reference
                            // for DisbalancePercentage and every influence coefficient.
                            extraData.BalanceVector[i] = measurementVector[i];
                        }
                        break;

                    case MeasurementTypeEnum.Result:

                        // ResultGet computes every plane each time, so the whole array is replaced
                        // on each iteration; the split and the ISO check run on the last one, in
                        // the second pass.
                        measurementResult = ResultGet();

                        break;

                    case MeasurementTypeEnum.Tunning:
                        measurementVector[i] = ScalarProduct(i);
                        if (vectorAverages[i].IsVectorAverages == true)
                        {
                            measurementVector[i] = vectorAverages[i].Get(measurementVector[i]);
                        }
                        if (extraData != null)
                        {
                            // The averaged vector is stored before ResultGet so that the tuning
                            // result uses the current run's vector. Only the last plane's pass
                            // sees every plane's vector, so its results are the ones kept.
                            extraData.BalanceVector[i] = measurementVector[i];
                        }
                        measurementResult = ResultGet();
                        break;

                    default:
                        break;
                }
            }
            // Second pass: the results are complete only after the first pass has reached the last
            // plane, so the fields that depend on them are filled here.
            for (byte i = 0; i < this.planesCount; i++)
            {
                switch (retArray[i].MeasurementType)
                {
                    case MeasurementTypeEnum.Mesurement:

                        retArray[i].Vibration = VibrationGet(i);
                        retArray[i].Angle = measurementVector[i].Angle();
                        retArray[i].Disbalance = DisbalancePercentage(i);

                        break;

                    case MeasurementTypeEnum.Result:

                        retArray[i].Ratio = measurementResult[i].Ratio;
                        retArray[i].Angle = measurementResult[i].Angle;

                        break;

                    case MeasurementTypeEnum.Tunning:

                        retArray[i].Vibration = VibrationGet(i);
                        retArray[i].Disbalance = DisbalancePercentage(i);
                        retArray[i].Ratio = measurementResult[i].Ratio;
                        retArray[i].Angle = measurementResult[i].Angle;

                        break;
                }

                // Result and tuning rows also get the optional component split and ISO 1940
                // verdict, both taken from this plane's entry of the result array.
                if (retArray[i].MeasurementType == MeasurementTypeEnum.Result || retArray[i].MeasurementType == MeasurementTypeEnum.Tunning)
                {
                    if (vectorComponents.IsVectorComponentsSplit == true)
                    {
                        vectorComponents.Get(ref measurementResult[i]);
                        retArray[i].VectorComponentAngle = measurementResult[i].VectorComponentAngle;
                        retArray[i].VectorComponentRatio = measurementResult[i].VectorComponentRatio;
                    }
                    if (iso1940.IsEnable == true)
                    {
                        // The correction mass is the ratio times the test mass.
                        retArray[i].IsIso1940 = iso1940.Get(i, measurementResult[i].Ratio * extraData.MassTest);
                    }
                }

                if (headPoints.IsBalanceHead == true)
                {
                    // The returned angles are copied into the existing HeadPointAngles array,
                    // whose length is BalanceHeadCalculation.MaxPointsCount.
                    headPoints.Get(i, ref retArray[i]).CopyTo(retArray[i].HeadPointAngles, 0);
                }
            }

            return retArray;
        }


        /// <summary>
        /// Вычисление результата для одной плоскости.
        /// </summary>
        private Result[] OnePlaneResult()
        {
            // Run 0 has no test mass and run 1 has it on the plane; their difference is the test
            // mass's influence at the sensor.
            Result[] ret = new Result[1] { new Result()};
            BalanceExtraData extraDatamt = hardware.History[0].ExtraData as BalanceExtraData;
            BalanceExtraData extraDatamti = hardware.History[1].ExtraData as BalanceExtraData;


            // Identical vectors mean the test mass had no measured effect; 99.9 at angle 0 marks
            // this case.
            if (extraDatamt.BalanceVector[0] == extraDatamti.BalanceVector[0])
            {
                ret[0].Angle = 0;
                ret[0].Ratio = 99.9;
                return ret;
            }

            if (MeasurementTypeGet() == MeasurementTypeEnum.Result)
            {
                // E.g. initial 2 and trial 1, both at angle 0, give 2 / (1 − 2) = −2; the Light
                // negation turns this into ratio 2 at angle 0. A tuning row divides its own vector
                // instead.
                ret[0].Vector = extraDatamt.BalanceVector[0] / (extraDatamti.BalanceVector[0] - extraDatamt.BalanceVector[0]);
            }
            else if (MeasurementTypeGet() == MeasurementTypeEnum.Tunning)
            {
                BalanceExtraData extraDatamtti = hardware.History[HistoryIndexGet(measurementNumber)].ExtraData as BalanceExtraData;
                ret[0].Vector = extraDatamtti.BalanceVector[0] / (extraDatamti.BalanceVector[0] - extraDatamt.BalanceVector[0]);
            }

            if (ret[0].Vector.Abs() != 0)
            {
                // расположить на датчике со знаком "-". 
                // Расположить на датчике со знаком "+" означает изменить угол на 180 градусов в результате умножения отношения на -1
                // The vector is the unbalance itself (the heavy place); a mass added at the light
                // place goes opposite it.
                if (lightPlace == PlaceType.Light)
                {
                    ret[0].Vector.real *= (-1.0f);
                    ret[0].Vector.imaginary *= (-1.0f);
                }
                // The angle and ratio are taken after the optional negation, as for two planes.
                ret[0].Angle = ret[0].Vector.Angle();
                ret[0].Ratio = ret[0].Vector.Abs();
            }
            else
            {
                ret[0].Vector.real = 0;
                ret[0].Vector.imaginary = 0;
                ret[0].Angle = 0;
                ret[0].Ratio = 1;
            }

            return ret;
        }

        /// <summary>
        /// Вычисление результата для двух плоскостей.
        /// </summary>
        private Result[] TwoPlanesResult()
        {
            // Runs 0, 1 and 2 are the initial run and the trials on the first and second plane;
            // the current slot serves tuning rows.
            BalanceExtraData extraDatamt = hardware.History[0].ExtraData as BalanceExtraData;
            BalanceExtraData extraDatamti = hardware.History[1].ExtraData as BalanceExtraData;
            BalanceExtraData extraDatamtj = hardware.History[2].ExtraData as BalanceExtraData;
            BalanceExtraData extraDatamtX = hardware.History[HistoryIndexGet(this.measurementNumber)].ExtraData as BalanceExtraData;

            Complex a11 = new Complex(0, 0);

            // a11 and a12 are the first trial's change at sensors 0 and 1; a21 and a22 are the
            // second trial's.
            a11 = extraDatamti.BalanceVector[0] - extraDatamt.BalanceVector[0];

            Complex a12 = new Complex(0, 0);

            a12 = extraDatamti.BalanceVector[1] - extraDatamt.BalanceVector[1];

            Complex a21 = new Complex(0, 0);

            a21 = extraDatamtj.BalanceVector[0] - extraDatamt.BalanceVector[0];

            Complex a22 = new Complex(0, 0);

            a22 = extraDatamtj.BalanceVector[1] - extraDatamt.BalanceVector[1];

            Complex det = new Complex(0, 0);

            // x0 and x1 solve a11·x0 + a21·x1 = V0 and a12·x0 + a22·x1 = V1 for the measured
            // vectors V0 and V1; det is that system's determinant.
            det = a11 * a22 - a21 * a12;

            Result[] ret = new Result[] { new Result(), new Result() };

            // A zero determinant leaves the system without a unique solution, so two Results with
            // default fields are returned.
            if (det.Abs() == 0)
                return ret;

            if (MeasurementTypeGet() == MeasurementTypeEnum.Result)
            {
                // Cramer's rule: with a11 = a22 = 1, a12 = a21 = 0 and V = (2, 3), det is 1 and
                // the vectors are 2 and 3 before any negation.
                ret[0].Vector = (a22 * extraDatamt.BalanceVector[0] - a21 * extraDatamt.BalanceVector[1]) / det;
                ret[1].Vector = (a11 * extraDatamt.BalanceVector[1] - a12 * extraDatamt.BalanceVector[0]) / det;
            }
            else if (MeasurementTypeGet() == MeasurementTypeEnum.Tunning)
            {
                // Tuning rows solve the same system with the current run's vectors.
                ret[0].Vector = (a22 * extraDatamtX.BalanceVector[0] - a21 * extraDatamtX.BalanceVector[1]) / det;
                ret[1].Vector = (a11 * extraDatamtX.BalanceVector[1] - a12 * extraDatamtX.BalanceVector[0]) / det;
            }

            if (ret[0].Vector.Abs() != 0)
            {
                // расположить на датчике со знаком "-". 
                // Расположить на датчике со знаком "+" означает изменить угол на 180 градусов в результате умножения отношения на -1
                if (lightPlace == PlaceType.Light)
                {
                    ret[0].Vector.real *= (-1.0f);
                    ret[0].Vector.imaginary *= (-1.0f);
                }
            }
            if (ret[0].Vector.Abs() != 0)
            {
                ret[0].Angle = ret[0].Vector.Angle();
                ret[0].Ratio = ret[0].Vector.Abs();
            }
            else
            {
                ret[0].Angle = 0;
                ret[0].Ratio = 1;
            }

            if (ret[1].Vector.Abs() != 0)
            {
                // расположить на датчике со знаком "-". 
                // Расположить на датчике со знаком "+" означает изменить угол на 180 градусов в результате умножения отношения на -1
                if (lightPlace == PlaceType.Light)
                {
                    ret[1].Vector.real *= (-1.0f);
                    ret[1].Vector.imaginary *= (-1.0f);
                }
            }
            if (ret[1].Vector.Abs() != 0)
            {
                ret[1].Angle = ret[1].Vector.Angle();
                ret[1].Ratio = ret[1].Vector.Abs();
            }
            else
            {
                ret[1].Angle = 0;
                ret[1].Ratio = 1;
            }

            return ret;
        }

        /// <summary>
        /// Вычисление результата для трех плоскостей.
        /// </summary>
        private Result[] ThreePlaneResult()
        {
            // Returns a new array of planesCount entries, all null.
            return new Result[this.planesCount];
        }

        /// <summary>
        /// Вычисление результата для четырех плоскостей.
        /// </summary>
        private Result[] FourPlaneResult()
        {
            return new Result[this.planesCount];

        }
        
    }
}

/*
 * Static helpers used across the application: unit scaling and rounding for display values, WPF
 * tree searches, DPI-to-pixel conversion, ListBox hit-testing that maps a point to its data item,
 * per-device-mode lookups, a fixed-size checksummed stamp appended to and read from the end of
 * files, and CSV export of interpreter and digital data. Most methods are independent and keep no
 * state; the exceptions are the shared random generator and the custom colour array, both held in
 * static fields. The Normalized and Denormalized methods read the same OptionList layout, in which
 * each PayLoad is a multiplier from that unit to the base unit.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Documents;
using Infrastructure.Calculations;

namespace Infrastructure
{
    /// <summary>
    /// Helper functions to do various stuff
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// Multiplies the value by the selected unit's PayLoad, read as a 64-bit integer, to give
        /// base units; 2.5 with a PayLoad of 1000 gives 2500.
        /// </summary>
        public static double NormalizedTime(double val, int unitidx, OptionList units)
        {
            long mpy = Convert.ToInt64(units[unitidx].PayLoad);
            return val * mpy;
        }

        public static double NormalizedMass(double val, int unitidx, OptionList units)
        {
            return NormalizedTime(val, unitidx, units);
        }

        /// <summary>
        /// Scales as NormalizedTime does, then clamps to UInt32.MaxValue, truncates to a whole
        /// number and clears the last decimal digit: 12345.7 becomes 12345 and then 12340.
        /// </summary>
        public static double LimitedNormalizedTime(double val, int unitidx, OptionList units)
        {
            long mpy = Convert.ToInt64(units[unitidx].PayLoad);
            double res = val * mpy;
            uint limit = UInt32.MaxValue;
            if (res > limit)
                res = limit;
            var limres = (uint)res;
            limres /= 10;
            limres *= 10;
            return limres;
        }

        public static double LimitedNormalizedMass(double val, int unitidx, OptionList units)
        {
            return NormalizedMass(val, unitidx, units);
        }

        /// <summary>
        /// Picks the largest unit that keeps the value at 1 or above, scanning in list order and
        /// stopping at the first unit whose quotient drops below 1. Each step divides the original
        /// value, not the previous quotient, so the list must run from small to large PayLoads.
        /// With PayLoads 1, 1000 and 1000000, a value of 2500 reaches index 1 (2.5) and stops at
        /// index 2 (0.0025), returning 2.5 with unitidx 1. Zero or a negative value stays unchanged
        /// at index 0.
        /// </summary>
        public static double DenormalizedTime(double val, out int unitidx, OptionList units)
        {
            double res = val;
            unitidx = 0;
            while (unitidx < (units.Count - 1))
            {
                long mpy = Convert.ToInt64(units[unitidx + 1].PayLoad);
                double newres = val / mpy;
                if (newres < 1)
                {
                    return res;
                }
                res = newres;
                unitidx++;
            }
            return res;
        }

        public static double DenormalizedMass(double val, out int unitidx, OptionList units)
        {
            return DenormalizedTime(val, out unitidx, units);
        }

        public static double NormalizedFrequency(double val, int unitidx, OptionList units)
        {
            long mpy = Convert.ToInt64(units[unitidx].PayLoad);
            return val * mpy;
        }

        /// <summary>
        /// Same search as DenormalizedTime, but a separate copy, so a change to one does not reach
        /// the other.
        /// </summary>
        public static double DenormalizedFrequency(double val, out int unitidx, OptionList units)
        {
            double res = val;
            unitidx = 0;
            while (unitidx < (units.Count - 1))
            {
                long mpy = Convert.ToInt64(units[unitidx + 1].PayLoad);
                double newres = val / mpy;
                if (newres < 1)
                {
                    return res;
                }
                res = newres;
                unitidx++;
            }
            return res;
        }

        /// <summary>
        /// Walks up the logical tree through FrameworkElement.Parent and compares exact runtime
        /// types, so a subclass of the requested type does not match. The search returns null at
        /// the root or at any ancestor that is not a FrameworkElement, and the starting object
        /// itself is never tested.
        /// </summary>
        public static DependencyObject FindParentByType(DependencyObject dObject, Type type)
        {
            if (dObject is FrameworkElement)
            {
                DependencyObject parent = ((FrameworkElement)dObject).Parent;
                if (parent == null) return null;
                if (parent.GetType() == type)
                {
                    return parent;
                }
                return FindParentByType(parent, type);
            }
            return null;
        }

        /// <summary>
        /// Depth-first search of the visual tree for an exact type match. Children are visited from
        /// last to first, and each is searched fully before its earlier siblings, so a match under
        /// a later child wins. The starting object is not tested.
        /// </summary>
        public static DependencyObject FindChildByType(DependencyObject dObject, Type type)
        {
            int childcount = VisualTreeHelper.GetChildrenCount(dObject);
            for (int childidx = childcount - 1; childidx >= 0; childidx--)
            {
                DependencyObject child = VisualTreeHelper.GetChild(dObject, childidx);
                if (child.GetType() == type)
                {
                    return child;
                }
                child = FindChildByType(child, type);
                if (child != null)
                    return child;
            }
            return null;
        }

        /// <summary>
        /// Deep copy made by serialising the whole object graph to memory with BinaryFormatter and
        /// reading it back; every object in the graph must be serializable or Serialize throws. The
        /// stream is rewound to position 0 before Deserialize, which would otherwise start reading
        /// at the end.
        /// </summary>
        public static object Clone(object toClone)
        {
            MemoryStream stream = new MemoryStream();
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(stream, toClone);
            stream.Flush();
            stream.Position = 0;
            return formatter.Deserialize(stream);
        }

        /// <summary>
        /// The name of the property a lambda such as () => Name reads.
        /// </summary>
        public static string GetPropertyName<T>(System.Linq.Expressions.Expression<Func<T>> property)
        {
            // The cast throws InvalidCastException when the lambda body is not a plain member
            // access, such as a method call.
            return ((System.Linq.Expressions.MemberExpression)property.Body).Member.Name;
        }

        private static readonly char[] VersionSeparators = new char[] { Helpers.VersionSeparatorChar };

        /// <summary>
        /// Compares the magnitude against UnitTresholds from largest down, and the first threshold
        /// it exceeds picks the prefix. For -2500 and "V", 2500 &gt; 1e3, so 2.5 is rounded, the
        /// sign is restored and the result is "-2.5kV". A magnitude at or below 1e-9, including
        /// zero, gives "0" plus the unit. The number is formatted in the current culture.
        /// </summary>
        public static string GetRoundedCursorValueWithUnit(double value, string mainunit)
        {
            double vsgn = (value < 0) ? -1 : 1;
            value = Math.Abs(value);
            for (int i = 0; i < UnitTresholds.Length; i++)
            {
                if (value > UnitTresholds[i])
                {
                    return String.Format("{0}{1}{2}", vsgn * RoundInUnit(value / UnitTresholds[i]), UnitPrefixes[i], mainunit);
                }
            }
            return String.Format("{0}{1}", 0.0, mainunit);
        }

        /// <summary>
        /// Above 100 no decimals are kept, above 10 one, otherwise two: 123.45 gives 123, 45.67
        /// gives 45.7 and 2.456 gives 2.46. The sign is split off first so negatives round like
        /// positives.
        /// </summary>
        public static double RoundInUnit(double value)
        {
            double vsgn = (value < 0) ? -1 : 1;
            value = Math.Abs(value);
            if (value > 100.0)
            {
                return (vsgn) * Math.Round(value, 0);
            }
            else if (value > 10.0)
                return (vsgn) * Math.Round(value, 1);

            return (vsgn) * Math.Round(value, 2);
        }

        /// <summary>
        /// One decimal above 100 in magnitude, otherwise two: 123.456 gives 123.5 and -5.678 gives
        /// -5.68.
        /// </summary>
        public static double RoundInCelsius(double value)
        {
            double vsgn = (value < 0) ? -1 : 1;
            value = Math.Abs(value);
            if (value > 100.0)
            {
                return (vsgn) * Math.Round(value, 1);
            }

            return (vsgn) * Math.Round(value, 2);
        }

        /// <summary>
        /// Returns the factor that brings the magnitude into the 1 to 1000 range and sets the
        /// matching prefix; the sign is ignored. For 0.0042 the prefix is "m" and the factor 1e+3,
        /// which gives 4.2. Boundaries are exclusive, so exactly 1000 gets the empty prefix and
        /// factor 1.
        /// </summary>
        public static double GetProperUnit(double value, out string unit)
        {
            unit = "";
            value = Math.Abs(value);
            if (value > 1e+9)
            {
                unit = "G";
                return 1e-9;
            }
            if (value > 1e+6)
            {
                unit = "M";
                return 1e-6;
            }
            if (value > 1e+3)
            {
                unit = "k";
                return 1e-3;
            }
            if (value > 1e+0)
            {
                unit = "";
                return 1e+0;
            }
            if (value > 1e-3)
            {
                unit = "m";
                return 1e+3;
            }
            if (value > 1e-6)
            {
                unit = "µ";
                return 1e+6;
            }
            if (value > 1e-9)
            {
                unit = "n";
                return 1e+9;
            }
            return value;
        }

        /// <summary>
        /// Calculate element dpi multiplier
        /// </summary>
        /// <param name="element">Element from which dpi is measured</param>
        /// <returns>Returns transformation matrix for both X and Y axis</returns>
        public static Matrix GetElementDPI2PixMatrix(UIElement element)
        {
            PresentationSource source = PresentationSource.FromVisual(element);
            if (source != null)
            {
                return source.CompositionTarget.TransformToDevice;
            }
            // An element that is not in a window has no source, so a temporary HwndSource is
            // created only to read the system transform and is disposed straight after.
            using (HwndSource tsource = new HwndSource(new HwndSourceParameters()))
            {

                return tsource.CompositionTarget.TransformToDevice;
            }

        }

        public static System.Windows.Size GetPixelSize(Matrix mx, System.Windows.Size dpi)
        {
            // Treating the size as a vector applies only the matrix scaling; with a 1.5 scale, 100
            // by 50 becomes 150 by 75.
            return (System.Windows.Size)mx.Transform((Vector)dpi);
        }

        public static System.Windows.Size GetElementPixelSize(UIElement element)
        {
            Matrix mx = GetElementDPI2PixMatrix(element);
            if (element.DesiredSize == default(Size))
            {
                // A zero desired size is taken to mean the element has not been measured, so it is
                // measured with unlimited space to get its natural size.
                element.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            }

            return GetPixelSize(mx, element.DesiredSize);
        }

        public static int GetRandomInt(int mn, int mx)
        {
            // The upper bound is exclusive, so (1, 6) returns 1 to 5; mn greater than mx throws
            // ArgumentOutOfRangeException.
            return RandomGenerator.Next(mn, mx);
        }


        public static double GetRandomDouble(double mn, double mx)
        {
            double rn = RandomGenerator.NextDouble();
            // NextDouble lies in [0, 1), so the result lies in [mn, mx); 0.25 with bounds 10 and
            // 20 gives 12.5.
            return mn + rn * (mx - mn);
        }

        public static string TimedMessage(String msg)
        {
            var dt = DateTime.Now;
            // Local time with milliseconds, for example "14:03:07.125 msg"; TimeStampedMessageLine
            // uses the same layout without milliseconds.
            return String.Format("{0:HH:mm:ss.fff} {1}", dt, msg);
        }

        /// <summary>
        /// Hit-tests the point and climbs visual parents until the generator recognises an item
        /// container. ItemFromContainer returns UnsetValue for anything that is not a container,
        /// which keeps the loop going. The container found is passed back through dataContainer.
        /// </summary>
        public static object GetObjectDataFromPoint(System.Windows.Controls.ListBox source, Point point, out UIElement dataContainer)
        {
            dataContainer = null;
            UIElement element = source.InputHitTest(point) as UIElement;
            if (element != null)
            {
                object data = DependencyProperty.UnsetValue;
                while (data == DependencyProperty.UnsetValue)
                {
                    data = source.ItemContainerGenerator.

                    ItemFromContainer(element);

                    if (data == DependencyProperty.UnsetValue)
                    {
                        element = VisualTreeHelper.
                            GetParent(element) as UIElement;
                    }

                    if (element == source)
                    {
                        // FindDataObject panel is the drag source.
                        // Return null to denote there is no data object.
                        return null;
                    }
                }

                if (data != DependencyProperty.UnsetValue)
                {
                    dataContainer = element;
                    return data;
                }
            }

            return null;
            
        }

        /// <summary>
        /// Same climb as the overload above, but it also returns null when the parents run out
        /// before a container or the ListBox is reached.
        /// </summary>
        public static object GetObjectDataFromPoint(System.Windows.Controls.ListBox source, Point point)
        {
            UIElement element = source.InputHitTest(point) as UIElement;
            if (element != null)
            {
                object data = DependencyProperty.UnsetValue;
                while (data == DependencyProperty.UnsetValue)
                {
                    if (element == null)
                    {
                        return null;
                    }
                    data = source.ItemContainerGenerator.

                    ItemFromContainer(element);

                    if (data == DependencyProperty.UnsetValue)
                    {
                        element = VisualTreeHelper.
                            GetParent(element) as UIElement;
                    }

                    if (element == source)
                    {
                        // FindDataObject panel is the drag source.
                        // Return null to denote there is no data object.
                        return null;
                    }
                }

                if (data != DependencyProperty.UnsetValue)
                {
                    return data;
                }
            }

            return null;

        }

        public static void RemoveAdorner(Visual visual, Adorner adorner)
        {
            if (adorner != null)
            {
                // A null adorner is ignored; the adorner layer is looked up from the visual on
                // every call.
                AdornerLayer.GetAdornerLayer(visual).Remove(adorner);
            }
        }

        /// <summary>
        /// Returns the name of the assembly that defines the type; if the lookup fails, the
        /// exception message goes to the console and the result is null.
        /// </summary>
        public static System.Reflection.AssemblyName RetrieveComponentAssemblyName(Type type)
        {
            System.Reflection.AssemblyName an = null;
            try
            {
                var asm = System.Reflection.Assembly.GetAssembly(type);
                an = asm.GetName();
            }
            catch (System.Reflection.ReflectionTypeLoadException ex)
            {
                Console.WriteLine(ex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return an;
        }

        public static string RetrieveAssemblyVersion(System.Reflection.AssemblyName an)
        {
            // Only Major.Minor, so version parts 3, 2, 1, 0 show as "3.2";
            // RetrieveAssemblyVersionLong gives all four parts.
            return String.Format("{0}.{1}", an.Version.Major, an.Version.Minor);
        }

        public static string RetrieveAssemblyVersionLong(System.Reflection.AssemblyName an)
        {
            return String.Format("{0}.{1}.{2}.{3}", an.Version.Major, an.Version.Minor, an.Version.Build, an.Version.Revision);
        }
        /// <summary>
        /// Wait until UI loop is called once - to update UI
        /// </summary>
        public static void WaitForUI()
        {
            // Invokes an empty action synchronously at ContextIdle priority, so the call returns
            // only after queued work of higher priority, such as layout and rendering, has run.
            // CurrentDispatcher is the calling thread's own dispatcher, so this has that effect
            // only on the UI thread.
            Dispatcher.CurrentDispatcher.Invoke(new Action(() => { }), DispatcherPriority.ContextIdle, null);
        }
        public static Stream GetEmbeddedResourceStream(string rname)
        {
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Resource names get this prefix, so "x.png" is looked up as
            // Infrastructure.Resources.x.png; a missing resource gives null.
            string resourcename = @"Infrastructure.Resources." + rname;
            return assembly.GetManifestResourceStream(resourcename);
        }

        public static string GetModeDescription(DeviceModeType dmt)
        {
            // dmtNone and unlisted values give an empty string, and unlisted values also log to
            // the console.
            switch(dmt)
            {
                case DeviceModeType.dmtNone:
                    return "";
                case DeviceModeType.dmtBasicAx2Dx16Rx1:
                    return "a2d16r1";
                case DeviceModeType.dmtBasicAx2Dx0Rx2:
                    return "a2d0r2";
                case DeviceModeType.dmtBasicAx2Dx0Rx2Pl1:
                    return "a2d0r2pl1";
                case DeviceModeType.dmtBasicAx2Dx0Rx2Pl2:
                    return "a2d0r2pl2";
                case DeviceModeType.dmtStandardAx0Dx16Rx2:
                    return "a0d16r2";
                case DeviceModeType.dmtAdvancedAx2PGx16Rx1:
                    return "a2p16r1";
                case DeviceModeType.dmtAdvancedAx2PGx8Dx8Rx1:
                    return "a2p8d8r1";
                case DeviceModeType.dmtBasicAx0Dx32Rx1:
                    return "a0d32r1";
                case DeviceModeType.dmtAdvancedAx0PGx16Dx16Rx1:
                    return "a0p16d16r1";
                case DeviceModeType.dmtAdvancedAx0PGx32Dx0Rx1:
                    return "a0p32d0r1";
                default:
                    Console.WriteLine("Helpers.GetModeDescription(ERROR_WRONG_DEVICEMODE);");
                    return "";
            }
        }
        /// <summary>
        /// Has the same cases as GetModeDescription, HasModePG and RAMMultiplier; a mode missing
        /// from any of them falls to that method's default branch.
        /// </summary>
        public static string GetFullModeDescription(DeviceModeType dmt)
        {
            switch (dmt)
            {
                case DeviceModeType.dmtNone:
                    return "";
                case DeviceModeType.dmtBasicAx2Dx16Rx1:
                    return "Analog 2ch, digital 16ch, 1xRam size, max 200MHz";
                case DeviceModeType.dmtBasicAx2Dx0Rx2:
                    return "Analog 2ch, 2xRam size, max 200MHz";
                case DeviceModeType.dmtBasicAx2Dx0Rx2Pl1:
                    return "1 plane balancing";
                case DeviceModeType.dmtBasicAx2Dx0Rx2Pl2:
                    return "2 planes balancing";
                case DeviceModeType.dmtStandardAx0Dx16Rx2:
                    return "Digital 16ch, 2xRam size, max 400MHz";
                case DeviceModeType.dmtAdvancedAx2PGx16Rx1:
                    return "PG 16ch, analog 2ch, 1xRam size,  max 200MHz";
                case DeviceModeType.dmtAdvancedAx2PGx8Dx8Rx1:
                    return "PG 8ch, analog: 2ch, digital: 8ch, 1xRam size, max 200MHz";
                case DeviceModeType.dmtBasicAx0Dx32Rx1:
                    return "Digital 32ch, 1xRam size, max 200MHz";
                case DeviceModeType.dmtAdvancedAx0PGx16Dx16Rx1:
                    return "PG 16ch, digital 16ch, 1xRam size, max 200MHz";
                case DeviceModeType.dmtAdvancedAx0PGx32Dx0Rx1:
                    return "PG 32ch, 1xRam size, max 200MHz";
                default:
                    Console.WriteLine("Helpers.GetFullModeDescription(ERROR_WRONG_DEVICEMODE);");
                    return "";
            }
        }
        /// <summary>
        /// True only for the four modes whose names contain PG; dmtNone and unlisted values give
        /// false.
        /// </summary>
        public static bool HasModePG(DeviceModeType dmt)
        {
            switch (dmt)
            {
                case DeviceModeType.dmtNone:
                    return false;
                case DeviceModeType.dmtBasicAx2Dx16Rx1:
                    return false;
                case DeviceModeType.dmtBasicAx2Dx0Rx2:
                    return false;
                case DeviceModeType.dmtBasicAx2Dx0Rx2Pl1:
                    return false;
                case DeviceModeType.dmtBasicAx2Dx0Rx2Pl2:
                    return false;
                case DeviceModeType.dmtStandardAx0Dx16Rx2:
                    return false;
                case DeviceModeType.dmtAdvancedAx2PGx16Rx1:
                    return true;
                case DeviceModeType.dmtAdvancedAx2PGx8Dx8Rx1:
                    return true;
                case DeviceModeType.dmtBasicAx0Dx32Rx1:
                    return false;
                case DeviceModeType.dmtAdvancedAx0PGx16Dx16Rx1:
                    return true;
                case DeviceModeType.dmtAdvancedAx0PGx32Dx0Rx1:
                    return true;
                default:
                    Console.WriteLine("Helpers.HasModePG(ERROR_WRONG_DEVICEMODE);");
                    return false;
            }
        }

        /// <summary>
        /// 2 for the four modes named with Rx2, and 1 for every other mode, including dmtNone and
        /// unlisted values.
        /// </summary>
        public static int RAMMultiplier(DeviceModeType dmt)
        {
            switch (dmt)
            {
                case DeviceModeType.dmtNone:
                    return 1;
                case DeviceModeType.dmtBasicAx2Dx16Rx1:
                    return 1;
                case DeviceModeType.dmtBasicAx2Dx0Rx2:
                    return 2;
                case DeviceModeType.dmtBasicAx2Dx0Rx2Pl1:
                    return 2;
                case DeviceModeType.dmtBasicAx2Dx0Rx2Pl2:
                    return 2;
                case DeviceModeType.dmtStandardAx0Dx16Rx2:
                    return 2;
                case DeviceModeType.dmtAdvancedAx2PGx16Rx1:
                    return 1;
                case DeviceModeType.dmtAdvancedAx2PGx8Dx8Rx1:
                    return 1;
                case DeviceModeType.dmtBasicAx0Dx32Rx1:
                    return 1;
                case DeviceModeType.dmtAdvancedAx0PGx16Dx16Rx1:
                    return 1;
                case DeviceModeType.dmtAdvancedAx0PGx32Dx0Rx1:
                    return 1;
                default:
                    Console.WriteLine("Helpers.RAMMultiplier(ERROR_WRONG_DEVICEMODE);");
                    return 1;
            }
        }

        public static string TimeStampedMessageLine(string msgline)
        {
            var dt = DateTime.Now;
            return String.Format("{0:HH:mm:ss} {1}", dt, msgline);
        }

        public static string XlatExtendedString(string rs)
        {
            // Turns the two-character sequences backslash-t, backslash-r and backslash-n into tab,
            // carriage return and line feed; other backslash sequences are kept.
            string ls = rs.Replace("\\t", "\t");
            ls = ls.Replace("\\r", "\r");
            ls = ls.Replace("\\n", "\n");
            return ls;
        }

        /// <summary>
        /// Converts the frequency to a period, divides it by twice the resolution factor, then
        /// inverts back. The divider ndiv is rounded to a whole step, so the result is the nearest
        /// frequency the divider can produce.
        /// </summary>
        public static double RoundAuxFrequency(double AuxOutFrequency, double AUXDividerResolutionFactor)
        {
            double pdiv = 1.0 / AuxOutFrequency;
            double ndiv = Math.Round((pdiv/AUXDividerResolutionFactor)/2.0);
            // With 3000 and a factor of 1e-6, the period 3.33e-4 divided by the factor and by 2
            // gives 166.67, which rounds to 167, so the result is 1/(2·1e-6·167) ≈ 2994.01.
            return 1/(2 * AUXDividerResolutionFactor * ndiv);
        }

        public static void DeleteFiles(string fpath, string fname)
        {
            // fname is a search pattern, so wildcards match several files; an invalid folder makes
            // GetFiles throw to the caller.
            var files = System.IO.Directory.GetFiles(fpath, fname);
            foreach(string file in files)
            {
                try
                {
                    // A file that cannot be deleted is skipped silently and the loop goes on.
                    System.IO.File.Delete(file);
                }
                catch (Exception ex)
                {
                }
            }
        }

        public static void DeleteFile(string file)
        {
            try
            {
                // Every failure is swallowed, so the caller cannot tell whether the file is gone.
                System.IO.File.Delete(file);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Shared application-wide and held by reference: SetCustomColors stores the caller's array
        /// as is, and GetCustomColors returns that same array, or null until one is set.
        /// </summary>
        static int[] GlobalCustomColors = null;
        public static int[] GetCustomColors()
        {
            return GlobalCustomColors;
        }
        public static void SetCustomColors(int[] cc)
        {
            GlobalCustomColors = cc;
        }

        /// <summary>
        /// The stamp is the last 120 bytes of the file: a 32-bit checksum, a 32-bit byte length,
        /// then 112 bytes of UTF-8 text padded with zeros. The checksum is the plain sum of all 112
        /// bytes, so the padding does not change it. An empty string is returned when the sums
        /// differ, the length exceeds 112, the file is shorter than 120 bytes or any other error
        /// occurs.
        /// </summary>
        public static string ReadOwnFileStamp(string fname)
        {
            string result = "";
            try
            {
                const int STAMP_LEN = 120;
                using (Stream fs = File.OpenRead(fname))
                {
                    fs.Seek(-STAMP_LEN, SeekOrigin.End);
                    // read 120 bytes at the end of file
                    BinaryReader br = new BinaryReader(fs);
                    Int32 csum = br.ReadInt32();
                    Int32 slen = br.ReadInt32();
                    const int CKDEC = 8;
                    byte[] tbuf = br.ReadBytes(STAMP_LEN - CKDEC);

                    // calculate simple checksum
                    int cksum = 0;
                    for (int k = 0; k < (STAMP_LEN - CKDEC); k++)
                    {
                        cksum += tbuf[k];
                    }
                    // compare checksums
                    if (cksum != csum) return "";
                    if (slen > (STAMP_LEN-CKDEC)) return "";
                    result = System.Text.Encoding.UTF8.GetString(tbuf, 0, slen);
                    br.Close();
                }
            }
            catch (Exception ex)
            {
                result = "";
            }
            return result;
        }

        public static bool WriteOwnFileStamp(string fname, string stmp)
        {
            bool result = false;
            try
            {
                const int STAMP_LEN = 120;
                // Each call appends a new block at the end of the file, and ReadOwnFileStamp looks
                // only at the last block, so a later stamp hides earlier ones. BinaryWriter's
                // little-endian Int32 layout matches what BinaryReader reads back.
                Stream fs = File.OpenWrite(fname);
                fs.Seek(0, SeekOrigin.End);
                BinaryWriter br = new BinaryWriter(fs);
                const int CKDEC = 8;
                byte[] tbuf = System.Text.Encoding.UTF8.GetBytes(stmp);

                int cksum = 0;
                int slen = tbuf.Length;
                for (int k = 0; k < slen; k++)
                {
                    cksum += tbuf[k];
                }

                br.Write(cksum);
                br.Write(slen);
                br.Write(tbuf);
                // Zero padding makes the block end at exactly 120 bytes; text of 112 bytes or more
                // gets no padding.
                for (int k = slen; k < (STAMP_LEN - CKDEC); k++)
                {
                    br.Write((byte)0);
                }
                br.Close();
                result = true;
            }
            catch (Exception ex)
            {
            }
            // True only when every write and the close succeeded; any exception leaves it false.
            return result;
        }

        static public string GetFullNamespace(Type tp)
        {
            return tp.Namespace;
        }

        /// <summary>
        /// Cuts the namespace at its first dot, so "Infrastructure.Events" gives "Infrastructure";
        /// a namespace without a dot is returned whole.
        /// </summary>
        static public string GetNamespace(Type tp)
        {
            string nspace = tp.Namespace;
            int idx = nspace.IndexOf('.');
            if (idx > 0)
            {
                nspace = nspace.Substring(0, idx);
            }
            return nspace;
        }

        /// <summary>
        /// fmt receives the root namespace of ob's type as {0} and the full mode description as
        /// {1}.
        /// </summary>
        public static string GenFileStamp(string fmt, object ob, DeviceModeType dmt)
        {
            Type idtype = ob.GetType();
            return String.Format(fmt, GetNamespace(idtype), GetFullModeDescription(dmt));
        }

        /// <summary>
        /// Writes one file per interpreter, named by inserting "-" and the interpreter name before
        /// ".csv" or ".txt", in either case. If fName contains neither, ipos is -1 and Insert
        /// throws outside the try. Time is the sample index divided by the sampling rate.
        /// </summary>
        public static void WriteInterpreters(string fName, string sep, IEnumerable<Interfaces.IInterpreter> interpreters, Measure measure)
        {
            int ipos = fName.IndexOf(".csv", StringComparison.OrdinalIgnoreCase);
            if (ipos == -1)
            {
                ipos = fName.IndexOf(".txt", StringComparison.OrdinalIgnoreCase);
            }

            double timer_pe = 1.0 / measure.SamplingRate;

            string hdr = Resources.Strings.FileOutputHeaderX;
            string unitstr = "s";

            hdr = String.Format(hdr, unitstr);

            foreach (Interfaces.IInterpreter interp in interpreters)
            {
                string fn = fName.Insert(ipos, String.Format("-{0}", interp.Name));
                try
                {
                    using (Stream s = File.Create(fn))
                    using (StreamWriter sw = new StreamWriter(s))
                    {
                        sw.WriteLine("{0}{1}{2}", hdr, sep, interp.Format);
                        for (int k = 0; k < interp.Length; k++)
                        {
                            // Invariant culture with ten decimals keeps the decimal point a dot;
                            // sample index 5 at 1 MHz is written as 0.0000050000.
                            sw.Write(String.Format(System.Globalization.CultureInfo.InvariantCulture.NumberFormat, "{0:0.0000000000}", interp.GetDataIndex(k) * timer_pe));
                            sw.WriteLine("{0}{1}", sep, interp.FormattedItemValue(k));
                        }
                    }
                }
                catch (Exception e)
                {
                    // The low 16 bits of the HRESULT hold the Win32 error code, and 0x20 and 0x21
                    // are the sharing and lock violations raised when another process holds the
                    // file. A failure on one interpreter shows a message and the loop moves on to
                    // the next.
                    long lHResult = Marshal.GetHRForException(e) & ((1 << 16) - 1);

                    if (lHResult == 0x21 || lHResult == 0x20)
                    {
                        MessageBox.Show(String.Format(Resources.Strings.FileOutputLockException, fn, "another", "process"));
                    }
                    else
                    {
                        MessageBox.Show(String.Format(Resources.Strings.FileOutputSaveException, fn));
                    }
                }
            }
        }

        /// <summary>
        /// Writes one CSV named with "-digital" inserted before the extension. The header is the
        /// time caption followed by each channel name, and each row holds a time and one 0 or 1
        /// column per channel.
        /// </summary>
        public static void WriteDigitalCsv(string fName, string sep, Measure measure, IEnumerable<Tuple<string, int>> data)
        {
            int ipos = fName.IndexOf(".csv", StringComparison.OrdinalIgnoreCase);
            if (ipos == -1)
            {
                ipos = fName.IndexOf(".txt", StringComparison.OrdinalIgnoreCase);
            }

            string fn = fName.Insert(ipos, "-digital");

            string hdr = Resources.Strings.FileOutputHeaderX;
            string unitstr = "s";

            hdr = String.Format(hdr, unitstr);
            double timer_pe = 1.0 / measure.SamplingRate;

            try
            {
                using (Stream s = File.Create(fn))
                using (StreamWriter sw = new StreamWriter(s))
                {
                    sw.Write(hdr);

                    foreach (var tuple in data)
                    {
                        String chname = tuple.Item1;
                        sw.Write("{0}{1}", sep, chname);
                    }
                    sw.WriteLine();

                    // Buffers are written one after another, and the time column restarts at zero
                    // for each buffer because it uses the sample index n within that buffer.
                    for (int k = 0; k < measure.DigitalBuffer.Count; k++)
                    {
                        var dbuf = measure.GetDigitalDataBuffer(k);
                        for (int n = 0; n < dbuf.Length; n++)
                        {
                            sw.Write(String.Format(System.Globalization.CultureInfo.InvariantCulture.NumberFormat, "{0:0.0000000000}", n * timer_pe));
                            foreach (var tuple in data)
                            {
                                int j = dbuf[n];
                                int m = tuple.Item2;
                                // Item2 is a bit mask, and a channel shows 1 when any of its bits
                                // is set: sample 0b0101 gives 1 for mask 4 and 0 for mask 2.
                                sw.Write(String.Format(System.Globalization.CultureInfo.InvariantCulture.NumberFormat, "{0}{1}", sep, ((j & m) == 0) ? 0 : 1));
                            }
                            sw.WriteLine();
                        }
                    }
                }
            }
            catch (IOException e)
            {
                // Only IOException is caught here, so other exceptions reach the caller; the lock
                // and sharing codes are told apart as in WriteInterpreters.
                long lHResult = Marshal.GetHRForException(e) & ((1 << 16) - 1);

                if (lHResult == 0x21 || lHResult == 0x20)
                {
                    MessageBox.Show(String.Format(Resources.Strings.FileOutputLockException, fn, "another", "process"));
                }
                else
                {
                    MessageBox.Show(String.Format(Resources.Strings.FileOutputSaveException, fn));
                }
            }

        }

        /// <summary>
        /// Parallel to UnitPrefixes by index and ordered from largest to smallest, which
        /// GetRoundedCursorValueWithUnit relies on to take the first threshold exceeded.
        /// </summary>
        private static readonly double[] UnitTresholds = new[] { 1e9, 1e6, 1e3, 1.0, 1e-3, 1e-6, 1e-9 };
        private static readonly string[] UnitPrefixes = new[] { "G", "M", "k", "", "m", "µ", "n" };

        private static readonly string[] VibroMeasureDescriptions1P = new string[]
        { 
            Resources.Strings.VibroName1P0B, 
            Resources.Strings.VibroName1P0A, 
            Resources.Strings.VibroName1P1B, 
            Resources.Strings.VibroName1P1A, 
            Resources.Strings.VibroName1P2B, 
            Resources.Strings.VibroName1P2A, 
            Resources.Strings.VibroName1P3B, 
            Resources.Strings.VibroName1P3A
        };

        private static readonly string[] VibroMeasureDescriptions2P = new string[]
        { 
            Resources.Strings.VibroName2P0B, 
            Resources.Strings.VibroName2P0A, 
            Resources.Strings.VibroName2P1B, 
            Resources.Strings.VibroName2P1A, 
            Resources.Strings.VibroName2P2B, 
            Resources.Strings.VibroName2P2A, 
            Resources.Strings.VibroName2P3B, 
            Resources.Strings.VibroName2P3A, 
            Resources.Strings.VibroName2P4B, 
            Resources.Strings.VibroName2P4A 
        };

        public const char VersionSeparatorChar = '.';

        /// <summary>
        /// Same value as the local STAMP_LEN constants in ReadOwnFileStamp and WriteOwnFileStamp,
        /// which do not refer to this constant, so changing it alone does not change the stamp
        /// size.
        /// </summary>
        public const int FileStampLength = 120;

        /// <summary>
        /// One generator shared by GetRandomInt and GetRandomDouble, seeded from the millisecond
        /// part of the clock when the type is initialised.
        /// </summary>
        private static readonly Random RandomGenerator = new Random(DateTime.Now.Millisecond);
    }
}

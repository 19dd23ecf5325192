/*
 * Enum helpers that read an optional CustomDoubleEnum attribute from the enum member to supply a
 * numeric value and display text. When the attribute is absent, they fall back to the integer
 * value or the member name.
 */
using System;
using Infrastructure.ExternalHelpers.Attributes;
using System.Reflection;

namespace Infrastructure.ExternalHelpers
{
    public static class EnumExtensions
    {
        public static int Idx(this Enum e)
        {
            return (Convert.ToInt32(e));
        }

        public static double Value(this Enum rc)
        {
            FieldInfo fi = rc.GetType().GetField(rc.ToString());
            CustomDoubleEnumAttribute[] dea = (CustomDoubleEnumAttribute[])fi.GetCustomAttributes(typeof(CustomDoubleEnumAttribute), false);
            // Without exactly one attribute, the enum's integer value is returned, widened to
            // double.
            if (dea.Length != 1)
                return Convert.ToInt32(rc);

            return dea[0].Value;
        }

        public static string Display(this Enum rc)
        {
            FieldInfo fi = rc.GetType().GetField(rc.ToString());
            CustomDoubleEnumAttribute[] dea = (CustomDoubleEnumAttribute[])fi.GetCustomAttributes(typeof(CustomDoubleEnumAttribute), false);
            // Without exactly one attribute, the member name is used.
            if (dea.Length != 1)
                return rc.ToString();

            return dea[0].Display;
        }
    }
}

using System;

namespace Infrastructure.ExternalHelpers.Attributes
{
    /// <summary>
    /// Display text and numeric value of an enum member, read by EnumExtensions.Display and Value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class CustomDoubleEnumAttribute : Attribute
    {
        public CustomDoubleEnumAttribute(string display, double value)
        {
            Display = display;
            Value = value;
        }

        public string Display { get; private set; }

        public double Value { get; private set; }
    }
}

/*
 * Marks a field with one string, read back through Value; AttributeUsage limits it to fields, at
 * most once each.
 */
using System;

namespace Infrastructure.DaqService.Attributes
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class ConfigCompatibilityAttribute : Attribute
    {
        private readonly string value;
        public ConfigCompatibilityAttribute(string value)
        {
            this.value = value;
        }

        public string Value
        {
            get { return value; }
        }
    }
}

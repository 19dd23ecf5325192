/*
 * Maps a configuration string back to the RamSize member whose ConfigCompatibility attribute value
 * equals it exactly.
 */
using System;
using System.Linq;
using Infrastructure.DaqService.Attributes;
using Infrastructure.DaqService.Models;
using System.Reflection;

namespace Infrastructure.DaqService.Extensions
{
    public static class ModelExt
    {
        public static RamSize GetByConfigValue(string value)
        {
            // Single throws when no member, or more than one member, carries the value.
            return (RamSize) Enum.Parse(typeof (RamSize), typeof (RamSize)
                .GetFields()
                .Where(f => f.HasAttr<ConfigCompatibilityAttribute>() && f.GetAttr<ConfigCompatibilityAttribute>().Value == value)
                .Select(f => f.Name)
                .Single());
        }
    }
}

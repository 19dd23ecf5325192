/*
 * Declares a class attribute holding one fixed text prefix, read back through Prefix.
 */
using System;
using Infrastructure.DaqService.Models;
using Microsoft.Practices.Unity.InterceptionExtension;

namespace Infrastructure.DaqService.Attributes
{
    /// <summary>
    /// Only one prefix per class, and subclasses report their base class's prefix.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class ProxyPrefixAttribute : Attribute
    {
        private readonly string prefix;

        public ProxyPrefixAttribute(string prefix)
        {
            this.prefix = prefix;
        }

        public string Prefix
        {
            get { return prefix; }
        }
    }
}

using System;
using Infrastructure.DaqService.Models;
using Microsoft.Practices.Unity.InterceptionExtension;

namespace Infrastructure.DaqService.Attributes
{
    /// <summary>
    /// simple note over any method, which may require differeent access levels
    /// to succeds
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public class AccessCheckAttribute : Attribute
    {
        public AccessCheckAttribute(AccessLevel al)
        {
            AccessLevel = al;
        }

        public AccessLevel AccessLevel { get; set; }
    }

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

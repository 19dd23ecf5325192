/*
 * Attribute that tags methods or properties with a required AccessLevel; several can be stacked on
 * one member, and overriding members inherit them.
 */
using System;
using Infrastructure.DaqService.Models;

namespace Infrastructure.DaqService.Attributes
{
    [AttributeUsage(AttributeTargets.Method|AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public class AccessCheckAttribute : Attribute
    {
        /// <summary>
        /// Set only by the constructor and read back through the getter-only property.
        /// </summary>
        private readonly AccessLevel accessLevel;

        public AccessCheckAttribute(AccessLevel accessLevel)
        {
            this.accessLevel = accessLevel;
        }

        public AccessLevel AccessLevel
        {
            get { return accessLevel; }
        }
    }
}

using System;

namespace Infrastructure.DaqService.Attributes
{
    /// <summary>
    /// Marks a property setter whose change is to be announced through PropertyChanged.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class NotifyAttribute : Attribute
    {
    }
}

using System;
using System.Linq;
using System.Reflection;

namespace Infrastructure.DaqService.Extensions
{
    public static class MemberInfoExt
    {
        /// <summary>
        /// True when the member, or the property of a get_/set_ accessor, carries the attribute.
        /// </summary>
        public static bool HasAttr<T>(this MemberInfo member) where T : Attribute
        {
            return member.GetAttr<T>() != null;
        }

        /// <summary>
        /// The first attribute of type T on the member; for a property accessor (get_X, set_X)
        /// without one, the first on property X. Null when there is none.
        /// </summary>
        public static T GetAttr<T>(this MemberInfo member) where T : Attribute
        {
            var attribute = Attribute.GetCustomAttributes(member, typeof(T), true).OfType<T>().FirstOrDefault();
            var method = member as MethodBase;
            if (attribute == null && method != null && method.IsSpecialName && method.DeclaringType != null)
            {
                var property = method.DeclaringType
                    .GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                    .FirstOrDefault(p => p.GetAccessors(true).Any(a => a.MethodHandle == method.MethodHandle));
                if (property != null)
                {
                    attribute = Attribute.GetCustomAttributes(property, typeof(T), true).OfType<T>().FirstOrDefault();
                }
            }
            return attribute;
        }
    }
}

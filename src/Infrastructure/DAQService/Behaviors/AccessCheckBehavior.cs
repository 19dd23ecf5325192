/*
 * Checks access before each intercepted call in a Unity interception pipeline. When the shared
 * AccessPolicy is not forced and the called method carries AccessCheckAttribute, the logged-in
 * user must exist, be active and have an access level at least the attribute's; otherwise
 * UnauthorizedAccessException is thrown and the call never reaches the next behavior or target.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Infrastructure.DaqService.Attributes;
using Infrastructure.DaqService.Extensions;
using Infrastructure.DaqService.Interfaces;
using Infrastructure.DaqService.Interfaces.Services;
using Infrastructure.Resources;
using Microsoft.Practices.Unity.InterceptionExtension;

namespace Infrastructure.DaqService.Behaviors {

    public class AccessCheckBehavior : IInterceptionBehavior
    {
        private readonly AccessPolicy fAccess;
        private readonly ILoginService lUser;

        public AccessCheckBehavior(AccessPolicy fAccess, ILoginService lUser)
        {
            this.fAccess = fAccess;
            this.lUser = lUser;
        }

        public IMethodReturn Invoke(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext)
        {
            var hasAttribute = input.MethodBase.HasAttr<AccessCheckAttribute>();

            // Force skips the check for every method, marked or not.
            if (!fAccess.Force && hasAttribute)
            {
                var attribute = input.MethodBase.GetAttr<AccessCheckAttribute>();

                // The null test comes first, so AccessLevel and IsActive are read only when a user
                // is logged in.
                if (lUser.User == null || lUser.User.AccessLevel < attribute.AccessLevel || !lUser.User.IsActive)
                {
                    throw new UnauthorizedAccessException(Strings.DAQServiceInsufficientAccessLevel);    
                }
            }
            return getNext()(input, getNext);
        }

        public IEnumerable<Type> GetRequiredInterfaces()
        {
            // Proxies built with this behavior must also implement ICredentialsAware.
            return new[] { typeof(ICredentialsAware) };
        }

        public bool WillExecute
        {
            get { return true; }
        }
    }
}

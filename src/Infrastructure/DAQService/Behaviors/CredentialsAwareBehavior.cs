/*
 * A Unity interception behavior that answers ICredentialsAware's four access checks itself, from
 * the AccessPolicy flags and the logged-in user, without calling the target. Every other call
 * passes down the pipeline. Each check is matched both by its method name and by its property
 * getter name, which is get_ plus the name.
 */
using System;
using System.Collections.Generic;
using Infrastructure.DaqService.Interfaces;
using Infrastructure.DaqService.Interfaces.Services;
using Infrastructure.DaqService.Models;
using Microsoft.Practices.Unity.InterceptionExtension;

namespace Infrastructure.DaqService.Behaviors
{
    public class CredentialsAwareBehavior : IInterceptionBehavior
    {
        private readonly AccessPolicy fAccess;
        private readonly ILoginService lUser;

        public CredentialsAwareBehavior(AccessPolicy fAccess, ILoginService lUser)
        {
            this.fAccess = fAccess;
            this.lUser = lUser;
        }

        public IMethodReturn Invoke(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext)
        {
            var obj = input.Target as ICredentialsAware;
            // Starts as false, so any check whose condition fails returns false.
            IMethodReturn mr = input.CreateMethodReturn(false);
            switch (input.MethodBase.Name)
            {
                case "HasReadAccess":
                case "get_HasReadAccess":
                    // HasFlag tests that every bit of the flag is set in the user's level. With no
                    // User, only Force or HardwareUnlocked grants access.
                    if (fAccess.Force || fAccess.HardwareUnlocked || (lUser.User != null && lUser.User.AccessLevel.HasFlag(AccessLevel.Read)))
                    {
                        mr = input.CreateMethodReturn(true);
                    }
                    break;
                case "HasReadWriteAccess":
                case "get_HasReadWriteAccess":
                    if (fAccess.Force || fAccess.HardwareUnlocked || (lUser.User != null && lUser.User.AccessLevel.HasFlag(AccessLevel.ReadWrite)))
                    {
                        mr = input.CreateMethodReturn(true);
                    }
                    break;
                case "HasAdminAccess":
                case "get_HasAdminAccess":
                    // Here Force grants admin only while HardwareUnlocked is false, and
                    // HardwareUnlocked alone never grants it.
                    if ((fAccess.Force && !fAccess.HardwareUnlocked) || (lUser.User != null && lUser.User.AccessLevel.HasFlag(AccessLevel.Admin)))
                    {
                        mr = input.CreateMethodReturn(true);
                    }
                    break;
                case "IsLogged":
                case "get_IsLogged":
                    if (fAccess.Force || fAccess.HardwareUnlocked || lUser.User != null)
                    {
                        mr = input.CreateMethodReturn(true);
                    }
                    break;
                default:
                    // Only unmatched members reach the next behavior and the target.
                    mr = getNext()(input, getNext);
                    break;
            }
            return mr;
        }

        public IEnumerable<Type> GetRequiredInterfaces()
        {
            // Makes the proxy implement ICredentialsAware, so its members are routed through
            // Invoke.
            return new[] { typeof(ICredentialsAware) };
        }

        public Boolean WillExecute
        {
            get { return true; }
        }
    }
}

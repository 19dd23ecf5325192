// Stand-in for Unity's interception extension (Microsoft.Practices.Unity.Interception.dll,
// namespace Microsoft.Practices.Unity.InterceptionExtension), written from this program's callers:
// the behaviour pipeline interfaces that its interception behaviours implement and call.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Microsoft.Practices.Unity.InterceptionExtension
{
    /// <summary>
    /// One step of the interception pipeline around a call.
    /// </summary>
    public interface IInterceptionBehavior
    {
        /// <summary>
        /// Handles the call: answers it itself, or hands it on with getNext()(input, getNext).
        /// </summary>
        IMethodReturn Invoke(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext);

        /// <summary>
        /// Interfaces the intercepted proxy must implement for this behaviour.
        /// </summary>
        IEnumerable<Type> GetRequiredInterfaces();

        bool WillExecute { get; }
    }

    /// <summary>
    /// The intercepted call: the target object and the member called.
    /// </summary>
    public interface IMethodInvocation
    {
        object Target { get; }

        MethodBase MethodBase { get; }

        IMethodReturn CreateMethodReturn(object returnValue);
    }

    /// <summary>
    /// The outcome of an intercepted call.
    /// </summary>
    public interface IMethodReturn
    {
        object ReturnValue { get; set; }
    }

    /// <summary>
    /// Invokes the next behaviour of the pipeline (the last one calls the target).
    /// </summary>
    public delegate IMethodReturn InvokeInterceptionBehaviorDelegate(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext);

    /// <summary>
    /// Gives the next behaviour of the pipeline.
    /// </summary>
    public delegate InvokeInterceptionBehaviorDelegate GetNextInterceptionBehaviorDelegate();
}

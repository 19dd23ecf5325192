using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Infrastructure.DaqService.Attributes;
using Infrastructure.DaqService.Interfaces;
using Infrastructure.DaqService.Interfaces.Repositories;
using Infrastructure.Resources;
using Serialize.Linq.Extensions;

namespace Infrastructure.DaqService.ProxyRepositories
{
    /// <summary>
    /// Repository over the DAQ service. Each call goes to the service operation named by the
    /// ProxyPrefix of the derived class and the repository member ({Prefix}All, {Prefix}FindBy, ...),
    /// with the session token first and a predicate sent as an expression node.
    /// </summary>
    public abstract class ProxyRepository<T> : IRepository<T> where T : class
    {
        private readonly string prefix;

        protected ProxyRepository()
        {
            prefix = ((ProxyPrefixAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ProxyPrefixAttribute), true)).Prefix;
        }

        /// <summary>
        /// The service the calls go to.
        /// </summary>
        public IWcfService Service { get; set; }

        /// <summary>
        /// Session token given by IWcfService.GetToken.
        /// </summary>
        public string Token { get; set; }

        public IEnumerable<T> All()
        {
            return (IEnumerable<T>)Call("All");
        }

        public T FindBy(Expression<Func<T, bool>> expression)
        {
            return (T)Call("FindBy", expression.ToExpressionNode());
        }

        public IEnumerable<T> FilterBy(Expression<Func<T, bool>> expression)
        {
            return (IEnumerable<T>)Call("FilterBy", expression.ToExpressionNode());
        }

        public T GetById(int id)
        {
            return (T)Call("GetById", id);
        }

        public void Add(T entity)
        {
            Call("Add", entity);
        }

        public void Update(T entity)
        {
            Call("Update", entity);
        }

        /// <summary>
        /// Calls {Prefix}{operation}(Token, arguments...) on the service; what the service throws
        /// is thrown on here.
        /// </summary>
        protected object Call(string operation, params object[] arguments)
        {
            var method = typeof(IWcfService).GetMethod(prefix + operation);
            if (method == null || Service == null)
            {
                throw new InvalidOperationException(Strings.DAQServiceWcfProxyInvalidTargetExceptionMsg);
            }
            try
            {
                return method.Invoke(Service, new object[] { Token }.Concat(arguments).ToArray());
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}

// Stand-in for Serialize.Linq (Serialize.Linq.dll, namespace Serialize.Linq.Nodes), written from
// this program's callers: an expression tree as a tree of data-contract nodes that can cross the
// wire, and turned back into an expression on the other side.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;

namespace Serialize.Linq.Nodes
{
    /// <summary>
    /// One node of a serialized expression tree.
    /// </summary>
    [DataContract]
    public class ExpressionNode
    {
        private const BindingFlags AllMembers = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        [DataMember]
        public ExpressionType NodeType { get; set; }

        /// <summary>
        /// Assembly-qualified name of the expression's type.
        /// </summary>
        [DataMember]
        public string Type { get; set; }

        /// <summary>
        /// Parameter, member or method name (null for an operator without a method).
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Assembly-qualified name of the type declaring the member or method.
        /// </summary>
        [DataMember]
        public string DeclaringType { get; set; }

        /// <summary>
        /// Parameter types of the method, which pick its overload.
        /// </summary>
        [DataMember]
        public string[] ParameterTypes { get; set; }

        /// <summary>
        /// Value of a constant node.
        /// </summary>
        [DataMember]
        public object Value { get; set; }

        /// <summary>
        /// Lambda: body, then parameters. Binary: left, right. Unary: operand. Member access and call:
        /// instance (null when static), then the call arguments.
        /// </summary>
        [DataMember]
        public ExpressionNode[] Nodes { get; set; }

        private Expression ToExpression()
        {
            return ToExpression(new Dictionary<string, ParameterExpression>());
        }

        public Expression<Func<TEntity, bool>> ToBooleanExpression<TEntity>()
        {
            return (Expression<Func<TEntity, bool>>)ToExpression();
        }

        private Expression ToExpression(IDictionary<string, ParameterExpression> parameters)
        {
            var type = System.Type.GetType(Type, true);
            switch (NodeType)
            {
                case ExpressionType.Lambda:
                    var declared = Nodes.Skip(1).Select(n => Expression.Parameter(System.Type.GetType(n.Type, true), n.Name)).ToArray();
                    foreach (var p in declared)
                    {
                        parameters[p.Name] = p;
                    }
                    return Expression.Lambda(type, Nodes[0].ToExpression(parameters), declared);
                case ExpressionType.Parameter:
                    return parameters[Name];
                case ExpressionType.Constant:
                    return Expression.Constant(Value, type);
                case ExpressionType.MemberAccess:
                    var member = System.Type.GetType(DeclaringType, true).GetMember(Name, AllMembers).First();
                    return Expression.MakeMemberAccess(Operand(0, parameters), member);
                case ExpressionType.Call:
                    var arguments = Nodes.Skip(1).Select(n => n.ToExpression(parameters));
                    return Expression.Call(Operand(0, parameters), Method(), arguments);
                default:
                    if (Nodes.Length == 2)
                    {
                        return Expression.MakeBinary(NodeType, Operand(0, parameters), Operand(1, parameters), false, Method());
                    }
                    return Expression.MakeUnary(NodeType, Operand(0, parameters), type, Method());
            }
        }

        private Expression Operand(int index, IDictionary<string, ParameterExpression> parameters)
        {
            return Nodes[index] == null ? null : Nodes[index].ToExpression(parameters);
        }

        private MethodInfo Method()
        {
            if (Name == null)
            {
                return null;
            }
            var types = ParameterTypes.Select(t => System.Type.GetType(t, true)).ToArray();
            return System.Type.GetType(DeclaringType, true).GetMethod(Name, AllMembers, null, types, null);
        }
    }
}

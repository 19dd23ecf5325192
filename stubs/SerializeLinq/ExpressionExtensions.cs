// Stand-in for Serialize.Linq (Serialize.Linq.dll, namespace Serialize.Linq.Extensions), written
// from this program's callers: turns an expression tree into its serializable node tree. Parts that
// use none of the lambda's parameters (captured variables, constants, calls on them) are evaluated
// here and sent as constants, so the nodes carry values and no reference to the caller's closure.
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Serialize.Linq.Nodes;

namespace Serialize.Linq.Extensions
{
    public static class ExpressionExtensions
    {
        public static ExpressionNode ToExpressionNode(this Expression expression)
        {
            if (expression == null)
            {
                return null;
            }
            var node = new ExpressionNode { NodeType = expression.NodeType, Type = expression.Type.AssemblyQualifiedName };

            var lambda = expression as LambdaExpression;
            if (lambda != null)
            {
                node.Nodes = new[] { lambda.Body.ToExpressionNode() }.Concat(lambda.Parameters.Select(p => p.ToExpressionNode())).ToArray();
                return node;
            }
            var parameter = expression as ParameterExpression;
            if (parameter != null)
            {
                node.Name = parameter.Name;
                return node;
            }
            if (!ParameterFinder.Uses(expression))
            {
                var constant = expression as ConstantExpression;
                node.NodeType = ExpressionType.Constant;
                node.Value = constant != null ? constant.Value : Expression.Lambda(expression).Compile().DynamicInvoke();
                return node;
            }

            var binary = expression as BinaryExpression;
            if (binary != null)
            {
                node.Nodes = new[] { binary.Left.ToExpressionNode(), binary.Right.ToExpressionNode() };
                SetMethod(node, binary.Method);
                return node;
            }
            var unary = expression as UnaryExpression;
            if (unary != null)
            {
                node.Nodes = new[] { unary.Operand.ToExpressionNode() };
                SetMethod(node, unary.Method);
                return node;
            }
            var member = expression as MemberExpression;
            if (member != null)
            {
                node.Nodes = new[] { member.Expression.ToExpressionNode() };
                node.Name = member.Member.Name;
                node.DeclaringType = member.Member.DeclaringType.AssemblyQualifiedName;
                return node;
            }
            var call = expression as MethodCallExpression;
            if (call != null)
            {
                node.Nodes = new[] { call.Object.ToExpressionNode() }.Concat(call.Arguments.Select(a => a.ToExpressionNode())).ToArray();
                SetMethod(node, call.Method);
                return node;
            }
            // Any other node kind, such as conditional, new or array creation, is refused by this
            // stub, whereas Serialize.Linq has node types for those expressions.
            throw new NotSupportedException(expression.NodeType.ToString());
        }

        private static void SetMethod(ExpressionNode node, MethodInfo method)
        {
            if (method != null)
            {
                node.Name = method.Name;
                node.DeclaringType = method.DeclaringType.AssemblyQualifiedName;
                node.ParameterTypes = method.GetParameters().Select(p => p.ParameterType.AssemblyQualifiedName).ToArray();
            }
        }

        /// <summary>
        /// Tells whether an expression uses any lambda parameter.
        /// </summary>
        private sealed class ParameterFinder : ExpressionVisitor
        {
            private bool found;

            public static bool Uses(Expression expression)
            {
                var finder = new ParameterFinder();
                finder.Visit(expression);
                return finder.found;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                found = true;
                return node;
            }
        }
    }
}

/*
 * Rewrites member-access expressions onto a new root, with the set flag choosing between two
 * modes. In replace mode, entered by ReplaceParameters, a member read directly on a parameter
 * becomes the same-named property on parent, deeper chains are rebuilt over that, and parameters
 * are swapped for replacement when it is set. Outside replace mode members are left unchanged, and
 * a visited parameter is recorded as the replacement. Set parent through TakeParameter or
 * SetParent before calling ReplaceParameters.
 */
using System.Linq.Expressions;

namespace Galvetix.Base.Utils
{
    public class ParameterRebinder : ExpressionVisitor
    {
        /// <summary>
        /// This parameter is substituted for every parameter met in replace mode. It stays null
        /// until it is recorded or assigned.
        /// </summary>
        public ParameterExpression replacement;
        bool set = false;
        /// <summary>
        /// This is the expression that a member access on the parameter is rebuilt over.
        /// </summary>
        Expression parent;

        public Expression ReplaceParameters(Expression exp)
        {
            set = true;
            // Replace mode stays on after this call until TakeParameter or SetParent switches it
            // off.
            return Visit(exp);
        }

        protected override Expression VisitParameter(ParameterExpression p)
        {
            if (!set)
            {
                replacement = p;
            }
            else
            {
                if (replacement != null)
                    p = replacement;                
            }

            return base.VisitParameter(p);
        }

        public void TakeParameter(MemberExpression node)
        {
            set = false;
            // For the member access o.Customer, parent becomes o.
            parent = node.Expression;
            this.Visit(node);
        }

        public void SetParent(Expression parent)
        {
            set = false;
            this.parent = parent;
        }

        protected override Expression VisitMember(MemberExpression node)
        {
            if (!set)
                return node;

            // With parent set to o.Customer, x.Address.City is rebuilt as o.Customer.Address.City:
            // the inner x.Address maps onto parent, and City is added on top. Expression.Property
            // accepts properties only, so a field in the chain throws ArgumentException.
            if (node.Expression.NodeType ==  ExpressionType.Parameter)
                return Expression.Property(parent, node.Member.Name);

            var expression = Visit(node.Expression);

            return Expression.Property(expression, node.Member.Name);
        }
    }
}

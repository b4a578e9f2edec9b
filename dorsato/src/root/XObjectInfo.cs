/*
 * Gets a property's name from a lambda such as () => Name, in the same way as
 * XObjectNotifier.GetPropertyName, without deriving from it. It returns null for a null expression
 * or a body that is not a member access.
 */
using dorsato.root;
using System;

namespace dorsato.root
{
    public static class XObjectInfo
    {
        public static string GetPropertyName<TProperty>(System.Linq.Expressions.Expression<Func<TProperty>> property)
        {
            if (property == null)
                return null;

            var memberExpression = property.Body as System.Linq.Expressions.MemberExpression;
            if (memberExpression == null || memberExpression.Member == null)
                return null;

            return memberExpression.Member.Name;
        }
    }

}

/*
 * Raises PropertyChanged with a name taken from a lambda, so a property is named through code
 * instead of a string.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using Xamarin.Forms;

namespace DorveLor.Core.Models.Base
{
    public abstract class ExtendedBindableObject : BindableObject
    {
        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var name = GetMemberInfo(property).Name;
            OnPropertyChanged(name);
        }

        private MemberInfo GetMemberInfo(Expression expression)
        {
            MemberExpression operand;
            LambdaExpression lambdaExpression = (LambdaExpression)expression;
            // A Convert node wraps the member when the lambda's type differs from the member's
            // type, as in () => (object)Count. A body that is not a member access throws
            // InvalidCastException.
            if (lambdaExpression.Body is UnaryExpression)
            {
                UnaryExpression body = (UnaryExpression)lambdaExpression.Body;
                operand = (MemberExpression)body.Operand;
            }
            else
            {
                operand = (MemberExpression)lambdaExpression.Body;
            }
            return operand.Member;
        }
    }
}

/*
 * Lets bindable objects raise a change notification by naming a property through a lambda instead
 * of a string.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using Xamarin.Forms;

namespace Torretec.Common.Validations.Base
{
    /// <inheritdoc />
    public abstract class ExtendedBindableObject : BindableObject
    {
        /// <inheritdoc />
        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var name = GetMemberInfo(property).Name;
            OnPropertyChanged(name);
        }

        /// <summary>
        /// Accepts a lambda whose body is a member access, or one wrapped in a conversion, such as
        /// a value-type property boxed to object; any other body makes a cast throw. For example,
        /// () =&gt; IsValid yields the IsValid member.
        /// </summary>
        private MemberInfo GetMemberInfo(Expression expression)
        {
            MemberExpression operand;
            LambdaExpression lambdaExpression = (LambdaExpression)expression;

            if (lambdaExpression.Body is UnaryExpression)
            {
                UnaryExpression unaryExpression = (UnaryExpression)lambdaExpression.Body;
                operand = (MemberExpression)unaryExpression.Operand;
            }
            else
            {
                operand = (MemberExpression)lambdaExpression.Body;
            }

            return operand.Member;
        }
    }
}

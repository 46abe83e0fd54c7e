using MvvmHelpers;
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace DravaRo.Client.Helpers
{
    /// <summary>
    /// Observable base that can raise a change notification from a property selector instead of a
    /// name string.
    /// </summary>
    public abstract class ExtendedObservableObject : ObservableObject
    {
        /// <summary>
        /// Invokes property changed on the provided property
        /// </summary>
        /// <typeparam name="T">The type of the property</typeparam>
        /// <param name="property">The property</param>
        /// <remarks>Example raise property changed: RaisePropertyChanged(()=> SelectedOrder);</remarks>
        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var name = GetMemberInfo(property).Name;
            OnPropertyChanged(name);
        }

        /// <summary>
        /// Gets the information about a member described in a selector expression.
        /// </summary>
        /// <param name="expression"></param>
        /// <returns>Information about a member.</returns>
        private MemberInfo GetMemberInfo(Expression expression)
        {
            MemberExpression memberExpression;
            var lambdaExpression = (LambdaExpression)expression;
            // A value type property boxed to object appears as a Convert node, so the member is
            // taken from its operand.
            if (lambdaExpression.Body is UnaryExpression uExpression)
            {
                memberExpression = (MemberExpression)uExpression.Operand;
            }
            else
            {
                // Anything but a plain or converted member access fails here with an
                // InvalidCastException.
                memberExpression = (MemberExpression)lambdaExpression.Body;
            }

            return memberExpression.Member;
        }
    }
}

/*
 * Turns a lambda that reads a property, such as () => Email, into that property's name and raises
 * PropertyChanged for it.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using Xamarin.Forms;

namespace ralnelia.ViewModels.Base
{
    /// <summary>
    /// A BindableObject that can raise PropertyChanged from a property expression, e.g.
    /// RaisePropertyChanged(() => Email).
    /// </summary>
    public abstract class ExtendedBindableObject : BindableObject
    {
        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(GetMemberName(property));
        }

        private static string GetMemberName<T>(Expression<Func<T>> property)
        {
            // Only a direct property read passes; a field, method call or constant throws
            // ArgumentException before any event is raised.
            if (property.Body is MemberExpression member && member.Member is PropertyInfo)
            {
                return member.Member.Name;
            }
            throw new ArgumentException("The expression must name a property.", nameof(property));
        }
    }
}

/*
 * Watches one property of a source raising PropertyChanged; the property is named by a lambda,
 * also through a cast (vm => ((IViewModel)vm).Done). DoOnce runs its action at the next change
 * of that property and then stops listening.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace MVVM.Observer
{
    public class PropertyChangedSubscriber<TSource, TProperty> where TSource : class, INotifyPropertyChanged
    {
        private readonly TSource source;
        private readonly string propertyName;

        public PropertyChangedSubscriber(TSource source, Expression<Func<TSource, TProperty>> property)
        {
            this.source = source;

            Expression body = property.Body;
            while (body is UnaryExpression)
            {
                body = ((UnaryExpression)body).Operand;
            }
            MemberExpression member = body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression must name a property.", "property");
            }
            this.propertyName = member.Member.Name;
        }

        public void DoOnce(Action<TSource> action)
        {
            PropertyChangedEventHandler handler = null;
            handler = (sender, e) =>
            {
                if (e.PropertyName != propertyName)
                {
                    return;
                }
                source.PropertyChanged -= handler;
                action(source);
            };
            source.PropertyChanged += handler;
        }
    }
}

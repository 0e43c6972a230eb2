/*
 * Extension that starts watching one property of any class raising PropertyChanged, with the
 * property picked by a lambda. It works by building a PropertyChangedSubscriber from the source
 * and expression.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace MVVM.Observer
{
    public static class ObservablePropertyChanged
    {
        public static PropertyChangedSubscriber<TSource, TProperty> OnChanged<TSource, TProperty>(this TSource source, Expression<Func<TSource, TProperty>> property) where TSource : class, INotifyPropertyChanged
        {
            return new PropertyChangedSubscriber<TSource, TProperty>(source, property);
        }
    }
}

using System.Windows;

namespace HibernatingRhinos.Profiler.Client.Infrastructure
{
    //Used to bind values in a collection as a property of the collection
    public class ValueHolder : Freezable
    {
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof (object), typeof (ValueHolder), new PropertyMetadata(null));

        protected override Freezable CreateInstanceCore()
        {
            return new ValueHolder();
        }
    }
}

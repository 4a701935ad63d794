/*
 * A ViewCell that adds a bindable ParentContext property holding any object. When the value
 * changes, the callback assigns a non-null new value back to the same property; null values are
 * not written back.
 */
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Controls
{
    public class ContextViewCell : ViewCell
    {
        public static readonly BindableProperty ParentContextProperty = BindableProperty.Create(
            "ParentContext",
            typeof(object),
            typeof(ContextViewCell),
            null,
            BindingMode.OneWay,
            null,
            OnParentContextPropertyChanged);

        public object ParentContext
        {
            get { return GetValue(ParentContextProperty); }
            set { SetValue(ParentContextProperty, value); }
        }

        private static void OnParentContextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue != oldValue && newValue != null)
                ((ContextViewCell)bindable).ParentContext = newValue;
        }
    }
}

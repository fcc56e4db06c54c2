/*
 * Wraps one string in a Freezable. Value is registered as an attached property but is read and
 * written through the instance wrapper.
 */
using System.Windows;

namespace RalvaRel.ALVATRO_DependencyProperties
{
    public class ValueHolder : Freezable
    {
        #region Value DependencyProperty

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.RegisterAttached(
                "Value", typeof(string), typeof(ValueHolder),
                new PropertyMetadata(OnValuePropertyChanged));

        public string Value
        {
            get
            {
                return (string)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Stores the string form of the new value back through the Value wrapper, or null when the
        /// new value is null.
        /// </summary>
        private static void OnValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as ValueHolder).Value = args.NewValue?.ToString();
        }

        #endregion

        /// <summary>
        /// Freezable requires this override; WPF calls it when making copies, and it returns a
        /// fresh, empty holder.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new ValueHolder();
        }
    }
}

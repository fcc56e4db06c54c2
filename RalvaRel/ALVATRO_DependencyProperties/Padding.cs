/*
 * Mirrors the margin helpers for a Control's Padding: four attached double properties, one per
 * side, each replacing a single component of the current Thickness. The Set methods write Padding
 * directly. Values that arrive through the property system go to the changed callbacks, which
 * copy, edit and reassign the Thickness. Only Control instances are affected; an element with its
 * own Padding that is not a Control, such as Border, is ignored on both paths.
 */
using System.Windows;
using System.Windows.Controls;

namespace RalvaRel.ALVATRO_DependencyProperties
{
    public class Padding
    {
        public static readonly DependencyProperty LeftProperty =
            DependencyProperty.RegisterAttached(
                "Left", typeof(double), typeof(Padding), new PropertyMetadata(OnLeftPropertyChanged));

        /// <summary>
        /// Skips anything that is not a Control, then rebuilds Padding with the new left value.
        /// Example: padding (2,2,2,2) with value 6 becomes (6,2,2,2). The attached value is not
        /// stored, so the callback does not run from here.
        /// </summary>
        public static void SetLeft(UIElement element, double value)
        {
            if (element is Control control)
            {
                Thickness padding = control.Padding;
                control.Padding = new Thickness(value, padding.Top, padding.Right, padding.Bottom);
            }
        }

        public static double GetLeft(UIElement element)
        {
            return 0.0;
        }

        /// <summary>
        /// Applies only the left side when the value is set through the property system, for
        /// instance by a style. A failed cast or assignment is swallowed and the padding stays
        /// unchanged.
        /// </summary>
        private static void OnLeftPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is Control control)
            {
                try
                {
                    // Editing a copy of the struct and reassigning it is needed, because Left
                    // cannot be set in place on the value that the Padding property returns.
                    Thickness padding = control.Padding;
                    padding.Left = (double)args.NewValue;
                    control.Padding = padding;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Same scheme for the top side; the other three padding components are carried over.
        /// </summary>
        public static readonly DependencyProperty TopProperty =
            DependencyProperty.RegisterAttached(
                "Top", typeof(double), typeof(Padding), new PropertyMetadata(OnTopPropertyChanged));

        public static void SetTop(UIElement element, double value)
        {
            if (element is Control control)
            {
                Thickness padding = control.Padding;
                control.Padding = new Thickness(padding.Left, value, padding.Right, padding.Bottom);
            }
        }

        public static double GetTop(UIElement element)
        {
            return 0.0;
        }

        private static void OnTopPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is Control control)
            {
                try
                {
                    Thickness padding = control.Padding;
                    padding.Top = (double)args.NewValue;
                    control.Padding = padding;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Same scheme for the right side; the other three padding components are carried over.
        /// </summary>
        public static readonly DependencyProperty RightProperty =
            DependencyProperty.RegisterAttached(
                "Right", typeof(double), typeof(Padding), new PropertyMetadata(OnRightPropertyChanged));

        public static void SetRight(UIElement element, double value)
        {
            if (element is Control control)
            {
                Thickness padding = control.Padding;
                control.Padding = new Thickness(padding.Left, padding.Top, value, padding.Bottom);
            }
        }

        public static double GetRight(UIElement element)
        {
            return 0.0;
        }

        private static void OnRightPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is Control control)
            {
                try
                {
                    Thickness padding = control.Padding;
                    padding.Right = (double)args.NewValue;
                    control.Padding = padding;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Same scheme for the bottom side; the other three padding components are carried over.
        /// </summary>
        public static readonly DependencyProperty BottomProperty =
            DependencyProperty.RegisterAttached(
                "Bottom", typeof(double), typeof(Padding), new PropertyMetadata(OnBottomPropertyChanged));

        public static void SetBottom(UIElement element, double value)
        {
            if (element is Control control)
            {
                Thickness padding = control.Padding;
                control.Padding = new Thickness(padding.Left, padding.Top, padding.Right, value);
            }
        }

        public static double GetBottom(UIElement element)
        {
            return 0.0;
        }

        private static void OnBottomPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is Control control)
            {
                try
                {
                    Thickness padding = control.Padding;
                    padding.Bottom = (double)args.NewValue;
                    control.Padding = padding;
                }
                catch
                {
                }
            }
        }
    }
}

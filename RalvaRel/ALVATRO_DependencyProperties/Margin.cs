/*
 * Lets each side of a FrameworkElement's Margin be set on its own, through the attached double
 * properties Left, Top, Right and Bottom, without restating the other three sides. The margin can
 * be reached in two ways. The static Set methods rebuild the Thickness at once. Values assigned
 * through the property system, such as by a style setter or a binding, arrive in the matching
 * changed callback, which copies the current margin, replaces one side and writes it back. Each
 * path touches only its own side, so several sides can be set in any order with the same result.
 */
using System.Windows;

namespace RalvaRel.ALVATRO_DependencyProperties
{
    public class Margin
    {
        /// <summary>
        /// Registered with Margin as owner and double as value type. Its callback runs only when
        /// the stored attached value changes, so assigning the same number twice does not rewrite
        /// the margin.
        /// </summary>
        public static readonly DependencyProperty LeftProperty =
            DependencyProperty.RegisterAttached(
                "Left", typeof(double), typeof(Margin), new PropertyMetadata(OnLeftPropertyChanged));

        /// <summary>
        /// Writes straight to Margin and never stores the attached value, so OnLeftPropertyChanged
        /// is not raised by this path. Elements that are not a FrameworkElement are left untouched.
        /// Example: a margin of (4,8,4,8) with value 10 becomes (10,8,4,8).
        /// </summary>
        public static void SetLeft(UIElement element, double value)
        {
            if (element is FrameworkElement frameworkElement)
            {
                Thickness margin = frameworkElement.Margin;
                frameworkElement.Margin = new Thickness(value, margin.Top, margin.Right, margin.Bottom);
            }
        }

        public static double GetLeft(UIElement element)
        {
            return 0.0;
        }

        /// <summary>
        /// Handles values set through the property system and applies only the left side. Any
        /// exception from the cast or the assignment is swallowed, and the margin stays as it was.
        /// </summary>
        private static void OnLeftPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is FrameworkElement frameworkElement)
            {
                try
                {
                    // Thickness is a struct, so the margin is read as a copy, edited and assigned
                    // back; without the final assignment the element would not change.
                    Thickness padding = frameworkElement.Margin;
                    padding.Left = (double)args.NewValue;
                    frameworkElement.Margin = padding;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Same scheme as Left, applied to the top side; SetTop and OnTopPropertyChanged keep Left,
        /// Right and Bottom as they are.
        /// </summary>
        public static readonly DependencyProperty TopProperty =
            DependencyProperty.RegisterAttached(
                "Top", typeof(double), typeof(Margin), new PropertyMetadata(OnTopPropertyChanged));

        public static void SetTop(UIElement element, double value)
        {
            if (element is FrameworkElement frameworkElement)
            {
                Thickness margin = frameworkElement.Margin;
                frameworkElement.Margin = new Thickness(margin.Left, value, margin.Right, margin.Bottom);
            }
        }

        public static double GetTop(UIElement element)
        {
            return 0.0;
        }

        private static void OnTopPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is FrameworkElement frameworkElement)
            {
                try
                {
                    Thickness padding = frameworkElement.Margin;
                    padding.Top = (double)args.NewValue;
                    frameworkElement.Margin = padding;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Same scheme for the right side, keeping the other three components of the current
        /// margin.
        /// </summary>
        public static readonly DependencyProperty RightProperty =
            DependencyProperty.RegisterAttached(
                "Right", typeof(double), typeof(Margin), new PropertyMetadata(OnRightPropertyChanged));

        public static void SetRight(UIElement element, double value)
        {
            if (element is FrameworkElement frameworkElement)
            {
                Thickness margin = frameworkElement.Margin;
                frameworkElement.Margin = new Thickness(margin.Left, margin.Top, value, margin.Bottom);
            }
        }

        public static double GetRight(UIElement element)
        {
            return 0.0;
        }

        private static void OnRightPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is FrameworkElement frameworkElement)
            {
                try
                {
                    Thickness padding = frameworkElement.Margin;
                    padding.Right = (double)args.NewValue;
                    frameworkElement.Margin = padding;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Same scheme for the bottom side, keeping the other three components of the current
        /// margin.
        /// </summary>
        public static readonly DependencyProperty BottomProperty =
            DependencyProperty.RegisterAttached(
                "Bottom", typeof(double), typeof(Margin), new PropertyMetadata(OnBottomPropertyChanged));

        public static void SetBottom(UIElement element, double value)
        {
            if (element is FrameworkElement frameworkElement)
            {
                Thickness margin = frameworkElement.Margin;
                frameworkElement.Margin = new Thickness(margin.Left, margin.Top, margin.Right, value);
            }
        }

        public static double GetBottom(UIElement element)
        {
            return 0.0;
        }

        private static void OnBottomPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is FrameworkElement frameworkElement)
            {
                try
                {
                    Thickness padding = frameworkElement.Margin;
                    padding.Bottom = (double)args.NewValue;
                    frameworkElement.Margin = padding;
                }
                catch
                {
                }
            }
        }
    }
}

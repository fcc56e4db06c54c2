/*
 * Static WPF helpers: a depth-first search of the logical tree by Uid, moving focus to the nearest
 * focusable ancestor, measuring the widest of several strings, and constant boolean properties.
 */
namespace RalvaRel.UiUtils {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public static class UIHelper {
#region Dependency Objects
        public static UIElement GetByUid(DependencyObject rootElement, string uid) {
            // Pre-order search, where each child is tested before its descendants and the first
            // match in tree order is returned; null when nothing matches.
            foreach (UIElement element in LogicalTreeHelper.GetChildren(rootElement).OfType<UIElement>()) {
                if (element.Uid == uid)
                    return element;

                UIElement resultChildren = GetByUid(element, uid);
                if (resultChildren != null)
                    return resultChildren;
            }

            return null;
        }
#endregion Dependency Objects

#region Controls
        public static void SetFocusToParent(Control control) {
            FrameworkElement parent = (FrameworkElement)control.Parent;
            // Walks up through Parent until it finds a focusable element or runs out; if none is
            // found, null is passed to SetFocusedElement.
            while (parent != null && parent != null && parent.Focusable == false)
                parent = (FrameworkElement)parent.Parent;
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(control), parent);
        }
#endregion Controls

#region Sizing && Positioning (Window)
        /// <summary>
        /// Takes the widest measured width at normal style and weight and adds the offset. For
        /// example, widths 40 and 55 with offset 10 give 65; null or empty input gives 0, without
        /// the offset.
        /// </summary>
        public static double GetRequiredWidth(this IEnumerable<string> values, FontFamily fontFamily, int fontSize, int offset = 0) {
            if (values == null || values.Count() == 0) return 0;

            return values.Max((value) =>
                new FormattedText(value, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface(fontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                    fontSize, Brushes.Black, new NumberSubstitution(), TextFormattingMode.Ideal).Width
                ) + offset;
        }
#endregion Sizing && Positioning (Window)


#region False/True methods
        public static bool False {
            get { return false; }
        }

        public static bool True {
            get { return true; }
        }
#endregion
    }
}

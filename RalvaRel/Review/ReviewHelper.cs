/*
 * Moves keyboard focus to the first visible TextBox, CheckBox, ComboBox or DatePicker inside a
 * ReviewField, walking the visual tree depth first; a flag passed by reference stops the walk at
 * every level once focus is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RalvaRel.Review
{
    static class ReviewHelper
    {
        public static void FocusFirstReviewField(ItemsControl control)
        {
            bool focusSet = false;
            EnumerateVisualTreeItemsControl(control, ref focusSet);
        }

        /// <summary>
        /// insideReviewField turns true below a ReviewField and stays true for that subtree, so
        /// input controls outside any ReviewField are never focused.
        /// </summary>
        private static void EnumerateVisualTreeItemsControl(DependencyObject fe, ref bool focusSet, bool insideReviewField = false)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(fe); i++)
            {
                if (focusSet)
                    break;

                DependencyObject child = VisualTreeHelper.GetChild(fe, i);
                if (child != null)
                {
                    if (child is ReviewField)
                        EnumerateVisualTreeItemsControl(child, ref focusSet, true);
                    else
                    {
                        if (insideReviewField && (child as FrameworkElement).Visibility == Visibility.Visible)
                        {
                            if (child is TextBox || child is CheckBox || child is System.Windows.Controls.ComboBox || child is DatePicker)
                            {
                                Keyboard.Focus(child as IInputElement);
                                focusSet = true;
                                break;
                            }
                        }

                        // A child that did not take focus, including one that is not visible, is
                        // still searched for focusable descendants.
                        if (!focusSet)
                            EnumerateVisualTreeItemsControl(child, ref focusSet, insideReviewField);
                    }
                }
            }
        }
    }
}

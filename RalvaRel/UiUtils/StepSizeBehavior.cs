namespace RalvaRel.UiUtils {
    using System;
    using System.Diagnostics;
    using System.Windows.Controls;
    using Microsoft.Xaml.Behaviors;

    /// <summary>
    /// After every scroll change, the vertical offset is snapped to a multiple of StepSize px.
    /// </summary>
    public class StepSizeBehavior : Behavior<ScrollViewer> {
        /// <summary>
        /// Px amount the scroll bar should increment/decrement by. Must be greater than 0.
        /// </summary>
        public int StepSize { get; set; } = 62;

        protected override void OnAttached() {
            AssociatedObject.ScrollChanged += AssociatedObject_ScrollChanged;
            base.OnAttached();
        }

        protected override void OnDetaching() {
            AssociatedObject.ScrollChanged -= AssociatedObject_ScrollChanged;
            base.OnDetaching();
        }

        /// <summary>
        /// Raises the exception when the stepsize is no a valid modular of the associatedobject height
        /// </summary>
        [Conditional("DEBUG")]
        private void CheckHeightModulesStepSize() {
            if (AssociatedObject.Height % this.StepSize > 0) {
                throw new ArgumentException("StepSize should be set to a value by which the height can be divised without a remainder.");
            }
        }

        private void AssociatedObject_ScrollChanged(object sender, ScrollChangedEventArgs e) {
            ScrollViewer scrollViewer = (ScrollViewer)sender;

            // Math.Round uses banker's rounding. 100/62≈1.61 gives 124, 90/62≈1.45 gives 62, and
            // 93/62=1.5 rounds to even, giving 124.
            double newOffset = Math.Round(scrollViewer.VerticalOffset / this.StepSize, 0) * this.StepSize;

            // A snapped offset at or past the end, or an offset already at the end, goes to the
            // bottom instead, so the last partial row stays reachable.
            if (newOffset >= scrollViewer.ScrollableHeight || scrollViewer.VerticalOffset >= scrollViewer.ScrollableHeight) {
                scrollViewer.ScrollToBottom();
            } else {
                // Scrolling raises ScrollChanged again, but an offset that is already a multiple
                // of the step size rounds to itself, so the loop settles.
                scrollViewer.ScrollToVerticalOffset(newOffset);
            }
        }
    }
}

using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Utilities.UserInterface
{
    /// <summary>
    /// A see-through copy of an element that follows the mouse while the element is dragged (the
    /// drag ghost). It is drawn in the adorner layer of the element it is added to.
    /// </summary>
    public class UserControlAdorner : Adorner
    {
        private readonly Rectangle m_Ghost;
        private readonly Point m_Offset;
        private Point m_Position;

        /// <summary>
        /// A ghost at half opacity, held at the point where the element was grabbed.
        /// </summary>
        public UserControlAdorner(UIElement element, Point grabPoint) : this(element, 0.5, 1)
        {
            m_Offset = grabPoint;
        }

        /// <summary>
        /// A ghost at the given opacity and scale, held at its top left corner.
        /// </summary>
        public UserControlAdorner(UIElement element, double opacity, double scale) : base(element)
        {
            IsHitTestVisible = false;
            m_Ghost = new Rectangle
            {
                Width = element.RenderSize.Width * scale,
                Height = element.RenderSize.Height * scale,
                Fill = new VisualBrush(element) { Opacity = opacity }
            };
            AddVisualChild(m_Ghost);
        }

        /// <summary>
        /// Moves the ghost to the mouse position, given relative to the adorned element.
        /// </summary>
        public void UpdatePosition(Point position)
        {
            m_Position = position;
            (VisualTreeHelper.GetParent(this) as AdornerLayer)?.Update(AdornedElement);
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index)
        {
            return m_Ghost;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            m_Ghost.Measure(constraint);
            return m_Ghost.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            m_Ghost.Arrange(new Rect(m_Ghost.DesiredSize));
            return finalSize;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            var result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(m_Position.X - m_Offset.X, m_Position.Y - m_Offset.Y));
            return result;
        }
    }
}

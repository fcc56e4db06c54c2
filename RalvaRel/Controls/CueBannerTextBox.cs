using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RalvaRel.Controls
{
    /// <summary>
    /// A text box that shows a grey hint (the cue banner) while it is empty.
    /// </summary>
    public class CueBannerTextBox : TextBox
    {
        public static readonly DependencyProperty CueBannerProperty =
            DependencyProperty.Register(nameof(CueBanner), typeof(string), typeof(CueBannerTextBox),
                new PropertyMetadata(string.Empty, (d, e) => ((CueBannerTextBox)d).UpdateCueBanner()));

        /// <summary>
        /// The background the box has without the hint; taken when the hint is first shown.
        /// </summary>
        private Brush m_Background;
        private bool m_CueBannerShown;

        public CueBannerTextBox()
        {
            TextChanged += (sender, e) => UpdateCueBanner();
            Loaded += (sender, e) => UpdateCueBanner();
        }

        public string CueBanner
        {
            get { return (string)GetValue(CueBannerProperty); }
            set { SetValue(CueBannerProperty, value); }
        }

        /// <summary>
        /// The hint is painted as the background, at the left and, in a box of several lines, at
        /// the top.
        /// </summary>
        private void UpdateCueBanner()
        {
            bool show = string.IsNullOrEmpty(Text) && !string.IsNullOrEmpty(CueBanner);
            if (show)
            {
                if (!m_CueBannerShown)
                {
                    m_Background = Background;
                }

                var hint = new TextBlock
                {
                    Text = CueBanner,
                    Foreground = Brushes.Gray,
                    FontFamily = FontFamily,
                    FontSize = FontSize,
                    Margin = new Thickness(Padding.Left + 2, Padding.Top + 1, 0, 0)
                };
                Background = new VisualBrush(hint)
                {
                    AlignmentX = AlignmentX.Left,
                    AlignmentY = AcceptsReturn ? AlignmentY.Top : AlignmentY.Center,
                    Stretch = Stretch.None
                };
                m_CueBannerShown = true;
            }
            else if (m_CueBannerShown)
            {
                Background = m_Background;
                m_CueBannerShown = false;
            }
        }
    }
}

using log4net;
using System.Windows;

namespace Onboarding
{
    /// <summary>
    /// Interaction logic for OnboardingDialog.xaml
    /// </summary>
    public partial class OnboardingDialog : Window
    {
        public OnboardingDialog()
        {
            InitializeComponent();
        }

        #region Events...

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Calculate the DPIX scale
            double xScale = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice.M11;

            // Scale the window size to take different DPIs into account.
            if (xScale != 1)
            {
                double old_width = Width;
                double old_height = Height;
                // Keeps a 2 pixel frame fixed and divides only the rest by the scale. For example,
                // 1000 wide at a scale of 1.5 becomes 998 / 1.5 + 2, about 667.3.
                Width = (Width - 2) / xScale + 2;
                Height = (Height - 2) / xScale + 2;
                // Moves the window by half the size it lost so it stays centred where
                // WindowStartupLocation put it.
                Top += (old_height - Height) / 2;
                Left += (old_width - Width) / 2;
            }
        }

        #endregion
    }
}

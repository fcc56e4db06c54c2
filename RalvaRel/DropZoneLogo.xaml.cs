using System.Windows;
using System.Windows.Controls;

namespace RalvaRel
{
    /// <summary>
    /// What the centre of a drop zone shows.
    /// </summary>
    public enum LogoVisibilty
    {
        /// <summary>
        /// Nothing: the zone lists tiles.
        /// </summary>
        Disabled,

        /// <summary>
        /// An arrow down: the zone is empty and waits for a drop.
        /// </summary>
        Arrow,

        /// <summary>
        /// A plus: what is dragged over the empty zone may be dropped there.
        /// </summary>
        Plus
    }

    /// <summary>
    /// The arrow or plus in the centre of an empty drop zone.
    /// </summary>
    public partial class DropZoneLogo : UserControl
    {
        public DropZoneLogo()
        {
            InitializeComponent();
        }

        public void SetCenterLogoVisibility(LogoVisibilty visibility)
        {
            Arrow.Visibility = visibility == LogoVisibilty.Arrow ? Visibility.Visible : Visibility.Collapsed;
            Plus.Visibility = visibility == LogoVisibilty.Plus ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}

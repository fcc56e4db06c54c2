using System.Windows;
using System.Windows.Controls;

namespace RalvaRel
{
	/// <summary>
	/// Interaction logic for DiskEntityLabelNew.xaml
	/// </summary>
	public partial class DiskEntityLabelNew : UserControl
	{
		/// <summary>
		/// A blank label control; its XAML holds only an empty Grid.
		/// </summary>
		public DiskEntityLabelNew()
		{
			InitializeComponent();
		}
	}
}

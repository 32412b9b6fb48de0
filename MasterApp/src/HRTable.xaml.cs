/*
 * Sizes and colours the XAML element hr as a horizontal rule, with the margin applied equally
 * above and below it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MasterApp
{
	//brings horizontal lines in survey table
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HRTable : ContentView
	{
		public HRTable(int height, Color color, int margin = 5)
		{
			InitializeComponent();
			hr.HeightRequest = height;
			hr.BackgroundColor = color;
			hr.Margin = new Thickness(0, margin);
		}
	}
}

#pragma warning disable 1591

namespace pribeNor.Views.Engineer.AllChargePoints
{
	[global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("Views\\Engineer\\AllChargePoints\\AllChargePointsTerminal.xaml")]
	public partial class AllChargePointsTerminal : global::Microsoft.Maui.Controls.ContentPage
	{
	}
}

#pragma warning restore 1591

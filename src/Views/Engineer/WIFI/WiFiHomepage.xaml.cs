/*
 * Page that shows its XAML-defined layout with no code-behind logic.
 */
namespace pribeNor.Views.Engineer.WIFI;

public partial class WiFiHomepage : ContentPage
{
	public WiFiHomepage()
	{
		InitializeComponent();
	}
}

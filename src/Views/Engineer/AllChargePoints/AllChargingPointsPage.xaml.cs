/*
 * Lists active charge points as tappable rows and opens a terminal page for the tapped one. Each
 * time the page appears, OnAppearing shows the loading overlay, clears the rows and starts
 * GetAllChargePoints, which fetches devices through the shared HTTPService and adds one gray name
 * row per matching device. Tapping a row pushes an AllChargePointsTerminal page for that device.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using pribeNor.Services.HTTP;

namespace pribeNor.Views.Engineer.AllChargePoints;

public partial class AllChargingPointsPage : ContentPage
{
    private readonly HTTPService httpService = new HTTPService();

    public AllChargingPointsPage()
    {
        InitializeComponent();
        
    }
    protected override void OnAppearing()
    {
        base.OnAppearing();
        LoadingOverlay.IsVisible = true;
        // Clearing here stops a second visit from adding the same rows again below the old ones.
        DeviceStackLayout.Children.Clear();
        // The call is not awaited, so the page finishes appearing while the fetch runs.
        GetAllChargePoints();
      
    }
    public async void GetAllChargePoints()
    {
        try
        { 
            var Devices = await httpService.GetAllActiveDevices();
            LoadingOverlay.IsVisible = false;
            DeviceStackLayout.Spacing = 10;
            foreach (var devices in Devices)
            {
                // Only active devices are shown, and any device named exactly "Gateway" is left
                // out.
                if (devices.Active == true && devices.Name != "Gateway")
                {
                    
                    var stackLayout = new HorizontalStackLayout
                    {
                        Padding = new Thickness(0, 5),
                        Spacing = 10,
                        BackgroundColor = Colors.Gray,
                        Margin = new Thickness(0, 0, 0, 10),
                        GestureRecognizers = {
                            new TapGestureRecognizer
                            {
                                // Each foreach pass has its own devices variable, so every row's
                                // tap passes its own device.
                                Command = new Command(() => OnDeviceRowClicked(devices))
                            }
                        }
                    };

                    // Add a label to the stack layout
                    stackLayout.Children.Add(new Label
                    {
                        Text = devices.Name,
                        TextColor = Colors.White,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Padding = new Thickness(5),
                        LineBreakMode = LineBreakMode.WordWrap,
                        MaxLines = 2
                    });
                    DeviceStackLayout.Children.Add(stackLayout);


                }


            }

        }
        catch (Exception error)
        {
            // Any exception from the fetch or from building rows ends here, and rows added before
            // it stay on screen.
            await DisplayAlert("Error!", "Could not load the charge points!\nTry again later!", "OK");
            return;
        }
    }
    async void OnDeviceRowClicked(DeviceInfo Device)
    {
       
        await Navigation.PushAsync(new AllChargePointsTerminal(Device));

    }







}

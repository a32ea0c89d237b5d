using pribeNor.Models;
using pribeNor.Services.HTTP;

namespace pribeNor.Views.User;

/// <summary>
/// Code-behind for HomePage.
/// </summary>
public partial class HomePage : ContentPage
{
    // List<DeviceInfo> to be displayed. Filled in LoadDevices
    List<DeviceInfo> DeviceList;
    // Token Source for updateTimer
    CancellationTokenSource UpdateTimerCancellationToken = new CancellationTokenSource();

    /// <summary>
    /// Constructor for HomePage.
    /// </summary>
    public HomePage()
    {
        try
        {
            // This must run before DeviceStackLayout is used below, because the named elements are
            // created here.
            InitializeComponent();
            // Set color of navbar and navbartext (probably not the way it was meant to be used)
            ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Colors.Green;
            ((NavigationPage)Application.Current.MainPage).BarTextColor = Colors.White;
            // Clear the viewlist
            DeviceStackLayout.Children.Clear();

            // Try to update the viewlist
            try
            {
                // The returned task is discarded. UpdateDevices handles its own failures in its
                // own catch.
                _ = UpdateDevices(UpdateTimerCancellationToken.Token);
            }
            catch { }
        }
        catch (Exception en)
        {
        }
    }

    /// <summary>
    /// Method is run every time the page appears. Tries to update the viewlist
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Try to update the view
        try
        {
            // Each call starts a separate polling loop on the current token. Every loop started
            // since the last OnDisappearing stops when that token is cancelled.
            _ = UpdateDevices(UpdateTimerCancellationToken.Token);
        }
        catch { }
    }

    /// <summary>
    /// Method is run when we navigate to this page.
    /// Tries to update the viewlist
    /// </summary>
    /// <param name="args"></param>
    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        // Try to update the viewlist
        try
        {
            // This runs alongside OnAppearing, so a navigation to the page can start a second loop
            // on the same token.
            _ = UpdateDevices(UpdateTimerCancellationToken.Token);
        }
        catch { }
    }

    /// <summary>
    /// Protected method that is run when we navigate away from this page.
    /// Stops the updates, the next appearing starts them again.
    /// </summary>
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Cancel first so that running loops leave Task.Delay, then replace the source. If the old
        // source were kept, the next loop would load once and then exit, because its delay would
        // throw at once.
        UpdateTimerCancellationToken.Cancel();
        UpdateTimerCancellationToken = new CancellationTokenSource();
    }

    /// <summary>
    /// Method that tries to load our devices and update the viewlist.
    /// </summary>
    private async void LoadDevices()
    {
        // Top level try to make sure that this method doesn't break
        try
        {
            // Create an HTTPService object
            HTTPService service = new HTTPService();
            // Get the list of CustomerDevices from Gateway
            List<DeviceInfo>? devices = await service.GetCustomerDevices();

            // A full rebuild is triggered when a device has a name not in DeviceList, or when the
            // two lists differ in count.
            bool update = false;

            // If the user logs out, remove all devices
            if (DeviceList != null && !UserModel.IsAuthenticated)
            {
                // Setting DeviceList to null makes the next pass take the rebuild path.
                DeviceStackLayout.Children.Clear();
                DeviceList = null;
            }

            // Check if there has been any change in chargers
            if (devices != null)
            {
                // Names are matched in one direction only: new against old. A removed device is
                // caught by the count check instead.
                foreach (DeviceInfo device in devices)
                {
                    // Set to true if we have found a name identical to device.Name
                    bool hasFoundName = false;
                    // If our old DeviceList is null, we need to recreate the viewlist
                    if (DeviceList == null)
                    {
                        // With no previous list, everything is rebuilt, so the remaining devices
                        // need not be checked.
                        update = true;
                        break;
                    }

                    // Loop through our previous DeviceList to find identical names
                    foreach (DeviceInfo device2 in DeviceList)
                    {
                        // Rows are matched by Name alone with an exact, case-sensitive comparison.
                        // Two devices with the same name count as one match.
                        if (device2.Name == device.Name)
                        {
                            hasFoundName = true;
                            break;
                        }
                    }

                    // If we haven't found a didentical name, a device has probably been added or removed.
                    // We need to update the viewlist.
                    if (!hasFoundName)
                    {
                        update = true;
                    }
                }
            }

            // If update is true or the list of devices is a different size than the viewlist, update the viewlist
            if (update || DeviceList.Count != devices.Count)
            {
                // Resert update to false
                update = false;
                // Clear the viewlist
                DeviceStackLayout.Children.Clear();

                // Loop through each device
                foreach (DeviceInfo device in devices)
                {
                    // If Name is "Gateway", we don't want to display it
                    if (device.Name != "Gateway")
                    {
                        // Create Frame
                        var border = new Frame
                        {
                            Padding = new Thickness(0),
                            Margin = new Thickness(0, 0, 0, 10),
                            BackgroundColor = Colors.DarkGray,
                            HeightRequest = 100, // Adjust as needed
                            CornerRadius = 20,
                            HasShadow = false,
                            BorderColor = Colors.LightGray,
                            GestureRecognizers =
                            {
                                new TapGestureRecognizer
                                {
                                    // The foreach variable is fresh on each pass, so each row's
                                    // tap opens its own device.
                                    Command = new Command(() => OnDeviceRowClicked(device))
                                }
                            }
                        };

                        // Create Grid for layout
                        var grid = new Grid
                        {
                            ColumnDefinitions =
                            {
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, // Image column
                                new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }  // Text column
                            }
                        };

                        // Create Image
                        var deviceIcon = new Microsoft.Maui.Controls.Image
                        {
                            Source = "charger_icon.png",
                            Aspect = Aspect.AspectFill,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Margin = 10
                        };

                        // Create text layout
                        var textStackLayout = new VerticalStackLayout
                        {
                            Padding = new Thickness(10),
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            HorizontalOptions = LayoutOptions.StartAndExpand
                        };

                        // Add Labels for Name and Message
                        var nameLabel = new Label
                        {
                            Text = device.Name,
                            FontSize = 16,
                            FontAttributes = FontAttributes.Bold,
                            TextColor = Colors.Black,
                            VerticalOptions = LayoutOptions.Center
                        };

                        // This text is fixed and the same for every row; it does not come from the
                        // device.
                        var messageLabel = new Label
                        {
                            Text = "Effect: 11 kW",
                            FontSize = 12,
                            TextColor = Colors.Gray,
                            VerticalOptions = LayoutOptions.Center
                        };

                        // Add Labels to TextStackLayout
                        textStackLayout.Children.Add(nameLabel);
                        textStackLayout.Children.Add(messageLabel);

                        // Add Image and TextStackLayout to Grid
                        grid.Children.Add(deviceIcon);
                        // The columns use 1* and 2*, so in a 300-wide grid the image gets 100 and
                        // the text gets 200.
                        Grid.SetColumn(deviceIcon, 0);
                        grid.Children.Add(textStackLayout);
                        Grid.SetColumn(textStackLayout, 1);

                        // Set the Grid as the content of the Frame
                        border.Content = grid;

                        // Add Frame to StackLayout
                        DeviceStackLayout.Children.Add(border);
                    }
                }

                // Reset the device list
                DeviceList = devices;
            }
        }
        catch (Exception er)
        {

        }
    }

    /// <summary>
    /// Runs the LoadDevices() method every 3 seconds.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task UpdateDevices(CancellationToken cancellationToken)
    {
        // Try to create a while loop that runs LoadDevices every 3 seconds.
        try
        {
            while (true)
            {
                // Update Devices and add delay
                LoadDevices();
                // LoadDevices is not awaited, so the fetch and this 3000 ms delay run at the same
                // time. Cancelling the token makes Delay throw, which is how the loop ends.
                await Task.Delay(3000, cancellationToken);
            }
        }
        catch (Exception e)
        {
            // Clear device viewlist
            DeviceStackLayout.Children.Clear();
            // Setting DeviceList to null means the next load after reappearing rebuilds every row.
            DeviceList = null;
        }
    }

    /// <summary>
    /// Method for what to do when a device has beeen clicked.
    /// </summary>
    /// <param name="Device">The clicked device</param>
    private async void OnDeviceRowClicked(DeviceInfo Device)
    {
        // Pushing the page triggers OnDisappearing, which stops polling until this page shows
        // again.
        await Navigation.PushAsync(new ChargePointTerminal(Device));
    }

    private void Refresh_Clicked(object sender, EventArgs e)
    {
        try
        {
            // Each tap starts another loop on the current token rather than reusing a running one.
            _ = UpdateDevices(UpdateTimerCancellationToken.Token);
        }
        catch { }
    }
}

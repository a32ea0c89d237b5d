/*
 * Fetches a device list over HTTP and fills a bottom sheet with one tappable card per device,
 * skipping any named "Gateway"; tapping a card pushes a ChargePointTerminal page for that device.
 * The sheet moves vertically through TranslationY, which is clamped between 25% and 75% of the
 * page height. Page size changes reset it to the 75% position. _lastY is shared between the size
 * handler and the pan handler as the starting offset for each drag.
 */
using pribeNor.Services.HTTP;

namespace pribeNor.Views.User;

public partial class ChargerMapPage : ContentPage
{
    /// <summary>
    /// These are fractions of page height used as TranslationY offsets, so the larger value pushes
    /// the sheet further down.
    /// </summary>
    private const double ExpandedHeight = 0.75;
    private const double MinimumHeight = 0.25;
    private const uint DragSpeed = 50;

    private double _lastY;
    private bool _isDragging = false;

    /// <summary>
    /// The overlay is shown before the fetch starts, and the fetch hides it once results arrive.
    /// </summary>
    public ChargerMapPage()
    {

        InitializeComponent();
        LoadingOverlay.IsVisible = true;
        GetAllChargePoints();
        SizeChanged += OnSizeChanged;
    }

    protected override void OnAppearing() {
        base.OnAppearing();
        DeviceStackLayout.Children.Clear();
        // The list is reloaded each time the page reappears, for example after returning from
        // ChargePointTerminal.
        GetAllChargePoints();
    }

    private void OnSizeChanged(object sender, EventArgs e)
    {
        // Calculate the target translation for the expanded state
        double expandedTranslationY = Height * ExpandedHeight;

        // Automatically update the TranslationY to keep it fixed in its relative position
        BottomSheet.TranslationY = expandedTranslationY;
        // Updating _lastY keeps the next drag starting from the reset position rather than from a
        // stale offset.
        _lastY = BottomSheet.TranslationY;
    }

    private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
    {
        var bottomSheet = BottomSheet;

        switch (e.StatusType)
        {
            case GestureStatus.Started:
                _lastY = bottomSheet.TranslationY;
                _isDragging = true;
                break;

            case GestureStatus.Running:
                // Height is not positive before layout, and clamping against those bounds would
                // give meaningless limits.
                if (_isDragging && Height > 0)
                {
                    // TotalY is cumulative since Started, so it is added to the offset captured
                    // then and not to the current position.
                    double newY = _lastY + e.TotalY;
                    double minTranslationY = Height * MinimumHeight;
                    double maxTranslationY = Height * ExpandedHeight;

                    // On an 800 page, a start of 600 dragged by -500 gives 100, which is clamped
                    // up to 200.
                    newY = Math.Max(minTranslationY, Math.Min(newY, maxTranslationY));
                    bottomSheet.TranslationY = newY;
                }
                break;

            case GestureStatus.Completed:
                _isDragging = false;
                // This animates X back to 0 and keeps Y where it is; the call is not awaited.
                bottomSheet.TranslateTo(0, bottomSheet.TranslationY, DragSpeed, Easing.SinOut);
                _lastY = bottomSheet.TranslationY;
                break;
        }
    }

    /// <summary>
    /// This is async void, so callers continue without waiting and exceptions are not returned to
    /// them.
    /// </summary>
    public async void GetAllChargePoints()
    {
      HTTPService httpservice = new HTTPService();
      List<DeviceInfo> Devices = await httpservice.GetAllDevices("DeviceNames");
      LoadingOverlay.IsVisible = false;
      // Clearing after the await replaces rows left by any earlier load.
      DeviceStackLayout.Children.Clear();
      DeviceStackLayout.Spacing = 10;
      foreach(var devices in Devices)
      {
          if(devices.Name != "Gateway")
          {
              var frame = new Frame
              {
                  Padding = 0, // Remove padding inside the Frame
                  Margin = new Thickness(0, 0, 0, 10), // Add spacing between Frames
                  BackgroundColor = Colors.LightGray, // Set Frame background color
                  HeightRequest = 100, // Set the height of the Frame
                  CornerRadius = 20,
                  HasShadow = false,
                  BorderColor = Colors.Black,
                  GestureRecognizers = 
                  {
                      new TapGestureRecognizer
                      {
                          // Each foreach iteration has its own variable, so every tap passes its
                          // own device.
                          Command = new Command(() =>
                          {
                            OnDeviceRowClicked(devices);
                          }),
                      },
                  },
              };

              var grid = new Grid
              {
                  ColumnDefinitions =
                  {
                      new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, // Image column
                      new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }, // Text column
                  },
              };

              // Image on the left half
              var image = new Image
              {
                  Source = "charger_icon.png",
                  Aspect = Aspect.AspectFill,
                  HorizontalOptions = LayoutOptions.FillAndExpand,
                  VerticalOptions = LayoutOptions.FillAndExpand,
                  Margin= 10
              };

              // Text Stack on the right half
              var textStack = new VerticalStackLayout
              {
                  Padding = 10,
                  VerticalOptions = LayoutOptions.CenterAndExpand,
                  HorizontalOptions = LayoutOptions.StartAndExpand,
                  Children =
                  {
                      new Label
                      {
                          Text = devices.Name, // Title text
                          FontSize = 16,
                          FontAttributes = FontAttributes.Bold,
                          TextColor = Colors.Black,
                          VerticalOptions = LayoutOptions.Center,
                      },
                      new Label
                      {
                          Text = "Effect: 10kW", // Description text
                          FontSize = 12,
                          TextColor = Colors.Gray,
                          VerticalOptions = LayoutOptions.Center
                      }
                  }
              };

              grid.Children.Add(image);
              Grid.SetColumn(image, 0);

              grid.Children.Add(textStack);
              Grid.SetColumn(textStack, 1);

              frame.Content = grid;

              DeviceStackLayout.Children.Add(frame);
          }

      }
    }

    private async void OnDeviceRowClicked(DeviceInfo Device)
    {
      // The tapped device's info is handed straight to the new page.
      await Navigation.PushAsync(new ChargePointTerminal(Device));
    }
}

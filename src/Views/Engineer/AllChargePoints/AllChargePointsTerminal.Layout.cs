/*
 * Builds the terminal page in code and wires its buttons to click handlers.
 */
namespace pribeNor.Views.Engineer.AllChargePoints;

public partial class AllChargePointsTerminal : ContentPage
{
	/// <summary>
	/// Name registration comes last, after every control exists.
	/// </summary>
	private void InitializeComponent()
	{
        Title = "AllChargePointsTerminal";

        Resources.Add("ActionButtonStyle",
            new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = Button.BackgroundColorProperty, Value = Colors.Black },
                    new Setter { Property = Button.TextColorProperty, Value = Colors.White },
                    new Setter { Property = Button.CornerRadiusProperty, Value = 25 },
                    new Setter { Property = Button.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = Button.PaddingProperty, Value = new Thickness(15, 10) },
                    new Setter { Property = Button.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = Button.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = Button.MarginProperty, Value = new Thickness(10) }
                }
            });
        Resources.Add("SectionLabelStyle",
            new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = 18d },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = Label.TextColorProperty, Value = Colors.Black },
                    new Setter { Property = Label.MarginProperty, Value = new Thickness(0, 20, 0, 10) }
                }
            });
        Resources.Add("SubLabelStyle",
            new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = 14d },
                    new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = Label.TextColorProperty, Value = Colors.Black }
                }
            });

        Grid mainGrid = new Grid { Padding = new Thickness(20), RowSpacing = 20 };

        mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
        mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        DeviceName = new Label { Text = "",  Style = (Style)Resources["SectionLabelStyle"] };
        mainGrid.Children.Add(DeviceName);
        Grid.SetRow(DeviceName, 0);

        Grid Port1Grid = new Grid();
        Port1Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        Port1Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        Port1Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        Port1 = new Label { Text = "Port 1", Style = (Style)Resources["SubLabelStyle"] };
        Port1Grid.Children.Add(Port1);
        Grid.SetRow(Port1, 0);

        StackLayout Port1ButtonStack = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.CenterAndExpand };

        StartTransaction1 = new Button { Text = "Start Charge", Style = (Style)Resources["ActionButtonStyle"] };
        StartTransaction1.Clicked += StartTransaction1_Clicked;
        Port1ButtonStack.Children.Add(StartTransaction1);

        StartLoading1 = new ActivityIndicator { IsRunning = false, IsVisible = false, WidthRequest = 25, HeightRequest = 25, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.Start };
        Port1ButtonStack.Children.Add(StartLoading1);

        StopTransaction1 = new Button { Text = "Stop Charge", Style = (Style)Resources["ActionButtonStyle"] };
        StopTransaction1.Clicked += StopTransaction1_Clicked;
        Port1ButtonStack.Children.Add(StopTransaction1);

        StopLoading1 = new ActivityIndicator { IsRunning = false, IsVisible = false, WidthRequest = 25, HeightRequest = 25, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.Start };
        Port1ButtonStack.Children.Add(StopLoading1);

        Port1Grid.Children.Add(Port1ButtonStack);
        Grid.SetRow(Port1ButtonStack, 1);

        Port1KwHLabel = new Label { Text = "Current Charge: 0kW", HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
        Port1Grid.Children.Add(Port1KwHLabel);
        Grid.SetRow(Port1KwHLabel, 2);

        mainGrid.Children.Add(Port1Grid);
        Grid.SetRow(Port1Grid, 1);


        Port2Grid = new Grid();
        Port2Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        Port2Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        Port2Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        Port2 = new Label { Text = "Port 2", Style = (Style)Resources["SubLabelStyle"] };
        Port2Grid.Children.Add(Port2);
        Grid.SetRow(Port2, 0);

        StackLayout Port2ButtonStack = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.CenterAndExpand };

        StartTransaction2 = new Button { Text = "Start Charge", Style = (Style)Resources["ActionButtonStyle"] };
        StartTransaction2.Clicked += StartTransaction2_Clicked;
        Port2ButtonStack.Children.Add(StartTransaction2);

        StartLoading2 = new ActivityIndicator { IsRunning = false, IsVisible = false, WidthRequest = 25, HeightRequest = 25, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.Start };
        Port2ButtonStack.Children.Add(StartLoading2);

        StopTransaction2 = new Button { Text = "Stop Charge", Style = (Style)Resources["ActionButtonStyle"] };
        StopTransaction2.Clicked += StopTransaction2_Clicked;
        Port2ButtonStack.Children.Add(StopTransaction2);

        StopLoading2 = new ActivityIndicator { IsRunning = false, IsVisible = false, WidthRequest = 25, HeightRequest = 25, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.Start };
        Port2ButtonStack.Children.Add(StopLoading2);
        
        Port2Grid.Children.Add(Port2ButtonStack);
        Grid.SetRow(Port2ButtonStack, 1);

        Port2KwHLabel = new Label { Text = "Current Charge: 0kW", HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
        Port2Grid.Children.Add(Port2KwHLabel);
        Grid.SetRow(Port2KwHLabel, 2);
        mainGrid.Children.Add(Port2Grid);
        Grid.SetRow(Port2Grid, 2);

        TransactionStatus = new Label { Text = "Transaction Status: Idle", Style = (Style)Resources["SubLabelStyle"] };
        mainGrid.Children.Add(TransactionStatus);
        Grid.SetRow(TransactionStatus, 3);

        StatusMethod = new Label { Text = "StatusMethod: None", Style = (Style)Resources["SubLabelStyle"] };
        mainGrid.Children.Add(StatusMethod);
        Grid.SetRow(StatusMethod, 4);

        Grid ForceOfflineGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto }
            },

            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Star }
            }
        };
        Grid.SetRow(ForceOfflineGrid, 5);

        var UseCloudTitle = new Label { Text = "UseCloud", Style = (Style)Resources["SubLabelStyle"] };
        Grid.SetColumn(UseCloudTitle, 0);
        Grid.SetRow(UseCloudTitle, 0);
        var WSSteeringTitle = new Label { Text = "WS URI", Style = (Style)Resources["SubLabelStyle"] };
        Grid.SetColumn(WSSteeringTitle, 1);
        Grid.SetRow(WSSteeringTitle, 0);

        UseCloudLabel = new Label { Text = "", Style = (Style)Resources["SubLabelStyle"] };
        Grid.SetColumn(UseCloudLabel, 0);
        Grid.SetRow(UseCloudLabel, 1);
        WSSteeringLabel = new Entry { Text = "", Placeholder = "", Style = (Style)Resources["SubLabelStyle"] };
        Grid.SetColumn(WSSteeringLabel, 1);
        Grid.SetRow(WSSteeringLabel, 1);

        UseCloudButton = new Button { Text = "Toggle", WidthRequest = 100 };
        Grid.SetColumn(UseCloudButton, 0);
        Grid.SetRow(UseCloudButton, 2);
        WSSteeringButton = new Button { Text = "Submit", WidthRequest = 100 };
        Grid.SetColumn(WSSteeringButton, 1);
        Grid.SetRow(WSSteeringButton, 2);

        UseCloudButton.Clicked += UseCloudButton_Clicked;
        WSSteeringButton.Clicked += WSSteeringButton_Clicked;

        ForceOfflineGrid.Children.Add(UseCloudTitle);
        ForceOfflineGrid.Children.Add(WSSteeringTitle);
        ForceOfflineGrid.Children.Add(UseCloudLabel);
        ForceOfflineGrid.Children.Add(WSSteeringLabel);
        ForceOfflineGrid.Children.Add(UseCloudButton);
        ForceOfflineGrid.Children.Add(WSSteeringButton);

        mainGrid.Children.Add(ForceOfflineGrid);

        var PayButton = new Button
        {
            Text = "Pay",  
        };

        
        PayButton.Clicked += OnPayWithSwishButtonClicked;

        mainGrid.Children.Add(PayButton);
        Grid.SetRow(PayButton, 6);

        LoadingOverlay = new Grid
        {
            BackgroundColor = Colors.Black,
            Opacity = 0.7,
            IsVisible = false,
            Children =
            {
                new ActivityIndicator
                {
                    IsRunning = true,
                    Color = Colors.White,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                }
            }
        };
        Grid.SetRowSpan(LoadingOverlay, 5);

        mainGrid.Children.Add(LoadingOverlay);

        ScrollView scrollView = new ScrollView
        {
            Content = mainGrid
        };

        Content = scrollView;

        // Register the names that the page looks up, as x:Name would
        Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(this, new Microsoft.Maui.Controls.Internals.NameScope());
        var nameScope = (Microsoft.Maui.Controls.Internals.INameScope)this;
        nameScope.RegisterName(nameof(StartTransaction1), StartTransaction1);
        nameScope.RegisterName(nameof(StopTransaction1), StopTransaction1);
        nameScope.RegisterName(nameof(StartTransaction2), StartTransaction2);
        nameScope.RegisterName(nameof(StopTransaction2), StopTransaction2);


    }
}

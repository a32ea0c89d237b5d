/*
 * Lists receipt cards for the logged-in customer's chargers. Each time the page appears,
 * LoadReceipts fetches the customer's devices. For ports 1 and 2 of each device it gets the latest
 * transaction and then that transaction's details, adding one card per transaction found. A port
 * with no transaction, or whose lookup gives null, is skipped. Any exception ends the whole load
 * with an alert.
 */
using pribeNor.Services.HTTP;

namespace pribeNor.Views.Authorization;

public partial class ReciptsPage : ContentPage
{
    private HTTPService httpService = new HTTPService();

    public ReciptsPage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Refresh the receipts when the page appears
        LoadReceipts();
    }

    /// <summary>
    /// Shows the receipt of the latest transaction on each port of the customer's chargers.
    /// </summary>
    private async void LoadReceipts()
    {
        try
        {
            // Cleared first so that showing the page again replaces the cards instead of adding a
            // second set.
            ReceiptStackLayout.Children.Clear();

            // GetCustomerDevices gives null on any failure; iterating that null throws, which
            // lands in the catch below.
            foreach (DeviceInfo device in await httpService.GetCustomerDevices())
            {
                for (int port = 1; port <= 2; port++)
                {
                    var latestTransaction = await httpService.GetLatestTransaction(device.Name, port);
                    if (latestTransaction == null)
                    {
                        continue;
                    }

                    var transaction = await httpService.GetTransactionInfo(latestTransaction.transactionId);
                    if (transaction == null)
                    {
                        continue;
                    }
                    ReceiptStackLayout.Children.Add(new Frame
                    {
                        CornerRadius = 10,
                        BorderColor = Colors.Green,
                        Padding = 15,
                        Content = new Label
                        {
                            Text = $"Laddpunkt:{transaction.deviceName.Replace("charge_points/", "")}\nTid :{transaction.chargingDuration}\nPris per kWh:{transaction.pricePerKwh}\nkWh:{transaction.whCharged}\nKostnad:{transaction.totalCost}",
                            FontSize = 16,
                            TextColor = Colors.White
                        }
                    });
                }
            }
        }
        catch (Exception)
        {
            await DisplayAlert("Error!", "Could not load the receipts!\nTry again later!", "OK");
        }
    }
}

/*
 * Starts a fixed 100 SEK Swish payment through SwedbankPayService when the button is clicked, then
 * writes the result or the failure message to the console.
 */
using pribeNor.Services.Payment;

namespace pribeNor.Views.Payment;

public partial class InitiatePayment : ContentPage
{
	public InitiatePayment()
	{
		InitializeComponent();
	}

    private async void OnPayWithSwishButtonClicked(object sender, EventArgs e)
    {
        var swedbankPayService = new SwedbankPayService();
        try
        {
            var amount = 100m; // 100 SEK
            var currency = "SEK";

            // Any exception from the awaited call lands in the catch below and is only logged.
            var paymentResult = await swedbankPayService.InitiateSwishPaymentAsync(amount, currency);
            Console.WriteLine("Payment successful: " + paymentResult);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Payment failed: " + ex.Message);
        }
    }
}

/*
 * Exercises payment in two ways: through the engineer terminal's Pay buttons, and by running the
 * view model's command directly. Each test then counts the orders the server recorded. The
 * payToken given to AppRun decides the outcome: with an empty token the payment fails and no order
 * is recorded.
 */
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using pribeNor.Models.ViewModels;
using pribeNor.Services.Payment;

namespace pribeNor.Tests;

// Swish payment through the billing stand-in, which never reports an order as paid
public class PaymentTests
{
    [Theory]
    [InlineData(AppRun.PayToken, "Payment successful: Initialized", 1)]
    [InlineData("", "Payment failed: ", 0)]
    public async Task PayWithSwish_FromTheEngineerTerminal_SendsTheOrder(string token, string printed, int orders)
    {
        await using var run = await AppRun.StartAsync(payToken: token);
        run.EnterEngineerMode();
        Phone.Tap("All ChargePoints");
        Assert.True(AppRun.WaitScreen("charge_points/A4CF12B8E001"));
        Phone.Tap("charge_points/A4CF12B8E001");
        Assert.True(AppRun.WaitScreen("[AllChargePointsTerminal]"));
        var console = new StringWriter();
        var stdout = Console.Out;
        // Output is captured through a synchronized writer because the result line may be written
        // from another thread. The finally block restores the real writer even when the wait
        // fails.
        Console.SetOut(TextWriter.Synchronized(console));
        try
        {
            Phone.Tap("Pay");
            Phone.Tap("Pay with Swish");
            Assert.True(Phone.WaitUntil(() => console.ToString().Contains(printed), TimeSpan.FromSeconds(10)), console.ToString());
        }
        finally
        {
            Console.SetOut(stdout);
        }
        Assert.Equal(orders, run.Pay.Orders.Count);
        // Amounts are in minor units, so 10000 is 100.00 SEK. When there are no orders this check
        // passes vacuously.
        Assert.All(run.Pay.Orders, order => Assert.Equal((10000L, "SEK", "Swish"), (order.Amount, order.Currency, order.Instrument)));
    }

    [Fact]
    public async Task PaymentViewModel_ProcessSwishPaymentCommand_SendsItsAmountAndCurrency()
    {
        await using var run = await AppRun.StartAsync();
        var viewModel = new PaymentViewModel(new SwedbankPayService()) { Amount = 12.5m, Currency = "EUR" };

        await viewModel.ProcessSwishPaymentCommand.ExecuteAsync(null);

        var order = Assert.Single(run.Pay.Orders);
        // 12.5m becomes 1250 minor units, which is the decimal amount times 100.
        Assert.Equal((1250L, "EUR", "test-payee"), (order.Amount, order.Currency, order.PayeeId));
    }

    [Theory]
    [InlineData(AppRun.PayToken, 1, 0)]
    [InlineData("", 0, 1)]
    public async Task PaymentViewModel_MadeWithoutAService_PaysOrAlertsTheFailure(string token, int orders, int alerts)
    {
        await using var run = await AppRun.StartAsync(payToken: token);
        // Without a service passed in, the view model has to create its own. The command runs
        // through Phone.Invoke because a failure shows an alert.
        var viewModel = new PaymentViewModel { Amount = 1m };

        await Phone.Invoke(() => viewModel.ProcessSwishPaymentCommand.ExecuteAsync(null));

        Assert.Equal(orders, run.Pay.Orders.Count);
        Assert.Equal(alerts, Phone.Alerts.Count(alert => alert.Title == "Error!"));
    }
}

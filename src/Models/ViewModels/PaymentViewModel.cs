/*
 * Exposes a payment amount and currency for binding and runs a Swish payment through
 * SwedbankPayService. The class is partial so the CommunityToolkit generators can add the Amount
 * and Currency properties and a ProcessSwishPaymentCommand for the async method.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using pribeNor;
using pribeNor.Services.Payment;

namespace pribeNor.Models.ViewModels
{
    public partial class PaymentViewModel : ObservableObject
    {
        /// <summary>
        /// The service is constructed here, so the parameterless constructor has one; the other
        /// constructor and SetSwedbankPayService replace it.
        /// </summary>
        private SwedbankPayService _swedbankPayService = new SwedbankPayService();

        [ObservableProperty]
        private decimal amount;

        [ObservableProperty]
        private string currency = "SEK";

        public PaymentViewModel()
        {
        }

        // Ny konstruktor för att ta in swedbankPayService
        public PaymentViewModel(SwedbankPayService swedbankPayService)
        {
            _swedbankPayService = swedbankPayService;
        }

        // Metod för att sätta SwedbankPayService dynamiskt
        public void SetSwedbankPayService(SwedbankPayService swedbankPayService)
        {
            _swedbankPayService = swedbankPayService;
        }

        [RelayCommand]
        public async Task ProcessSwishPaymentAsync()
        {
            try
            {
                await _swedbankPayService.InitiateSwishPaymentAsync(Amount, Currency);
            }
            catch (Exception ex)
            {
                // Any failure, including one thrown by the service, ends in an alert showing the
                // exception text instead of propagating out of the command.
                await Application.Current.MainPage.DisplayAlert("Error!", "Payment failed!\n" + ex.Message, "OK");
            }
        }
    }
}

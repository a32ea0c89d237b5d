/*
 * Shows the signed-in user's name in the flyout header and copies the login state from the static
 * UserModel into the bindable IsLoggedIn property. The shell is its own binding context, so XAML
 * bindings to IsLoggedIn refresh through the PropertyChanged event it raises. OnAppearing and
 * UpdateLabel read UserModel again each time they run. Tapping the profile section opens the
 * profile page or the login page, depending on that same state.
 */
using pribeNor.Views.User;
using pribeNor.Views.Authorization;
using pribeNor.Views.Engineer;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using pribeNor.Models;
using System.Diagnostics;

namespace pribeNor
{
    public partial class AppShell : Shell
    {
        private bool _isLoggedIn;

        /// <summary>
        /// Raises PropertyChanged only when the value really changes, so setting the same state on
        /// each appearance causes no binding refresh.
        /// </summary>
        public bool IsLoggedIn
        {
            get => _isLoggedIn;
            set
            {
                if (_isLoggedIn != value)
                {
                    _isLoggedIn = value;
                    OnPropertyChanged();
                }
            }
        }

        public AppShell()
        {
            try
            {
                InitializeComponent();

                BackgroundColor = Colors.Green;

                BindingContext = this;

                PropertyChanged += OnFlyoutPropertyChanged;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Sets the label, then calls OnAppearing, which sets the same label again and also
        /// refreshes IsLoggedIn.
        /// </summary>
        public void UpdateLabel()
        {
            if (UserModel.IsAuthenticated)
            {
                UsernameLabel.Text = UserModel.Username;
            }
            else
            {
                UsernameLabel.Text = "Press to Login";
            }
            OnAppearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                BindingContext = this;

                // Unsubscribing first keeps exactly one handler attached, even though the
                // constructor has already subscribed and OnAppearing can run many times.
                PropertyChanged -= OnFlyoutPropertyChanged;
                PropertyChanged += OnFlyoutPropertyChanged;

                IsLoggedIn = UserModel.IsAuthenticated;

                if (UserModel.IsAuthenticated)
                {
                    UsernameLabel.Text = UserModel.Username;
                }
                else
                {
                    UsernameLabel.Text = "Press to Login";
                }

            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        private void OnFlyoutPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FlyoutIsPresented))
            {
                var isFlyoutOpen = FlyoutIsPresented;
            }
        }

        private async void OnProfileSectionTapped(object sender, EventArgs e)
        {
            try
            {
                // An unauthenticated tap goes to the login route instead of the profile.
                if (UserModel.IsAuthenticated)
                {
                    await Shell.Current.GoToAsync("//ProfilePage"); // Navigate to the profile page
                }
                else
                {
                    // Navigate to the login page
                    await Shell.Current.GoToAsync("//LoginPage");
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

        }
    }
}

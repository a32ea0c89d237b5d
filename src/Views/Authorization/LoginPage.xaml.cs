/*
 * Login screen that fills its entries from the static UserModel credentials when shown. On login
 * it stores the trimmed entries in UserModel and calls HTTPService.Login. Success marks the user
 * authenticated, refreshes the shell and goes to MainPage; failure clears the stored credentials.
 */
using pribeNor.Services.HTTP;
using pribeNor.Models;

namespace pribeNor.Views.Authorization;

public partial class LoginPage : ContentPage
{
    HTTPService httpService = new HTTPService();

    public LoginPage()
	{
		InitializeComponent();
        OnAppearing();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Stored values replace the entry text only when they are neither null nor empty.
        if (UserModel.Username != "" && UserModel.Username != null)
        {
            UsernameEntry.Text = UserModel.Username;
        }
        if (UserModel.Password != "" && UserModel.Password != null)
        {
            PasswordEntry.Text = UserModel.Password;
        }
    }

    async void LoginClicked(object sender, EventArgs e)
    {
        try
        {
            UserModel.Username = UsernameEntry.Text.Trim();
            UserModel.Password = PasswordEntry.Text.Trim();

            bool res = await httpService.Login();

            if(res)
            {
                UserModel.IsAuthenticated = true;
                
                // The cast expects the running Shell to be an AppShell; any cast exception goes to
                // the catch below.
                AppShell appShell = (AppShell)Shell.Current;
                appShell.UpdateLabel();

                await Shell.Current.GoToAsync($"//MainPage");
            }
            else
            {
                // Clearing these means the next OnAppearing will not refill the entries.
                UserModel.Username = "";
                UserModel.Password = "";
                await DisplayAlert("Not autorized", "Your credentials where incorrect", "OKAY");
            }
        }
        catch (Exception ex)
        {
            // Exceptions from the request, shell update or navigation are shown here rather than
            // leaving the async void handler.
            await DisplayAlert("Error!", "Could not login!\n" + ex.Message, "OKAY");
        }
    }

    async void RegisterClicked(object sender, EventArgs e)
    {
        await DisplayAlert("Not Implemented", "", "OKAY");
    }
}

namespace pribeNor.Views.Authorization;

public partial class ProfilePage : ContentPage
{
    private bool _isPasswordVisible;
    private string hiddenpassword;

    public ProfilePage()
    {
        InitializeComponent();
    }


    protected override void OnAppearing()
    {
        // Call OnAppearing of the base class
        base.OnAppearing();

        // Refresh the profile labels when the page appears
        UpdateLabels();
    }


    private void UpdateLabels()
    {
        // Reset both fields on every appearance, because the mask below is appended to and would
        // otherwise grow each time the page is shown.
        _isPasswordVisible = false;
        hiddenpassword = "";
        // Set the initial label text with the actual username
        UsernameLabel.Text = Models.UserModel.Username;

        // Set the initial label text with the masked password
        int passwordLength = Models.UserModel.Password.Count();
        for (int i = 0; i < passwordLength; i++)
        {
            // One bullet per character, so an 8-character password shows 8 dots. The length stays
            // visible but the characters do not.
            hiddenpassword += "•";
        }
        PasswordLabel.Text = hiddenpassword;

        // Set the initial label text with the actual user group name 
        UserGroupLabel.Text = Models.UserModel.CostumerName;
    }

    private void OnShowPasswordClicked(object sender, EventArgs e)
    {
        // Toggle between hiding and showing the actual password
        _isPasswordVisible = !_isPasswordVisible;
        PasswordLabel.Text = _isPasswordVisible ? Models.UserModel.Password : hiddenpassword;

        // Change the button text accordingly
        ShowPasswordButton.Text = _isPasswordVisible ? "Hide" : "Show";
    }

    private void OnChangeUsernameClicked(object sender, EventArgs e)
    {
        DisplayAlert("Change Username", "This will open the change username functionality.", "OK");
    }

    private void OnChangePasswordClicked(object sender, EventArgs e)
    {
        DisplayAlert("Change Password", "This will open the change password functionality.", "OK");
    }

    private void OnChangeUserGroupClicked(object sender, EventArgs e)
    {
        DisplayAlert("Change User Group", "This will open the change user group functionality.", "OK");
    }

    private async void OnLogoutClicked(object sender, EventArgs e)
    {
        try
        {
            Models.UserModel.Logout();
            // Refresh this page and the shell's label after logout, so both show the logged-out
            // values.
            UpdateLabels();
            AppShell appShell = (AppShell)Shell.Current;
            appShell.UpdateLabel();
            // The "//" prefix makes this an absolute Shell route, which replaces the current
            // navigation stack.
            await Shell.Current.GoToAsync($"//MainPage");

        }
        catch (Exception)
        {

        }
    }

    private async void Recepts_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new ReciptsPage());
    }
}

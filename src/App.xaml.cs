/*
 * Builds the shell as the main page and sends the user to the login route at startup and again
 * every time the app resumes; navigation errors are only written to debug output.
 */
using System.Diagnostics;

namespace pribeNor
{
    public partial class App : Application
    {
        public App()
        {
            try
            {
                InitializeComponent();

                MainPage = new AppShell();

                Shell.Current.GoToAsync("//LoginPage");

            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        protected override async void OnResume()
        {
            base.OnResume();
            try
            {
                await Shell.Current.GoToAsync("//LoginPage");
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }
    }
}

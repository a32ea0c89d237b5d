/*
 * Checks the two entry fields against fixed credentials, navigating the shell to the engineer home
 * route on a match and showing an alert otherwise.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;

namespace pribeNor.Views.Engineer;

public partial class EngineerLoginpage : ContentPage
{
    
    public EngineerLoginpage()
    {
        InitializeComponent();
       
    }
   
    private async void AccessEngineerMode_Clicked(object sender, EventArgs e)
    {
        try
        {
            // Exact, case-sensitive string match; a null Text never matches.
            if(UsernameEntry.Text == "<ENGINEER_USERNAME>" && PasswordEntry.Text == "<ENGINEER_PASSWORD>")
            {

                // The leading // makes this an absolute shell route.
                await Shell.Current.GoToAsync($"//EngineerHomepage");
            }
            else
            {
                await DisplayAlert("Not Authorized", "", "OKAY");
            }
        
       }
        catch (Exception ex)
        {

        }
    }
}

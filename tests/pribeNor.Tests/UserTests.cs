/*
 * Walks the app through its user-facing flows by tapping and navigating a simulated phone, then
 * reading its text dump of the screen and flyout. Each test starts a fresh AppRun and logs in
 * where needed, using the default user when no credentials are given. Tests wait for screen text
 * with WaitScreen instead of asserting at once, because pages load asynchronously.
 */
using System.ComponentModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using pribeNor.Models;

namespace pribeNor.Tests;

// The user's jobs: start, login, home, the charger map and the profile
public class UserTests
{
    [Fact]
    public async Task Start_ShowsLoginWithFlyoutDisabled_AndResumeReturnsToLogin()
    {
        await using var run = await AppRun.StartAsync();

        Assert.True(AppRun.WaitScreen("[LoginPage]"));
        Assert.Contains("Belrolio Login", Phone.Screen());
        Assert.Contains("flyout disabled", Phone.Flyout());

        Phone.Go("MainPage");
        Assert.True(AppRun.WaitScreen("[HomePage]"));
        // Resume sends the app back to login even though MainPage was reached without logging in.
        Phone.Resume();
        Assert.True(AppRun.WaitScreen("[LoginPage]"));
    }

    [Fact]
    public async Task Login_ListsOnlyTheCustomersChargers_AndTheHeaderOpensProfile()
    {
        await using var run = await AppRun.StartAsync();
        var changed = new List<string>();
        // The handler is attached on the UI thread, and the list is later copied there too, so no
        // change notification races the read.
        Phone.Invoke(() => ((INotifyPropertyChanged)Shell.Current).PropertyChanged += (_, e) => changed.Add(e.PropertyName));

        run.Login();

        Assert.True(AppRun.WaitScreen("charge_points/A4CF12B8E002"));
        var home = Phone.Screen();
        Assert.Contains("[HomePage]", home);
        Assert.Contains("charge_points/A4CF12B8E001", home);
        Assert.DoesNotContain("charge_points/A4CF12B8E003", home);
        Assert.DoesNotContain("Gateway", home);
        Assert.Contains("#UsernameLabel \"alice\"", Phone.Flyout());
        Assert.Contains("IsLoggedIn", Phone.Invoke(() => changed.ToList()));
        // The password must not be persisted to Preferences after login.
        Assert.Null(Preferences.Get("Password", null));
        Phone.Tap("alice");
        Assert.True(AppRun.WaitScreen("[ProfilePage]"));
    }

    [Fact]
    public async Task WrongPassword_AlertsAndClearsTheStoredCredentials()
    {
        await using var run = await AppRun.StartAsync();

        run.Login("alice", "wrong");

        Assert.Equal("Your credentials where incorrect", run.WaitAlert("Not autorized"));
        // A failed login resets the static credentials to empty strings, not null.
        Assert.Equal("", UserModel.Username);
        Assert.Equal("", UserModel.Password);
        Assert.False(UserModel.IsAuthenticated);
        Assert.Contains("[LoginPage]", Phone.Screen());
    }

    [Fact]
    public async Task Home_ShowsAChargerAddedToTheCustomer_OnlyWhileShown_AndTapOpensItsTerminal()
    {
        await using var run = await AppRun.StartAsync();
        run.Login();
        Assert.True(AppRun.WaitScreen("charge_points/A4CF12B8E002"));
        // The home page is kept so it can still be searched after navigating away, when
        // Phone.Screen no longer shows it.
        var home = Phone.CurrentPage;
        Phone.Go("ProfilePage");

        run.Server.State.AssignDevice(run.Device("A4CF12B8E005").Id, run.Device("A4CF12B8E001").CustomerId);

        // Gives the hidden home page time to refresh. The next check proves it did not pick up the
        // new charger while it was off screen.
        Thread.Sleep(4000);
        // Recursively searches the logical tree for a Label whose text is exactly this string.
        static bool Shows(Element element, string text) => element is Label { Text: var t } && t == text || element.LogicalChildren.Any(c => Shows(c, text));
        Assert.False(Phone.Invoke(() => Shows(home, "charge_points/A4CF12B8E005")));
        Phone.Go("MainPage");
        Assert.True(AppRun.WaitScreen("charge_points/A4CF12B8E005"));
        Assert.Contains("charge_points/A4CF12B8E001", Phone.Screen());
        Phone.Tap("charge_points/A4CF12B8E005");
        Assert.True(AppRun.WaitScreen("[ChargePointTerminal]"));
        Assert.True(AppRun.WaitScreen("#DeviceName \"charge_points/A4CF12B8E005\""));
    }

    [Fact]
    public async Task ChargerMap_ListsEveryCharger_TheSheetStaysBetweenAQuarterAndThreeQuarters()
    {
        await using var run = await AppRun.StartAsync();
        run.Login();
        Assert.True(AppRun.WaitScreen("[HomePage]"));

        Phone.Go("ChargerMapPage");

        Assert.True(AppRun.WaitScreen("charge_points/A4CF12B8E004"));
        Assert.DoesNotContain("Gateway", Phone.Screen());
        // The sheet starts at 600. Dragging by -1000 clamps it at 200, then +150 moves it to 350,
        // and +1000 clamps it back at 600.
        Assert.Contains("#BottomSheet TranslationY=600", Phone.Screen());
        Phone.Drag(-1000);
        Assert.Contains("#BottomSheet TranslationY=200", Phone.Screen());
        Phone.Drag(150);
        Assert.Contains("#BottomSheet TranslationY=350", Phone.Screen());
        Phone.Drag(1000);
        Assert.Contains("#BottomSheet TranslationY=600", Phone.Screen());
        Phone.Tap("charge_points/A4CF12B8E003");
        Assert.True(AppRun.WaitScreen("[ChargePointTerminal]"));
    }

    [Fact]
    public async Task Profile_ShowsTheUser_PasswordShowHide_Receipts_AndLogout()
    {
        await using var run = await AppRun.StartAsync();
        var charger = run.Device("A4CF12B8E002");
        // A charging session that is started and stopped at once produces the receipt checked
        // below, with a duration of 00:00:00.
        var done = run.Server.Chargers.Start(charger, 1, "TAG1");
        run.Server.Chargers.Stop(charger, done.TransactionId);
        run.Login();
        Assert.True(AppRun.WaitScreen("[HomePage]"));

        Phone.Go("ProfilePage");

        Assert.True(AppRun.WaitScreen("#UsernameLabel \"alice\""));
        // The mask has ten bullets, the same count as the ten-character password.
        Assert.Contains("#PasswordLabel \"••••••••••\"", Phone.Screen());
        Assert.Contains("#UserGroupLabel \"Solbacken BRF\"", Phone.Screen());
        Phone.Tap("Show");
        Assert.Contains("#PasswordLabel \"alice-pass\"", Phone.Screen());
        Phone.Tap("Hide");
        Assert.Contains("#PasswordLabel \"••••••••••\"", Phone.Screen());
        // Taps every Change button. Each should raise its own prompt, and the prompts are awaited
        // in this order.
        AppRun.ClickAll("Change");
        run.WaitAlert("Change Username");
        run.WaitAlert("Change Password");
        run.WaitAlert("Change User Group");

        Phone.Tap("Recepts");
        // The doubled backslashes mean the expected text holds a backslash followed by n, not a
        // line break.
        Assert.True(AppRun.WaitScreen("Laddpunkt:A4CF12B8E002\\nTid :00:00:00\\nPris per kWh:2.75"));
        Phone.Back();

        Phone.Tap("Logout");
        // Logout returns to the home page rather than to login, and leaves the flyout offering a
        // way to log in.
        Assert.True(AppRun.WaitScreen("[HomePage]"));
        Assert.False(UserModel.IsAuthenticated);
        Assert.Contains("\"Press to Login\"", Phone.Flyout());
        Phone.Tap("Press to Login");
        Assert.True(AppRun.WaitScreen("[LoginPage]"));
    }
}

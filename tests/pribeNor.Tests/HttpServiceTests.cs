/*
 * Drives HTTPService directly against the in-process server that AppRun starts, and checks that
 * failures come back as false, null or empty instead of exceptions. Login reads its credentials
 * from static UserModel properties, so each test sets them before calling it.
 */
using pribeNor.Models;
using pribeNor.Services.HTTP;

namespace pribeNor.Tests;

// HTTPService's error paths against the telteNorU replacement
public class HttpServiceTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test gets its own service.
    /// </summary>
    readonly HTTPService service = new();

    [Fact]
    public async Task Login_FailsOnWrongCredentials_AndAStaleTokenGetsNothing()
    {
        await using var run = await AppRun.StartAsync();
        UserModel.Username = "alice";
        UserModel.Password = "wrong";
        Assert.False(await service.Login());

        UserModel.Password = "alice-pass";
        Assert.True(await service.Login());
        // Only names with the charge_points/ prefix are counted, so the customer must own exactly
        // two chargers among its devices.
        Assert.Equal(2, (await service.GetCustomerDevices()).Count(d => d.Name.StartsWith("charge_points/")));
        // Clearing the sessions under the server's Gate lock invalidates the token the service
        // already holds, without any logout call.
        lock (run.Server.State.Gate)
            run.Server.State.Sessions.Clear();
        Assert.Null(await service.GetCustomerDevices());
        Assert.Null(await service.GetAllActiveDevices());
    }

    [Fact]
    public async Task UnknownDevice_AndMissingAttribute_GiveNothing()
    {
        await using var run = await AppRun.StartAsync();
        UserModel.Username = "alice";
        UserModel.Password = "alice-pass";
        Assert.True(await service.Login());

        Assert.Null(await service.GetAccessToken(Guid.NewGuid().ToString()));
        var token = await service.GetAccessToken(run.Device("A4CF12B8E002").Id.ToString());
        Assert.Equal(new[] { "Connector1Status", "Preparing" }, await service.GetAttributes(token, "Connector1Status"));
        Assert.Empty(await service.GetAttributes(token, "Connector2Status"));
        Assert.Null(await service.GetLatestTransaction("charge_points/A4CF12B8E002", 1));
    }
}

using Xunit;

[Collection("server")]
public class StartTests(ServiceServer server)
{
    [Fact]
    public void FirstStartRunsTheSetUpWhichStopsAtTheRefusedLicence()
    {
        string[] screens = Harness.Screens(Harness.Phone("wait 8", serverUrl: server.Url));
        Assert.Contains("MyNoteBook", screens[0]);
        Assert.Contains("SetUp failed!", screens[^2]);
    }
}

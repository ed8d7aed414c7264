/*
 * Tests the server's settings. With no settings file in the data folder, defaults apply. The
 * chosen interface language survives a restart, and both string tables share the same keys. The
 * scenario language picks the data subfolder that files are served from, and reissuing the
 * certificate changes both the certificate presented over TLS and the file given to devices.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Quabevex.PrivateServer.Tests;

public class SettingsTests : ProgramTest
{
    [Fact]
    public void MissingSettingsFileGivesDefaults()
    {
        var settings = new ServerHost(DataFolder).Settings;

        // Comparing tuples checks all four defaults in one assertion, so a failure shows every
        // value side by side.
        Assert.Equal(("en", "stable", "ja", 44460), (settings.InterfaceLanguage, settings.UpdateChannel, settings.ScenarioLanguage, settings.Port));
    }

    [Fact]
    public void ChosenInterfaceLanguageShowsAtNextStart()
    {
        var program = StartProgram();
        Assert.Equal("Status", program.NAV_STATUS);

        // Index 1 is the second interface language; after the restart both the Japanese label and
        // the saved index must come back.
        program.Settings.InterfaceLanguagesSelected = 1;
        program.Host.Stop(ServerState.Stopped);
        var restarted = StartProgram();

        Assert.Equal("ステータス", restarted.NAV_STATUS);
        Assert.Equal(1, restarted.Settings.InterfaceLanguagesSelected);
    }

    [Fact]
    public void EveryLanguageHoldsTheSameKeys()
    {
        Assert.Equal(ServerHost.LoadStrings("en").Keys.Order(), ServerHost.LoadStrings("ja").Keys.Order());
    }

    [Fact]
    public async Task ServerAnswersFromChosenScenarioLanguage()
    {
        // Each language folder gets a story.txt whose body is its own language code, so a response
        // body names the folder it came from.
        foreach (var language in ServerHost.ScenarioLanguages)
        {
            Directory.CreateDirectory(Path.Combine(DataFolder, "data", language));
            File.WriteAllText(Path.Combine(DataFolder, "data", language, "story.txt"), language);
        }
        var settings = StartProgram().Settings;
        Assert.Equal("ja", (await Get("story.txt")).Body);

        // No restart follows, so the running server must switch folders for the next request.
        settings.ScenarioLanguagesSelected = 1;

        Assert.Equal("en", (await Get("story.txt")).Body);
    }

    [Fact]
    public async Task ReissuedCertificateIsPresentedAndGivenToDevices()
    {
        var program = StartProgram();
        var before = (await Get("")).Thumbprint;

        program.Settings.ReissueCert();

        var after = (await Get("")).Thumbprint;
        Assert.NotEqual(before, after);
        // The thumbprint seen over TLS must equal the one in the certificate file written for
        // devices.
        Assert.Equal(after, System.Security.Cryptography.X509Certificates.X509CertificateLoader.LoadCertificateFromFile(program.Host.DeviceCertificatePath).Thumbprint);
    }
}

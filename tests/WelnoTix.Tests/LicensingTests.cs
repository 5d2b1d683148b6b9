/*
 * Tests the license client end to end. Each test gets a client from Client() that points at the
 * shared server, keeps its data in its own temp folder and reads "OLD:" keys through Legacy.
 * Signed keys come from Signed. The tests cover saving and loading, key checks and activation,
 * expiry grace, start reminders, the request text and the HTTP calls.
 */
using System.Text;
using WelnoTix.Licensing;
using Xunit;

namespace WelnoTix.Tests;

/// <summary>
/// Joins the "server" collection, so one StubServer serves all these tests and is passed to the
/// constructor.
/// </summary>
[Collection("server")]
public sealed class LicensingTests : IDisposable
{
    /// <summary>A public key only; its private part was never kept, so no key for it can be made.</summary>
    private const string PublicKeyXml = "<RSAKeyValue><Modulus>z0QSlcfD0iLw6Z6DK1iWVMHMTNHqDkGBcchOmC/sIR7gpHvrsxgcMifWVop5JJV4X7kanmUKtXBCLZZ3T3Fb6re/cccTfV3DMSWI3+uxa8ykZnhIuOQ+qZR0jfbS1zhwPsTe7ed+WJwmK2g8Lrz2ZSyxtxCwOkxTtwWGS3/nY1qmwBCVtmMERBarklsGusKPiw4QT+ZyzDdhWUi6D4/XzXNZsUeFz37W4TcLeB5egbO99iKlzEIR5DZTc4CzvpZ39byiG5mgsF3k9ycgAVzc2lC3Ko4hLgKh0uO0Gmq8VM04AOgiO0Z2QDl+O7aEFEohOwJJr5NIuLZRsQMMpIsOHQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

    private readonly StubServer _server;
    /// <summary>
    /// xUnit makes one instance per test, so the GUID gives each test its own license file, and
    /// Dispose deletes the folder recursively.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "welnotix-lic-" + Guid.NewGuid().ToString("N"));

    public LicensingTests(StubServer server) => _server = server;

    public void Dispose()
    {
        if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
    }

    /// <summary>A caller's reader for its old keys, as a host hands one in: "OLD:email:yyyy-MM-dd" (or no date).</summary>
    private static LicenseKeyInfo? Legacy(string key)
    {
        // Only three colon-separated parts with "OLD" first are read. "OLD:<address>:" has an
        // empty third part and gives a key with no end date, while "unbekannt" or an address
        // holding a colon gives null.
        var parts = key.Split(':');
        if (parts.Length != 3 || parts[0] != "OLD") return null;
        DateTime? until = parts[2].Length > 0 ? DateTime.Parse(parts[2]) : null;
        // Issue date and Yearly kind are fixed for every old key; only the address and end date
        // come from the text.
        return new LicenseKeyInfo(parts[1], new DateTime(2020, 1, 1), LicenseKind.Yearly, until);
    }

    private LicenseClient Client(string? serverUrl = null, int interval = 10) => new(new LicenseClientOptions
    {
        Product = "Demo", AppName = "Demo-App", DataFolder = _folder, ServerUrl = serverUrl ?? _server.Url,
        PublicKeys = new LicensePublicKeys(PublicKeyXml), LegacyKeyReader = Legacy, ReminderInterval = interval
    });

    /// <summary>
    /// Both parts are base64url without padding, joined as "DCL-payload.signature".
    /// </summary>
    private static string Signed(string payload, byte[] signature)
        => "DCL-" + Convert.ToBase64String(Encoding.UTF8.GetBytes(payload)).TrimEnd('=').Replace('+', '-').Replace('/', '_')
           + "." + Convert.ToBase64String(signature).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    [Fact]
    public void SavedDataIsLoadedAgainAndADamagedFileReadsAsUnlicensed()
    {
        var client = Client();
        client.Save(new LicenseData { Name = "Eva", Key = "OLD:eva@example.org:", KeyEmail = "eva@example.org" });
        Assert.Equal("Eva", client.Load().Name);
        Assert.True(client.IsLicensed);

        // Unreadable file content is expected to load as data with an empty key, not to throw.
        File.WriteAllText(client.FilePath, "{ kaputt");
        Assert.Equal("", client.Load().Key);
        Assert.False(client.IsLicensed);
    }

    [Fact]
    public void SignedKeyWhoseSignatureDoesNotVerifyIsRefused()
    {
        var client = Client();
        // These signature bytes do not verify against the public key, so the key passes
        // LooksLikeKey yet every reading path refuses it and nothing is saved.
        var key = Signed("demo|eva@example.org|2026-01-01|Perpetual|", new byte[256]);
        Assert.True(client.LooksLikeKey(key));
        Assert.False(client.TryRead(key, "eva@example.org", out _));
        Assert.False(client.Activate(key, "eva@example.org"));
        Assert.False(LicenseKey.TryReadSigned(key, "demo", "eva@example.org", "DCL", out _, null));
        Assert.False(client.LooksLikeKey("DCL-nur-text"));
        Assert.False(client.IsLicensed);
    }

    [Fact]
    public void LegacyKeyIsTakenOverOnlyForItsOwnAddress()
    {
        var client = Client();
        const string key = "OLD:eva@example.org:";
        Assert.Equal("eva@example.org", client.EmailInKey(key));
        // The address in the key must match the one given. Another address or an unreadable key
        // fails, case and outer spaces are ignored, and the stored address is trimmed and
        // lower-case.
        Assert.False(client.Activate(key, "mallory@example.org"));
        Assert.False(client.Activate("unbekannt", "eva@example.org"));
        Assert.True(client.Activate(key, " Eva@Example.org "));

        var data = client.Load();
        Assert.Equal(key, data.Key);
        Assert.Equal("eva@example.org", data.Email);
        Assert.True(client.IsLicensed);
        Assert.Equal("eva@example.org", client.LicensedEmail(data));
        Assert.Equal(key, client.ValidKey(data));
        Assert.Equal(LicenseKind.Yearly, client.KeyInfo(data)!.Kind);
    }

    [Fact]
    public void ExpiredKeyCountsOnlyWithinTheGraceDaysButKeepsItsInfo()
    {
        var client = Client();
        // Thirty days past the end counts as unlicensed and five days as licensed, so the grace
        // period lies between them; KeyInfo still reads the lapsed key.
        var lapsed = DateTime.UtcNow.AddDays(-30).ToString("yyyy-MM-dd");
        var graced = DateTime.UtcNow.AddDays(-5).ToString("yyyy-MM-dd");
        client.Save(new LicenseData { Key = "OLD:eva@example.org:" + lapsed });
        Assert.False(client.IsLicensed);
        Assert.NotNull(client.KeyInfo(client.Load()));
        client.Save(new LicenseData { Key = "OLD:eva@example.org:" + graced });
        Assert.True(client.IsLicensed);
    }

    [Fact]
    public void ReminderIsDueEveryIntervalOfUnlicensedStartsOnly()
    {
        var client = Client(interval: 3);
        // With interval 3, the third and sixth unlicensed starts return true and each call raises
        // StartCount, here to 6; interval 0 never reminds.
        Assert.Equal(new[] { false, false, true, false, false, true }, Enumerable.Range(0, 6).Select(_ => client.CountStart()));
        Assert.Equal(6, client.Load().StartCount);
        Assert.False(Client(interval: 0).CountStart());

        // Activation resets the count to 0, and licensed starts are neither counted nor reminded.
        client.Activate("OLD:eva@example.org:", "eva@example.org");
        Assert.Equal(0, client.Load().StartCount);
        Assert.False(client.CountStart());
        Assert.Equal(0, client.Load().StartCount);
    }

    [Fact]
    public void RequestTextHasOneLinePerEntry()
    {
        var client = new LicenseClient(new LicenseClientOptions { Product = "Demo", AppName = "Demo-App", DataFolder = _folder, PartnerCode = " P7 " });
        var text = client.RequestText(new LicenseData
        {
            Name = "Eva", Company = "Firma", Address = "Gasse 1\r\n1010 Wien\nÖsterreich", Email = "eva@example.org", StartCount = 4
        }, "2.1");
        // Line breaks in the address are flattened onto one line, no plan gives "Standard", the
        // partner code is trimmed, and lines are joined with Environment.NewLine.
        Assert.Equal(new[]
        {
            "Bitte senden Sie mir einen Lizenzschlüssel für Demo-App.", "", "Name: Eva", "Firma: Firma",
            "Adresse: Gasse 1, 1010 Wien Österreich", "E-Mail: eva@example.org", "Version: 2.1", "Programmstarts: 4",
            "Lizenzform: Standard", "Partner: P7"
        }, text.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
    }

    [Fact]
    public async Task LicenceApiGivesPlansAndRefusesRequestsAndRenewals()
    {
        var client = Client();
        var plans = await client.GetPlansAsync();
        Assert.Contains(plans, p => p.IsDefault && p.RequiresPayment);

        // The server's refusal comes back as Sent false with an error pointing to e-mail, not as
        // an exception.
        var result = await client.RequestAsync(new LicenseData { Name = "Eva" }, "eva@example.org", "2.1", plans[0].Id);
        Assert.False(result.Sent);
        Assert.Contains("per E-Mail", result.Error);

        client.Save(new LicenseData { Key = "OLD:eva@example.org:" + DateTime.UtcNow.AddDays(30).ToString("yyyy-MM-dd") });
        // A refresh that does not succeed still stamps RefreshedUtc.
        Assert.False(await client.RefreshAsync());
        Assert.NotNull(client.Load().RefreshedUtc);

        // An unknown path surfaces as HttpRequestException, while text that is not a URL leaves
        // the client unconfigured and makes its calls throw InvalidOperationException.
        await Assert.ThrowsAsync<HttpRequestException>(() => Client(_server.Url + "/nichts").RequestAsync(new LicenseData(), "e@x.org", "1"));
        var offline = Client("kein url");
        Assert.False(offline.IsConfigured);
        await Assert.ThrowsAsync<InvalidOperationException>(() => offline.GetPlansAsync());
    }
}

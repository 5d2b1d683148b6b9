/*
 * Exercises FeedbackClient over HTTP against the shared StubServer. Each test instance uses its
 * own random product and temp folder, so its entries, votes and confirmed addresses stay apart
 * from those of other tests. Identities are built as licence identities (address plus key), device
 * identities (kept in the folder) or verified-email identities (kept in the folder per product).
 * The tests check submitting and listing, comments, moves and downloads, votes, update
 * subscriptions, e-mail confirmation, how unreachable or refusing servers are reported, and the
 * static attachment helpers.
 */
using System.Net;
using System.Text;
using WelnoTix.Feedback.Client;
using Xunit;

namespace WelnoTix.Tests;

[Collection("server")]
public sealed class FeedbackClientTests : IDisposable
{
    /// <summary>
    /// Image bytes that the forms tests reuse as well; the tests rely on the server classifying
    /// them as an image.
    /// </summary>
    internal static readonly byte[] Png = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

    private readonly StubServer _server;
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "welnotix-fb-" + Guid.NewGuid().ToString("N"));
    private readonly string _product = "p" + Guid.NewGuid().ToString("N")[..8];

    public FeedbackClientTests(StubServer server) => _server = server;

    public void Dispose()
    {
        if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
    }

    /// <summary>
    /// Builds a client for this test's product; url overrides the server. AppVersion 2.1 is the
    /// version that GetAsync later reports for the entry.
    /// </summary>
    private FeedbackClient Client(FeedbackIdentity? identity, FeedbackBoard board = FeedbackBoard.Suggestions, string? url = null)
        => new(new FeedbackClientOptions { ServerUrl = url ?? _server.Url, Product = _product, Identity = identity, Board = board, AppVersion = "2.1" });

    /// <summary>Confirms an address the way a user does, with the code the stand-in wrote to its file.</summary>
    internal static async Task ConfirmAsync(FeedbackClient client, StubServer server, string email)
    {
        await client.RequestEmailCodeAsync(email);
        // Takes the last line that starts with the address and a space, so a newer code replaces
        // an older one; the code is the second space-separated field.
        var code = File.ReadAllLines(server.CodeFile).Last(l => l.StartsWith(email + " ")).Split(' ')[1];
        await client.ConfirmEmailAsync(email, code);
    }

    [Fact]
    public async Task SubmittedEntryIsListedAsOwnWithItsAttachments()
    {
        var client = Client(FeedbackIdentity.License("eva@example.org", "KEY"));
        var config = await client.GetConfigAsync();
        // The fixture's configuration offers both voting and file uploads.
        Assert.True(config.Voting && config.AcceptsFiles);
        var submission = new FeedbackSubmission { Name = "Eva", Text = "Bitte mehr Farben", IsBug = true, SubscribeUpdates = true };
        // One image and one text file are attached. The detail later marks only the first as an
        // image, and the text file is still stored as a plain attachment.
        submission.Images.Add(new FeedbackAttachment("bild.png", Png));
        submission.Images.Add(new FeedbackAttachment("log.txt", Encoding.UTF8.GetBytes("Protokoll")));
        await client.SubmitAsync(submission);
        Assert.True(submission.UpdatesSubscribed);

        var own = Assert.Single(await client.ListAsync(false));
        // A new entry starts in the column Eingang, and Mine is true for its sender.
        Assert.Equal(("Bitte mehr Farben", "Eingang", true), (own.Text, own.Status.Name, own.Mine));
        var detail = await client.GetAsync(own.Id);
        Assert.Equal(("2.1", "eva@example.org"), (detail.Version, detail.Email));
        Assert.Equal(new[] { ("bild.png", true), ("log.txt", false) }, detail.Attachments.Select(a => (a.FileName, a.IsImage)));
        Assert.Equal(Png, await client.GetImageAsync(own.Id, detail.Attachments[0].Id));

        // A device identity sees nothing with ListAsync(false), because false lists own entries
        // only. With true it lists every entry, and there the foreign one has Mine false. The
        // Support board of the same product stays empty, so boards are kept apart.
        var other = Client(FeedbackIdentity.Device(_folder));
        Assert.Empty(await other.ListAsync(false));
        Assert.False(Assert.Single(await other.ListAsync(true)).Mine);
        Assert.Empty(await Client(FeedbackIdentity.License("eva@example.org", "KEY"), FeedbackBoard.Support).ListAsync(true));
    }

    [Fact]
    public async Task CommentMoveAndDownloadWorkOnOwnEntriesOnly()
    {
        var client = Client(FeedbackIdentity.Device(_folder), FeedbackBoard.Support);
        var submission = new FeedbackSubmission { Text = "Absturz beim Speichern" };
        await client.SubmitAsync(submission);
        var id = Assert.Single(await client.ListAsync(false)).Id;
        // The comment carries one file; the entry is then moved into the single column marked
        // Done.
        await client.CommentAsync(id, "Eva", "Noch ein Detail", new[] { new FeedbackAttachment("a.txt", Encoding.UTF8.GetBytes("abc")) });
        var done = (await client.GetColumnsAsync()).Single(c => c.Done);
        await client.MoveAsync(id, done.Id);

        var detail = await client.GetAsync(id);
        Assert.Equal(done.Name, detail.Status.Name);
        // Moving into the done column sets DoneUtc and changes the status name to that column's
        // name.
        Assert.NotNull(detail.DoneUtc);
        var comment = Assert.Single(detail.Comments);
        Assert.Equal(("Eva", "Noch ein Detail", "a.txt"), (comment.Author, comment.Text, Assert.Single(comment.Attachments).FileName));
        var target = new MemoryStream();
        // Downloads the comment's first file by id into the stream and compares its bytes.
        await client.DownloadAsync(id, comment.Files[0].Id, target);
        Assert.Equal("abc", Encoding.UTF8.GetString(target.ToArray()));

        var stranger = Client(FeedbackIdentity.License("x@example.org", "K"), FeedbackBoard.Support);
        // Another licence identity may not move the entry. The error carries Forbidden and is not
        // marked unreachable, which is how a refusal is told apart from a network failure.
        var error = await Assert.ThrowsAsync<FeedbackException>(() => stranger.MoveAsync(id, done.Id));
        Assert.Equal(HttpStatusCode.Forbidden, error.StatusCode);
        Assert.False(error.IsUnreachable);
    }

    [Fact]
    public async Task VotesAndThePromptAnswerAreRecordedForLicensedOrConfirmedSenders()
    {
        var client = Client(FeedbackIdentity.License("eva@example.org", "KEY"));
        // true returns only the open votes; the fixture holds one open vote out of two, and Mine
        // is null until a vote is cast.
        var open = Assert.Single(await client.GetVotesAsync(true));
        Assert.Equal(2, (await client.GetVotesAsync(false)).Length);
        Assert.Null(open.Mine);
        await client.VoteAsync(open.Id, open.Options[1]);
        await client.AnswerVotePromptAsync(false);
        // Answering the vote prompt leaves the cast vote in place; Mine then holds the chosen
        // option string.
        Assert.Equal(open.Options[1], (await client.GetVotesAsync(true))[0].Mine);
        // An option that is not part of the vote is refused, and a device identity may not read
        // votes at all.
        await Assert.ThrowsAsync<FeedbackException>(() => client.VoteAsync(open.Id, "gibt es nicht"));
        await Assert.ThrowsAsync<FeedbackException>(() => Client(FeedbackIdentity.Device(_folder)).GetVotesAsync(true));
    }

    [Fact]
    public async Task UpdateInfosAreSubscribedAndUnsubscribedPerAddress()
    {
        var client = Client(FeedbackIdentity.License("eva@example.org", "KEY"));
        Assert.False((await client.GetUpdatesAsync()).Subscribed);
        // Subscribing takes only a name; the status shows that the address comes from the
        // identity.
        await client.SubscribeUpdatesAsync("Eva");
        var status = await client.GetUpdatesAsync();
        Assert.Equal((true, "eva@example.org"), (status.Subscribed, status.Email));
        await client.UnsubscribeUpdatesAsync();
        Assert.False((await client.GetUpdatesAsync()).Subscribed);
    }

    [Fact]
    public async Task ConfirmedAddressSurvivesANewClientAndAnUnknownTokenMustBeConfirmedAgain()
    {
        var identity = FeedbackIdentity.VerifiedEmail(_folder, _product);
        // A verified-email identity is not ready until an address is confirmed, and confirming
        // without a requested code fails.
        Assert.False(identity.IsReady);
        var client = Client(identity);
        await Assert.ThrowsAsync<FeedbackException>(() => client.ConfirmEmailAsync("eva@example.org", "000000x"));
        await ConfirmAsync(client, _server, "eva@example.org");
        Assert.True(identity.IsReady);

        // A new identity object on the same folder and product reads the confirmed address back as
        // ready, and the server accepts it.
        var again = FeedbackIdentity.VerifiedEmail(_folder, _product);
        Assert.Equal(("eva@example.org", true), (again.Email, again.IsReady));
        Assert.Empty(await Client(again).ListAsync(false));

        var elsewhere = FeedbackIdentity.VerifiedEmail(_folder, _product);
        // Same folder, but the client asks for another product. The server answers Unauthorized
        // for the stored token, and the identity then drops readiness but keeps the address.
        var error = await Assert.ThrowsAsync<FeedbackException>(() => new FeedbackClient(new FeedbackClientOptions { ServerUrl = _server.Url, Product = "anders", Identity = elsewhere }).ListAsync(false));
        Assert.True(error.IsUnauthorized);
        Assert.False(elsewhere.IsReady);
        Assert.Equal("eva@example.org", elsewhere.Email);
    }

    [Fact]
    public async Task UnreachableServerGivesNoStatus()
    {
        var error = await Assert.ThrowsAsync<FeedbackException>(() => Client(null, url: "http://127.0.0.1:1").GetConfigAsync());
        // An unreachable server gives no status code and sets IsUnreachable.
        Assert.Null(error.StatusCode);
        Assert.True(error.IsUnreachable);
        // A ServerUrl that is no URL leaves the client unconfigured, and an unknown entry id gives
        // NotFound.
        Assert.False(Client(null, url: "kein url").IsConfigured);
        Assert.Equal(HttpStatusCode.NotFound, (await Assert.ThrowsAsync<FeedbackException>(() => Client(FeedbackIdentity.Device(_folder)).GetAsync("fehlt"))).StatusCode);
    }

    /// <summary>
    /// IsImage looks only at the leading bytes. The four bytes of the first case count as an image
    /// even with trailing data. RIFF counts only with WEBP at offset 8, not WAVE. Two bytes alone
    /// are too few.
    /// </summary>
    [Theory]
    [InlineData(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0 }, true)]
    [InlineData(new byte[] { (byte)'R', (byte)'I', (byte)'F', (byte)'F', 0, 0, 0, 0, (byte)'W', (byte)'E', (byte)'B', (byte)'P' }, true)]
    [InlineData(new byte[] { (byte)'R', (byte)'I', (byte)'F', (byte)'F', 0, 0, 0, 0, (byte)'W', (byte)'A', (byte)'V', (byte)'E' }, false)]
    [InlineData(new byte[] { 0x89, 0x50 }, false)]
    public void ImagesAreToldByTheirFirstBytes(byte[] data, bool image) => Assert.Equal(image, FeedbackAttachments.IsImage(data));

    [Fact]
    public void SizesAreWrittenInKbBelowOneMegabyte()
    {
        // Below 1 048 576 bytes the size is shown in whole KB, at least 1, with any fraction
        // dropped: 0 bytes give 1 KB, and 1 048 575 bytes, 1023.999 KB, give 1023 KB. From there
        // on it switches to MB: 1 572 864 / 1 048 576 = 1.5 is written in the current culture's
        // number format, and 2 097 152 bytes are exactly 2 MB.
        Assert.Equal("1 KB", FeedbackAttachments.SizeText(0));
        Assert.Equal("1023 KB", FeedbackAttachments.SizeText(1_048_575));
        Assert.Equal(1.5.ToString("0.0") + " MB", FeedbackAttachments.SizeText(1_572_864));
        Assert.Equal("2 MB", FeedbackAttachments.SizeText(2_097_152));
    }
}

// STAND-IN SERVER (not the real one): a small stand-in for the licence API and the feedback API
// that the WelnoTix client libraries call. It is for the tests and the example host only, bound
// to 127.0.0.1. As a stand-in for a licence server it always refuses: no request is granted and
// no key is ever issued or renewed.
using System.Text.Json;

// Serves the plan list from plans.json and answers every licence request and refresh with a 400
// error. It runs the feedback API per board from feedback.json, holding entries, votes,
// subscriptions, codes and tokens in one FeedbackState guarded by locking that object. A group
// filter turns an unknown board into 404 and a thrown FeedbackError into a JSON error with its
// status. FeedbackState.Who reads the identity headers that each endpoint uses to decide
// ownership.
var app = WebApplication.Create(args);
var json = new JsonSerializerOptions(JsonSerializerDefaults.Web);
var plans = JsonSerializer.Deserialize<JsonElement>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "plans.json")));

// ----- licence API: /api/{product}/ -----
app.MapGet("/api/{product}/plans", (string product) => Results.Json(plans, json));
app.MapPost("/api/{product}/requests", (string product) =>
    Results.Json(new { error = "Dieser Server stellt keine Lizenzen aus. Bitte fordern Sie die Lizenz per E-Mail an." }, json, statusCode: 400));
app.MapPost("/api/{product}/refresh", (string product) =>
    Results.Json(new { error = "Dieser Server verlängert keine Lizenzschlüssel." }, json, statusCode: 400));

// ----- feedback API: /api/{product}/feedback/{board}/ -----
var boards = JsonSerializer.Deserialize<Dictionary<string, BoardData>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "feedback.json")), json)!;
var codeFile = app.Configuration["CodeFile"] ?? Path.Combine(Directory.GetCurrentDirectory(), "email-codes.txt");
var state = new FeedbackState();
var api = app.MapGroup("/api/{product}/feedback/{board}");
api.AddEndpointFilter(async (context, next) =>
{
    if (!boards.ContainsKey(((string)context.HttpContext.Request.RouteValues["board"]!).ToLowerInvariant()))
        return Error(404, "Dieses Board gibt es nicht.");
    try { return await next(context); }
    catch (FeedbackError e) { return Error(e.Status, e.Message); }
});

api.MapGet("/config", (string board) => Results.Json(boards[board].Config, json));
api.MapGet("/statuses", (string board) => Results.Json(boards[board].Statuses, json));
api.MapGet("/columns", (string board) => Results.Json(boards[board].Statuses, json));

api.MapGet("/entries", (string product, string board, bool all, HttpRequest request) =>
{
    var who = state.Who(product, request) ?? throw new FeedbackError(401, "Ohne Absender gibt es keine eigenen Beiträge.");
    lock (state)
        return Results.Json(state.Entries(product, board).Where(e => all || e.Owner == who.Owner)
            .OrderByDescending(e => e.LastActivityUtc).Select(e => e.Summary(Status(board, e.StatusId), who.Owner)).ToList(), json);
});

api.MapGet("/entries/{id}", (string product, string board, string id, HttpRequest request) =>
{
    var who = state.Who(product, request) ?? throw new FeedbackError(401, "Ohne Absender gibt es keine eigenen Beiträge.");
    lock (state)
    {
        var entry = state.Entry(product, board, id);
        entry.ReadBy.Add(who.Owner);
        return Results.Json(entry.Detail(Status(board, entry.StatusId), who.Owner), json);
    }
});

api.MapPost("/entries", (string product, string board, SubmitBody body, HttpRequest request) =>
{
    var who = state.Who(product, request);
    var config = boards[board].Config;
    if (string.IsNullOrWhiteSpace(body.Text)) throw new FeedbackError(400, "Der Text fehlt.");
    if (body.Text.Length > config.MaxTextLength) throw new FeedbackError(400, "Der Text ist zu lang.");
    var files = Files(config, body.Files);
    lock (state)
    {
        var now = DateTime.UtcNow;
        var entry = new Entry
        {
            Id = Guid.NewGuid().ToString("N")[..12], Owner = who?.Owner ?? "anonym:" + Guid.NewGuid().ToString("N"),
            Name = body.Name, Email = who?.Email is { Length: > 0 } email ? email : body.Email, Text = body.Text,
            Context = body.Context, IsBug = body.IsBug, Version = body.Version,
            StatusId = boards[board].Statuses.First(s => s.IsDefault).Id, CreatedUtc = now, LastActivityUtc = now, Files = files
        };
        entry.ReadBy.Add(entry.Owner);
        state.Entries(product, board).Add(entry);
        var subscribed = body.SubscribeUpdates && config.Updates && who?.Email is { Length: > 0 };
        if (subscribed) state.Subscriptions(product)[who!.Email] = body.Name;
        Console.WriteLine($"Neuer Beitrag {entry.Id} auf {product}/{board} mit {files.Count} Anhängen");
        return Results.Json(new { entry.Id, updatesSubscribed = subscribed }, json);
    }
});

api.MapPost("/entries/{id}/comments", (string product, string board, string id, CommentBody body, HttpRequest request) =>
{
    var who = state.Who(product, request) ?? throw new FeedbackError(401, "Ohne Absender kann nicht geantwortet werden.");
    if (string.IsNullOrWhiteSpace(body.Text)) throw new FeedbackError(400, "Der Text fehlt.");
    var files = Files(boards[board].Config, body.Files);
    lock (state)
    {
        var entry = state.Own(product, board, id, who);
        entry.Comments.Add(new Comment(body.Name.Length > 0 ? body.Name : entry.Name, DateTime.UtcNow, body.Text, files));
        entry.LastActivityUtc = DateTime.UtcNow;
        entry.ReadBy.Clear();
        entry.ReadBy.Add(who.Owner);
        return Results.Ok();
    }
});

api.MapPost("/entries/{id}/move", (string product, string board, string id, MoveBody body, HttpRequest request) =>
{
    var who = state.Who(product, request) ?? throw new FeedbackError(401, "Ohne Absender kann nicht verschoben werden.");
    var column = boards[board].Statuses.FirstOrDefault(s => s.Id == body.ColumnId) ?? throw new FeedbackError(400, "Diese Spalte gibt es nicht.");
    lock (state)
    {
        var entry = state.Own(product, board, id, who);
        entry.StatusId = column.Id;
        entry.DoneUtc = column.Done ? DateTime.UtcNow : null;
        entry.LastActivityUtc = DateTime.UtcNow;
        return Results.Ok();
    }
});

api.MapGet("/entries/{id}/files/{fileId}", (string product, string board, string id, string fileId, HttpRequest request) =>
{
    _ = state.Who(product, request) ?? throw new FeedbackError(401, "Ohne Absender gibt es keine Anhänge.");
    lock (state)
    {
        var entry = state.Entry(product, board, id);
        var file = entry.Files.Concat(entry.Comments.SelectMany(c => c.Files)).FirstOrDefault(f => f.Id == fileId)
            ?? throw new FeedbackError(404, "Diesen Anhang gibt es nicht.");
        return Results.Bytes(file.Data, "application/octet-stream", file.FileName);
    }
});

api.MapGet("/votes", (string product, string board, bool openOnly, HttpRequest request) =>
{
    var who = Voter(product, request);
    lock (state)
        return Results.Json(boards[board].Votings.Where(v => v.Open || !openOnly).Select(v => new
        {
            v.Id, v.Title, v.Description, v.Options, v.Open, mine = state.Votes.GetValueOrDefault((product, board, v.Id, who.Owner))
        }), json);
});

api.MapPost("/votes/prompt", (string product, string board, PromptBody body, HttpRequest request) =>
{
    var who = Voter(product, request);
    lock (state)
        state.PromptAnswers[(product, board, who.Owner)] = body.Yes;
    return Results.Ok();
});

api.MapPost("/votes/{id}", (string product, string board, string id, VoteBody body, HttpRequest request) =>
{
    var who = Voter(product, request);
    var voting = boards[board].Votings.FirstOrDefault(v => v.Id == id) ?? throw new FeedbackError(404, "Diese Abstimmung gibt es nicht.");
    if (!voting.Open) throw new FeedbackError(400, "Diese Abstimmung ist beendet.");
    if (!voting.Options.Contains(body.Option)) throw new FeedbackError(400, "Diese Möglichkeit gibt es nicht.");
    lock (state)
        state.Votes[(product, board, id, who.Owner)] = body.Option;
    return Results.Ok();
});

api.MapGet("/updates", (string product, HttpRequest request) =>
{
    var email = Addressee(product, request);
    lock (state)
        return Results.Json(new { subscribed = state.Subscriptions(product).ContainsKey(email), email }, json);
});

api.MapPost("/updates", (string product, UpdatesBody body, HttpRequest request) =>
{
    var email = Addressee(product, request);
    lock (state)
        state.Subscriptions(product)[email] = body.Name;
    return Results.Ok();
});

api.MapDelete("/updates", (string product, HttpRequest request) =>
{
    var email = Addressee(product, request);
    lock (state)
        state.Subscriptions(product).Remove(email);
    return Results.Ok();
});

// The e-mail sign-in is a plain stand-in: the code goes to the console and to the code file
// instead of into a mail.
api.MapPost("/email/code", (string product, EmailBody body) =>
{
    var email = body.Email.Trim().ToLowerInvariant();
    if (!email.Contains('@')) throw new FeedbackError(400, "Bitte eine gültige E-Mail-Adresse eingeben.");
    var code = System.Security.Cryptography.RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
    lock (state)
    {
        state.Codes[(product, email)] = code;
        File.AppendAllText(codeFile, email + " " + code + Environment.NewLine);
    }
    Console.WriteLine($"Bestätigungscode für {email}: {code}");
    return Results.Ok();
});

api.MapPost("/email/confirm", (string product, EmailBody body) =>
{
    var email = body.Email.Trim().ToLowerInvariant();
    lock (state)
    {
        if (state.Codes.GetValueOrDefault((product, email)) != body.Code.Trim())
            throw new FeedbackError(400, "Der Code stimmt nicht. Bitte fordern Sie einen neuen an.");
        state.Codes.Remove((product, email));
        var token = Guid.NewGuid().ToString("N");
        state.Tokens[(product, token)] = email;
        return Results.Json(new { token }, json);
    }
});

app.Run();

IResult Error(int status, string text) => Results.Json(new { error = text }, json, statusCode: status);

StatusData Status(string board, string id) => boards[board].Statuses.First(s => s.Id == id);

// Votes need a licence or a confirmed address, and so do update infos.
Who Voter(string product, HttpRequest request)
    => state.Who(product, request) is { Email.Length: > 0 } who ? who : throw new FeedbackError(403, "Abstimmen können Sie mit einer Lizenz oder mit einer bestätigten E-Mail-Adresse.");

string Addressee(string product, HttpRequest request)
    => state.Who(product, request) is { Email.Length: > 0 } who ? who.Email : throw new FeedbackError(403, "Update-Infos gibt es nur an eine Lizenz- oder bestätigte Adresse.");

List<StoredFile> Files(ConfigData config, List<FileBody>? files)
{
    files ??= [];
    if (files.Count > config.FilesPerPost) throw new FeedbackError(400, $"Höchstens {config.FilesPerPost} Anhänge.");
    if (files.Any(f => f.Data.Length > config.FileBytes)) throw new FeedbackError(400, "Ein Anhang ist zu groß.");
    var stored = files.Select(f => new StoredFile(Guid.NewGuid().ToString("N")[..8], f.FileName, f.Data, IsImage(f.Data))).ToList();
    if (!config.AcceptsFiles && stored.Any(f => !f.IsImage)) throw new FeedbackError(400, "Es werden nur Bilder angenommen.");
    return stored;
}

static bool IsImage(byte[] d) =>
    d.AsSpan().StartsWith(new byte[] { 0x89, 0x50, 0x4E, 0x47 }) || d.AsSpan().StartsWith(new byte[] { 0xFF, 0xD8, 0xFF })
    || d.AsSpan().StartsWith("GIF8"u8) || d.AsSpan().StartsWith("BM"u8);

sealed class FeedbackError(int status, string message) : Exception(message)
{
    public int Status { get; } = status;
}

sealed record ConfigData(bool Voting, int FilesPerPost, int FileBytes, bool AcceptsFiles, int MaxTextLength, bool Updates);
sealed record StatusData(string Id, string Name, string Color, bool Done, bool IsDefault);
sealed record VotingData(string Id, string Title, string Description, string[] Options, bool Open);
sealed record BoardData(ConfigData Config, StatusData[] Statuses, VotingData[] Votings);
sealed record FileBody(string FileName, byte[] Data);
sealed record SubmitBody(string Name, string Email, string Text, string Context, bool IsBug, bool SubscribeUpdates, string Version, List<FileBody>? Files);
sealed record CommentBody(string Name, string Text, List<FileBody>? Files);
sealed record MoveBody(string ColumnId);
sealed record VoteBody(string Option);
sealed record PromptBody(bool Yes);
sealed record UpdatesBody(string Name);
sealed record EmailBody(string Email, string Code = "");
sealed record StoredFile(string Id, string FileName, byte[] Data, bool IsImage)
{
    public object Info => new { Id, FileName, Size = (long)Data.Length, IsImage };
}
sealed record Comment(string Author, DateTime CreatedUtc, string Text, List<StoredFile> Files);

/// <summary>Who sends: the owner key the entries are kept under, and the address, if any.</summary>
sealed record Who(string Owner, string Email);

sealed class Entry
{
    public string Id = "", Owner = "", Name = "", Email = "", Text = "", Context = "", Version = "", StatusId = "";
    public bool IsBug;
    public DateTime CreatedUtc, LastActivityUtc;
    public DateTime? DoneUtc;
    public List<StoredFile> Files = [];
    public List<Comment> Comments = [];
    public HashSet<string> ReadBy = [];

    public object Summary(StatusData status, string owner) => new
    {
        Id, Text, Status = status, CreatedUtc, LastActivityUtc, CommentCount = Comments.Count, Mine = owner == Owner, Name, Email,
        Unread = owner == Owner && !ReadBy.Contains(owner)
    };

    public object Detail(StatusData status, string owner) => new
    {
        Id, Text, Status = status, CreatedUtc, DoneUtc, Mine = owner == Owner, Name, Email, Version,
        Comments = Comments.Select(c => new
        {
            c.Author, FromTeam = false, c.CreatedUtc, c.Text,
            Images = c.Files.Where(f => f.IsImage).Select(f => f.Info), Files = c.Files.Where(f => !f.IsImage).Select(f => f.Info)
        }),
        Attachments = Files.Select(f => f.Info)
    };
}

/// <summary>Everything the stand-in keeps, in memory only.</summary>
sealed class FeedbackState
{
    private readonly Dictionary<(string, string), List<Entry>> _entries = [];
    private readonly Dictionary<string, Dictionary<string, string>> _subscriptions = [];
    public readonly Dictionary<(string Product, string Token), string> Tokens = [];
    public readonly Dictionary<(string Product, string Email), string> Codes = [];
    public readonly Dictionary<(string, string, string, string), string> Votes = [];
    public readonly Dictionary<(string, string, string), bool> PromptAnswers = [];

    public List<Entry> Entries(string product, string board)
        => _entries.TryGetValue((product, board), out var list) ? list : _entries[(product, board)] = [];

    public Dictionary<string, string> Subscriptions(string product)
        => _subscriptions.TryGetValue(product, out var set) ? set : _subscriptions[product] = [];

    public Entry Entry(string product, string board, string id)
        => Entries(product, board).FirstOrDefault(e => e.Id == id) ?? throw new FeedbackError(404, "Diesen Beitrag gibt es nicht.");

    public Entry Own(string product, string board, string id, Who who)
        => Entry(product, board, id) is var entry && entry.Owner == who.Owner ? entry : throw new FeedbackError(403, "Das ist nicht Ihr Beitrag.");

    /// <summary>
    /// The sender from the identity headers, or null without any. A licence counts by its address
    /// (the stand-in checks no keys); an unknown e-mail token gives 401.
    /// </summary>
    public Who? Who(string product, HttpRequest request)
    {
        string Header(string name) => request.Headers[name].ToString();
        var email = Header("X-Feedback-Email").Trim().ToLowerInvariant();
        var token = Header("X-Feedback-Token");
        switch (Header("X-Feedback-Identity"))
        {
            case "License" when email.Length > 0 && token.Length > 0:
                return new("lizenz:" + email, email);
            case "Email":
                lock (this)
                    return Tokens.TryGetValue((product, token), out var confirmed)
                        ? new("email:" + confirmed, confirmed)
                        : throw new FeedbackError(401, "Bitte bestätigen Sie Ihre E-Mail-Adresse.");
            case "Device" when token.Length > 0:
                return new("gerät:" + token, "");
            default:
                return null;
        }
    }
}

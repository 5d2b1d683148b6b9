using System.Text.Json;

namespace WelnoTix.Feedback.Client;

/// <summary>
/// Who sends: a licence, a confirmed e-mail address or this device. The client sends it with
/// every request, so the server finds the sender's own entries.
/// </summary>
public abstract class FeedbackIdentity
{
    private protected FeedbackIdentity() { }

    public abstract FeedbackIdentityKind Kind { get; }

    /// <summary>The sender's address; empty for a device.</summary>
    public abstract string Email { get; }

    /// <summary>What proves the identity to the server: the licence key, the sign-in token or the device id.</summary>
    internal abstract string Token { get; }

    public static FeedbackIdentity License(string email, string key) => new LicenseIdentity(email, key);

    public static VerifiedEmailIdentity VerifiedEmail(string dataFolder, string product) => new(dataFolder, product);

    public static FeedbackIdentity Device(string dataFolder) => new DeviceIdentity(dataFolder);

    private sealed class LicenseIdentity(string email, string key) : FeedbackIdentity
    {
        public override FeedbackIdentityKind Kind => FeedbackIdentityKind.License;
        public override string Email => email;
        internal override string Token => key;
    }

    /// <summary>Keeps a generated id in the data folder, so the device stays the same across starts.</summary>
    private sealed class DeviceIdentity : FeedbackIdentity
    {
        private readonly string _id;

        public DeviceIdentity(string dataFolder)
        {
            var path = Path.Combine(dataFolder, "feedback-device.txt");
            _id = File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty;
            if (_id.Length == 0)
            {
                _id = Guid.NewGuid().ToString("N");
                Directory.CreateDirectory(dataFolder);
                File.WriteAllText(path, _id);
            }
        }

        public override FeedbackIdentityKind Kind => FeedbackIdentityKind.Device;
        public override string Email => string.Empty;
        internal override string Token => _id;
    }
}

/// <summary>
/// An e-mail address confirmed with a code. The address and the server's token are kept in a file
/// in the data folder, so the address stays confirmed across starts.
/// </summary>
public sealed class VerifiedEmailIdentity : FeedbackIdentity
{
    private readonly string _path;
    private Saved _saved = new();

    internal VerifiedEmailIdentity(string dataFolder, string product)
    {
        _path = Path.Combine(dataFolder, "feedback-email-" + product.Trim().ToLowerInvariant() + ".json");
        try
        {
            if (File.Exists(_path))
            {
                _saved = JsonSerializer.Deserialize<Saved>(File.ReadAllText(_path)) ?? new Saved();
            }
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            // A damaged file means: not confirmed yet.
        }
    }

    public override FeedbackIdentityKind Kind => FeedbackIdentityKind.Email;
    public override string Email => _saved.Email;
    internal override string Token => _saved.Token;

    /// <summary>Whether the address is confirmed, so requests need no sign-in first.</summary>
    public bool IsReady => _saved.Token.Length > 0;

    internal void Confirm(string email, string token) => Store(new Saved { Email = email, Token = token });

    /// <summary>The server no longer knows the token: the address stays, the confirmation goes.</summary>
    internal void Forget() => Store(new Saved { Email = _saved.Email });

    private void Store(Saved saved)
    {
        _saved = saved;
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(saved));
    }

    private sealed class Saved
    {
        public string Email { get; set; } = string.Empty;
        public string Token { get; set; } = string.Empty;
    }
}

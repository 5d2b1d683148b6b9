/*
 * Holds an attached file's name and bytes, detects image formats from the leading bytes, and turns
 * byte counts into KB or MB text.
 */
namespace WelnoTix.Feedback.Client;

public sealed record FeedbackAttachment(string FileName, byte[] Data)
{
    public bool IsImage => FeedbackAttachments.IsImage(Data);
}

public static class FeedbackAttachments
{
    /// <summary>JPEG / PNG / GIF / BMP / WEBP — WIC-decodierbare Formate.</summary>
    public static bool IsImage(ReadOnlySpan<byte> data) =>
        data.StartsWith(new byte[] { 0x89, 0x50, 0x4E, 0x47 })
        || data.StartsWith(new byte[] { 0xFF, 0xD8, 0xFF })
        || data.StartsWith("GIF8"u8)
        || data.StartsWith("BM"u8)
        || (data.Length >= 12 && data.StartsWith("RIFF"u8) && data.Slice(8, 4).SequenceEqual("WEBP"u8));

    /// <summary>
    /// Below 1 MiB this shows whole KB, at least 1 (500 bytes gives 1 KB); 1,572,864 bytes gives
    /// 1.5 MB, and exact multiples drop the decimal (2,097,152 gives 2 MB).
    /// </summary>
    public static string SizeText(long bytes) =>
        bytes < 1_048_576 ? Math.Max(1, bytes / 1024) + " KB"
        : (bytes / 1024.0 / 1024.0).ToString(bytes % 1_048_576 == 0 ? "0" : "0.0") + " MB";
}

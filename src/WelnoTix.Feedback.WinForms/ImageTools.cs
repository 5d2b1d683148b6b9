using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using WelnoTix.Feedback.Client;
using WelnoTix.Localization;

namespace WelnoTix.Feedback.WinForms;

/// <summary>Bilder und Dateien als Anhänge: laden, verkleinern, Vorschaubilder, Bildschirmfotos.</summary>
public static class ImageTools
{
    private static readonly string[] ImageExtensions = [".png", ".jpg", ".jpeg", ".gif", ".bmp"];

    /// <summary>Ob der Dateiname ein Bild nennt.</summary>
    public static bool IsImageFile(string path)
        => ImageExtensions.Contains(Path.GetExtension(path).ToLowerInvariant());

    /// <summary>
    /// Ein Bild als Anhang. Ein zu großes Bild wird neu codiert, bis es passt; eine Datei, die
    /// sich nicht als Bild lesen lässt, ergibt einen Fehlertext.
    /// </summary>
    public static (FeedbackAttachment? Attachment, string? Error) FromFile(string path, int maxBytes)
    {
        var (attachment, error) = FromAnyFile(path, int.MaxValue);
        if (attachment is null)
            return (null, error);
        using var image = attachment.IsImage ? Load(attachment.Data) : null;
        if (image is null)
            return (null, L.T("{0} ist kein lesbares Bild.", Path.GetFileName(path)));
        return attachment.Data.Length <= maxBytes
            ? (attachment, null)
            : (FromImage(image, Path.GetFileNameWithoutExtension(path), maxBytes), null);
    }

    /// <summary>Eine beliebige Datei als Anhang, unverändert, höchstens <paramref name="maxBytes"/> groß.</summary>
    public static (FeedbackAttachment? Attachment, string? Error) FromAnyFile(string path, int maxBytes)
    {
        var name = Path.GetFileName(path);
        try
        {
            if (new FileInfo(path).Length > maxBytes)
                return (null, L.T("{0} ist zu groß (höchstens {1}).", name, FeedbackAttachments.SizeText(maxBytes)));
            return (new FeedbackAttachment(name, File.ReadAllBytes(path)), null);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return (null, L.T("{0} konnte nicht gelesen werden: {1}", name, ex.Message));
        }
    }

    /// <summary>
    /// Ein Bild als Anhang: PNG, wenn es passt, sonst JPEG, notfalls verkleinert, bis es
    /// höchstens <paramref name="maxBytes"/> groß ist.
    /// </summary>
    public static FeedbackAttachment FromImage(Image image, string name, int maxBytes)
    {
        var png = Encode(image, ImageFormat.Png);
        if (png.Length <= maxBytes)
            return new FeedbackAttachment(name + ".png", png);
        var jpeg = Encode(image, ImageFormat.Jpeg);
        for (var scale = 0.75; jpeg.Length > maxBytes && image.Width * scale >= 16; scale *= 0.75)
        {
            using var smaller = new Bitmap(image, new Size((int)(image.Width * scale), (int)(image.Height * scale)));
            jpeg = Encode(smaller, ImageFormat.Jpeg);
        }
        return new FeedbackAttachment(name + ".jpg", jpeg);
    }

    /// <summary>Das Bild aus den Bytes, oder null, wenn sie sich nicht als Bild lesen lassen.</summary>
    public static Image? Load(byte[] data)
    {
        try
        {
            using var stream = new MemoryStream(data);
            using var image = Image.FromStream(stream);
            // A copy, so the image no longer needs the stream.
            return new Bitmap(image);
        }
        catch (Exception ex) when (ex is ArgumentException or ExternalException or OutOfMemoryException)
        {
            return null;
        }
    }

    /// <summary>Ein Vorschaubild der Größe <paramref name="size"/>; ohne Bild eine leere graue Fläche.</summary>
    public static Image Thumbnail(Image? image, Size size)
    {
        var thumb = new Bitmap(size.Width, size.Height);
        using var g = Graphics.FromImage(thumb);
        g.Clear(SystemColors.ControlLight);
        if (image is not null)
        {
            var scale = Math.Min((double)size.Width / image.Width, (double)size.Height / image.Height);
            var w = Math.Max(1, (int)(image.Width * scale));
            var h = Math.Max(1, (int)(image.Height * scale));
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.DrawImage(image, (size.Width - w) / 2, (size.Height - h) / 2, w, h);
        }
        return thumb;
    }

    /// <summary>Ein Vorschaubild für eine Datei ohne Bild: ein Blatt mit ihrer Endung.</summary>
    public static Image FileThumbnail(string fileName, Size size)
    {
        var thumb = new Bitmap(size.Width, size.Height);
        using var g = Graphics.FromImage(thumb);
        g.Clear(Color.Transparent);
        var page = new Rectangle(size.Width / 4, 2, size.Width / 2, size.Height - 4);
        g.FillRectangle(Brushes.White, page);
        g.DrawRectangle(Pens.Gray, page);
        var extension = Path.GetExtension(fileName).TrimStart('.').ToUpperInvariant();
        using var font = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Bold);
        using var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        g.DrawString(extension.Length > 0 ? extension : "?", font, Brushes.DimGray, page, format);
        return thumb;
    }

    /// <summary>Ein Bildschirmfoto des Fensters, ohne Fenster des ganzen Bildschirms.</summary>
    public static Bitmap Capture(Form? form)
    {
        // Only the part on the screen: X11 refuses a capture that reaches beyond it.
        var bounds = form is null ? Screen.PrimaryScreen.Bounds : Rectangle.Intersect(form.Bounds, SystemInformation.VirtualScreen);
        var shot = new Bitmap(Math.Max(1, bounds.Width), Math.Max(1, bounds.Height));
        using var g = Graphics.FromImage(shot);
        g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
        return shot;
    }

    private static byte[] Encode(Image image, ImageFormat format)
    {
        using var stream = new MemoryStream();
        image.Save(stream, format);
        return stream.ToArray();
    }
}

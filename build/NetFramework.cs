// What .NET Framework 4.8 and Mono lack of the newer API that the WinForms parts call.
#if NETFRAMEWORK
using System.Net.Mail;
using System.Runtime.CompilerServices;

namespace System.Collections.Generic
{
    [Microsoft.CodeAnalysis.Embedded]
    internal sealed class ReferenceEqualityComparer : IEqualityComparer<object?>
    {
        public static ReferenceEqualityComparer Instance { get; } = new();
        public new bool Equals(object? x, object? y) => ReferenceEquals(x, y);
        public int GetHashCode(object? obj) => RuntimeHelpers.GetHashCode(obj!);
    }
}

namespace WelnoTix
{
    [Microsoft.CodeAnalysis.Embedded]
    internal static class NetFrameworkExtensions
    {
        private static readonly ConditionalWeakTable<TextBox, string> Placeholders = new();

        extension(MailAddress)
        {
            public static bool TryCreate(string address, out MailAddress? result)
            {
                try { result = new MailAddress(address); return true; }
                catch (Exception e) when (e is FormatException or ArgumentException)
                { result = null; return false; }
            }
        }

        // Mono's TextBox has no placeholder; the text is only kept.
        extension(TextBox textBox)
        {
            public string PlaceholderText
            {
                get => Placeholders.TryGetValue(textBox, out var text) ? text : string.Empty;
                set { Placeholders.Remove(textBox); Placeholders.Add(textBox, value); }
            }
        }
    }
}
#endif

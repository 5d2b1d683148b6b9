// Lets Polyfill mark its internal types as embedded, so they do not clash between parts that
// see each other's internals (InternalsVisibleTo).
namespace Microsoft.CodeAnalysis { [Embedded] internal sealed partial class EmbeddedAttribute : System.Attribute { } }

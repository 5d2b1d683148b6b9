using System.Security.Cryptography;

namespace WelnoTix.Licensing;

/// <summary>
/// Die öffentlichen Schlüssel (RSA, als XML), mit denen signierte Lizenzschlüssel geprüft werden.
/// Ein Schlüssel gilt, wenn einer von ihnen seine Signatur bestätigt.
/// </summary>
public sealed class LicensePublicKeys
{
    private readonly string[] _keys;

    public LicensePublicKeys(params string[] xmlKeys) => _keys = xmlKeys;

    /// <summary>Bestätigt einer der Schlüssel die Signatur (SHA-256, PKCS#1)?</summary>
    internal bool Verify(byte[] data, byte[] signature)
    {
        foreach (var xml in _keys)
        {
            try
            {
                using var rsa = new RSACryptoServiceProvider();
                rsa.FromXmlString(xml);
                if (rsa.VerifyData(data, CryptoConfig.MapNameToOID("SHA256"), signature))
                {
                    return true;
                }
            }
            catch (CryptographicException)
            {
                // A damaged public key verifies nothing.
            }
        }
        return false;
    }
}

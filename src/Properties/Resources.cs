// The maker's RSA public key for license files, AES-encrypted, is not part of this source.
// PublicKey stays empty: no key is made, nothing is decoded, and no plain text stands in its
// place. LicenseFile.Validate therefore refuses every license file.
namespace HistcopySettings.Properties
{
    internal static class Resources
    {
        public static byte[] PublicKey { get; } = [];
    }
}

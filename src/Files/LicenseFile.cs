/*
 * Reads and checks an XML license file whose root element is License. GetText turns the child
 * element values into a readable multi-line summary and checks nothing. The three-argument
 * Validate requires all seven child elements and two parseable dates. It then checks the Base64
 * Signature as an RSA-PSS SHA-256 signature over the other six values, using a public key that
 * Decrypt recovers from an AES-encrypted resource. The one-argument Validate also requires today
 * to fall inside the inclusive date range, and any exception during loading or verification yields
 * false.
 */
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using HistcopySettings.Properties;

namespace HistcopySettings.Files;

internal static class LicenseFile
{
    #region 公開静的メソッド

    /// <summary>
    /// ライセンスファイルの情報を返す。
    /// </summary>
    /// <param name="fileName">ライセンスファイル名</param>
    /// <returns>情報</returns>
    public static string GetText(string fileName)
    {
        // There is no try block here, so a missing or malformed file throws. A missing root or
        // child element only leaves that value blank, through the null-conditional chain.
        var element = XDocument.Load(fileName).Element("License");
        return $"ライセンスID: {element?.Element("Id")?.Value}\n"
            + $"ライセンス名: {element?.Element("Name")?.Value}\n"
            + $"使用許諾者名: {element?.Element("Licensee")?.Value}\n"
            + $"数量: {element?.Element("Quantity")?.Value}\n"
            + $"有効期間: {element?.Element("BeginDate")?.Value} ～ {element?.Element("EndDate")?.Value}";
    }

    /// <summary>
    /// ライセンスファイルを検証する。
    /// </summary>
    /// <param name="fileName">ライセンスファイル名</param>
    /// <returns>true：検証成功　false：検証失敗</returns>
    public static bool Validate(string fileName)
    {
        var today = DateTime.Today;
        // Short-circuiting compares the dates only after the signature checks out. An EndDate with
        // no time part parses to midnight, which equals Today on that day, so the last day still
        // counts as valid.
        return Validate(fileName, out var beginDate, out var endDate) && today >= beginDate && today <= endDate;
    }

    #endregion

    #region プライベート静的メンバ

    /// <summary>
    /// 32 bytes, so Decrypt runs AES-256. Bytes 8 through 23 of this same array also serve as the
    /// 16-byte IV.
    /// </summary>
    private static readonly byte[] _aesKey =
    [
        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
    ];

    /// <summary>
    /// ライセンスファイルを検証する。
    /// </summary>
    /// <param name="fileName">ライセンスファイル名</param>
    /// <param name="beginDate">開始日</param>
    /// <param name="endDate">終了日</param>
    /// <returns>true：検証成功　false：検証失敗</returns>
    public static bool Validate(string fileName, out DateTime beginDate, out DateTime endDate)
    {
        // Out parameters must be assigned on every return path, so failures return these defaults
        // unless a TryParse below has already overwritten them.
        beginDate = default;
        endDate = default;

        try
        {
            var element = XDocument.Load(fileName).Element("License");

            if (element == null)
            {
                return false;
            }

            var id = element.Element("Id")?.Value;
            var name = element.Element("Name")?.Value;
            var licensee = element.Element("Licensee")?.Value;
            var quantity = element.Element("Quantity")?.Value;
            var beginDateString = element.Element("BeginDate")?.Value;
            var endDateString = element.Element("EndDate")?.Value;
            var signature = element.Element("Signature")?.Value;

            if (id == null || name == null || licensee == null || quantity == null || beginDateString == null || endDateString == null || signature == null || !DateTime.TryParse(beginDateString, out beginDate) || !DateTime.TryParse(endDateString, out endDate))
            {
                return false;
            }

            using var rsa = RSA.Create();

            rsa.ImportRSAPublicKey(Decrypt(Resources.PublicKey), out _);
            // The signed message is the six raw strings joined by commas in this fixed order. It
            // uses the date strings as written rather than the parsed dates, so changing any
            // character, including a date's format, makes verification fail.
            var data = string.Join(',', new[] { id, name, licensee, quantity, beginDateString, endDateString });
            var dataArray = Encoding.UTF8.GetBytes(data);
            // Malformed Base64 throws FormatException, which the catch below turns into false.
            var signatureArray = Convert.FromBase64String(signature);

            return rsa.VerifyData(dataArray, signatureArray, HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
        }
        catch
        {
            // NOP
        }

        // Reached only when an exception was caught.
        return false;
    }

    /// <summary>
    /// Aes.Create defaults to CBC mode with PKCS7 padding. The whole ciphertext streams through
    /// CryptoStream into memory, and a wrong key or bad padding throws CryptographicException,
    /// which reaches Validate's catch.
    /// </summary>
    private static byte[] Decrypt(byte[] data)
    {
        using var aes = System.Security.Cryptography.Aes.Create();
        using var decryptor = aes.CreateDecryptor(_aesKey, _aesKey.AsSpan(8, 16).ToArray());
        using var memoryStream = new MemoryStream(data);
        using var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
        using var writeStream = new MemoryStream();
        cryptoStream.CopyTo(writeStream);

        return writeStream.ToArray();
    }

    #endregion
}

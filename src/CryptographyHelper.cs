using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.ServiceModel.Web;
/// <summary>
/// Rijndael in CBC mode with 128-bit blocks, with base64 text on the outside. DecryptText only
/// accepts output of EncryptText made with the same key and IV strings.
/// </summary>
public class CryptographyHelper
{
    //The block size of the encryption algorithm in bits.
    //We divide this by 8 within the code below to get the equivalent number of bytes.
    private string _key;
    private string _iv;
    private int _blockSize = 128;

    public CryptographyHelper(string key, string iv)
    {
        _key = key;
        _iv = iv;
    }
    /// <summary>
    /// Encrypts the plain text.
    /// </summary>
    /// <param name="plainText">The plain text.</param>
    /// <returns>Return encrypted String</returns>
    public string EncryptText(string plainText)
    {
        // Instantiate the cipher with the cypher key and initialization vector.
        RijndaelManaged cipher = CreateRijndael();
        ICryptoTransform encryptor = cipher.CreateEncryptor(cipher.Key, cipher.IV);

        // Instantiate the streams and variables.
        string cipherText = null;

        using (MemoryStream destStream = new MemoryStream())
        {
            using (CryptoStream csEncrypt = new CryptoStream(destStream, encryptor, CryptoStreamMode.Write))
            {
                int bytesRead = 0;
                // 128 / 8 = 16 bytes per read. The last Read returns 0 and writes nothing, which
                // ends the loop.
                int encryptedByteCount = cipher.BlockSize / 8;
                byte[] buffer = new byte[encryptedByteCount];

                using (MemoryStream srcStream = new MemoryStream(Encoding.UTF8.GetBytes(plainText)))
                {
                    do
                    {
                        bytesRead = srcStream.Read(buffer, 0, encryptedByteCount);
                        csEncrypt.Write(buffer, 0, bytesRead);

                    } while (bytesRead > 0);

                    srcStream.Close();
                }
                // Emits the padding, which always adds 1 to 16 bytes. For example, 20 plaintext
                // bytes give 32 ciphertext bytes and 44 base64 characters, and an empty string
                // still gives 16 bytes.
                csEncrypt.FlushFinalBlock();
                csEncrypt.Close();
            }

            // Convert byte array to base64 string and return

            cipherText = ByteArrToString(destStream.ToArray());
            destStream.Close();
        }
        return cipherText;

    }

    /// <summary>
    /// Decrypts the cipher text.
    /// </summary>
    /// <param name="cipherText">The cipher text.</param>
    /// <returns>Return decryted string</returns>
    public string DecryptText(string cipherText)
    {
        // Instantiate the cipher with the cypher key and initialization vector.
        RijndaelManaged cipher = CreateRijndael();
        ICryptoTransform decryptor = cipher.CreateDecryptor(cipher.Key, cipher.IV);

        // Instantiate the streams and variables.
        string returnText = null;

        // Invalid base64 throws FormatException here. A wrong key or corrupted data throws
        // CryptographicException at FlushFinalBlock. Both reach the caller.
        using (MemoryStream srcStream = new MemoryStream(StrToByteArray(cipherText)))
        {
            using (MemoryStream destStream = new MemoryStream())
            {
                int bytesRead = 0;
                int encryptedByteCount = cipher.BlockSize / 8;
                byte[] buffer = new byte[encryptedByteCount];

                using (CryptoStream csDecrypt = new CryptoStream(destStream, decryptor, CryptoStreamMode.Write))
                {
                    do
                    {
                        bytesRead = srcStream.Read(buffer, 0, encryptedByteCount);

                        csDecrypt.Write(buffer, 0, bytesRead);
                    } while (bytesRead > 0);

                    csDecrypt.FlushFinalBlock();
                    csDecrypt.Close();
                }

                // ToArray still works after the CryptoStream has closed destStream.
                returnText = Encoding.UTF8.GetString(destStream.ToArray());
                destStream.Close();
            }

            srcStream.Close();
        }

        return returnText;
    }

    /// <summary>
    /// Key and IV are the raw UTF-8 bytes of the strings. The key must come to 16, 24 or 32 bytes
    /// and the IV to exactly 16, or setting them throws. Padding is the default PKCS7.
    /// </summary>
    private RijndaelManaged CreateRijndael()
    {
        return new RijndaelManaged()
        {
            BlockSize = _blockSize,
            Mode = CipherMode.CBC,
            Key = Encoding.UTF8.GetBytes(_key),
            IV = Encoding.UTF8.GetBytes(_iv)
        };
    }

    private byte[] StrToByteArray(string str)
    {
        return Convert.FromBase64String(str);
    }

    private string ByteArrToString(byte[] byteArr)
    {
        return Convert.ToBase64String(byteArr);
    }
}

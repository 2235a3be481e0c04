using System;
using System.Security.Cryptography;
using System.Text;

public static class Crypto
{
    /// <summary>
    /// AES-256 (CBC, PKCS7) of the UTF-8 text. The key is the SHA-256 hash of the UTF-8 shared key;
    /// the result is Base64 of a random 16-byte IV followed by the cipher text.
    /// </summary>
    public static string EncryptStringAES(string plainText, string key)
    {
        using (Aes aes = Aes.Create())
        using (SHA256 sha = SHA256.Create())
        {
            aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            aes.GenerateIV();

            byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
            byte[] cipherBytes;
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
            }

            byte[] output = new byte[aes.IV.Length + cipherBytes.Length];
            Buffer.BlockCopy(aes.IV, 0, output, 0, aes.IV.Length);
            Buffer.BlockCopy(cipherBytes, 0, output, aes.IV.Length, cipherBytes.Length);
            return Convert.ToBase64String(output);
        }
    }

    /// <summary>
    /// MD5 of the UTF-8 text as 32 lower-case hex digits.
    /// </summary>
    public static string GenerateMD5(string input)
    {
        using (MD5 md5 = MD5.Create())
        {
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
            StringBuilder sb = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}

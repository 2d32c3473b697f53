using System;
using System.Security.Cryptography;
using System.Text;

namespace Obbezo.WM.Classses
{
    /// <summary>
    /// The password kept on an NFC login tag: AES with the app's fixed key, as Base64 text.
    /// EncryptString (the tag writer) and DecryptString (the login) must use the same key.
    /// </summary>
    public static class Password
    {
        static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("Obbezo.WM NFC login"));

        public static string EncryptString(string text)
        {
            using var aes = Aes.Create();
            aes.Key = Key;
            var iv = aes.IV;
            var data = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), iv);
            var all = new byte[iv.Length + data.Length];
            iv.CopyTo(all, 0);
            data.CopyTo(all, iv.Length);
            return Convert.ToBase64String(all);
        }

        public static string DecryptString(string text)
        {
            var all = Convert.FromBase64String(text);
            using var aes = Aes.Create();
            aes.Key = Key;
            return Encoding.UTF8.GetString(aes.DecryptCbc(all.AsSpan(16), all.AsSpan(0, 16)));
        }
    }
}

// Stands in for the app's web site backend: the keyed encoding (XOR with the shared key, then Base64)
// that the app uses for data and user names where ConstantsCommon.encryptData / encryptUsername say so.
using System;
using System.Text;

namespace WpServer
{
    public static class Codec
    {
        public static string Encode(string text, string key)
        {
            return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(text), key));
        }

        public static string Decode(string text, string key)
        {
            return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(text), key));
        }

        static byte[] Xor(byte[] data, string key)
        {
            byte[] k = Encoding.UTF8.GetBytes(key);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] ^= k[i % k.Length];
            }
            return data;
        }
    }
}

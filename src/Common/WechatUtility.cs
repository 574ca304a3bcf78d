/*
 * Builds the JS-SDK page signature and decrypts AES-CBC payloads with a base64 session key and IV.
 * Signing joins four sorted key=value pairs with & and hashes them through GlobalHelper.sha1.
 * Decryption takes base64 text or raw bytes and returns UTF-8 plaintext.
 */
using System.Security.Cryptography;
using System.Text;
using DRALAVAN.Lib.Core;


namespace DRALAVAN.Lib.Wechat.Common
{
    public static class WechatUtility
    {

        /// <summary>
        /// An empty nonce or a zero timestamp counts as absent and is replaced, so timestamp 0 can
        /// never be signed; WechatSharedDto passes its own values so the stored nonce and timestamp
        /// match the signature.
        /// </summary>
        public static string GenerateJSApiSignature(string url, string ticket,string nonce="",long timestamp=0)
        {
            if (string.IsNullOrEmpty(nonce))
            {
                nonce = GlobalHelper.RandString(4, "");
            }   
            if(timestamp==0)
            {
                timestamp = GlobalHelper.GetUnixTimestamp();
            }
            // SortedDictionary orders keys ordinally: jsapi_ticket, noncestr, timestamp, url. For
            // example: jsapi_ticket=T&noncestr=abc&timestamp=1&url=U.
            SortedDictionary<string, string> dict = new SortedDictionary<string, string>();
            dict.Add("timestamp", timestamp.ToString());
            dict.Add("noncestr", nonce);
            dict.Add("jsapi_ticket", ticket);
            dict.Add("url", url);

            List<string> sigElems = new List<string>();
            foreach (var item in dict)
            {
                sigElems.Add(item.Key + "=" + item.Value);
            }
            return GlobalHelper.sha1(string.Join("&", sigElems));
        }

        public static string Decrypt(string encryptedData, string sessionKey, string iv)
        {
            // Convert.FromBase64String throws FormatException on malformed text, here and for the
            // key and IV below.
            return Decrypt( Convert.FromBase64String(encryptedData),
                            sessionKey,
                            iv);
        }

        public static string Decrypt(byte[] byte_encryptedData, string sessionKey,string iv)
        {
            using Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.BlockSize = 128;
            aes.Padding = PaddingMode.PKCS7;

            byte[] byte_iv = Convert.FromBase64String(iv);
            byte[] byte_sessionKey = Convert.FromBase64String(sessionKey);

            aes.IV = byte_iv;
            // The decoded key length picks the AES variant: 16, 24 or 32 bytes are accepted and
            // any other length makes this setter throw; the IV must decode to 16 bytes.
            aes.Key = byte_sessionKey;
            using ICryptoTransform cTransform = aes.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(byte_encryptedData, 0, byte_encryptedData.Length);
            return Encoding.UTF8.GetString(resultArray);
        }
    }

}

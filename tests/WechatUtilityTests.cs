/*
 * Checks the pure helpers without any HTTP. It covers the JS-API signature against fixed inputs,
 * the share DTO re-signing when its URL changes, and AES-CBC decryption of base64 data with a
 * right key and with a wrong one.
 */
using System.Security.Cryptography;
using System.Text;
using DRALAVAN.Lib.Wechat.Common;
using DRALAVAN.Lib.Wechat.Dtos;
using Xunit;

namespace DRALAVAN.Lib.Wechat.Tests
{
    public class WechatUtilityTests
    {
        [Fact]
        public void GenerateJSApiSignature_MatchesPublishedExample()
        {
            // Fixed URL, ticket, nonce and timestamp must give this exact digest, so any change to
            // how the string is built or hashed fails here.
            var signature = WechatUtility.GenerateJSApiSignature("http://mp.weixin.qq.com?params=value",
                "sM4AOVdWfPE4DxkXGEs8VMCPGGVi4C3VM0P37wVUCFvkVAy_90u5h9nbSlYy3-Sl-HhTdfl2fzFy1AOcHKP7qg",
                "Wm3WZYTPz0wzccnW", 1414587457);
            Assert.Equal("0f9de62fce790f9a083d5c99e95740ceb90c27ed", signature);
        }

        [Fact]
        public void SharedDto_SignsItsUrl_AndSetUrlResigns()
        {
            var dto = new WechatSharedDto("wx1", "ticket", "https://example.com/a");
            Assert.Equal(WechatUtility.GenerateJSApiSignature(dto.Url, dto.JsApiTicket, dto.NonceStr, dto.Timestamp), dto.Signature);

            var (nonce, timestamp, before) = (dto.NonceStr, dto.Timestamp, dto.Signature);
            // SetUrl keeps the nonce and timestamp and recomputes only the signature, as the
            // assertions below check.
            dto.SetUrl("https://example.com/b");
            Assert.Equal((nonce, timestamp), (dto.NonceStr, dto.Timestamp));
            Assert.NotEqual(before, dto.Signature);
            Assert.Equal(WechatUtility.GenerateJSApiSignature("https://example.com/b", "ticket", nonce, timestamp), dto.Signature);
        }

        [Fact]
        public void Decrypt_ReturnsJson_AndWrongKeyThrows()
        {
            var json = "{\"openId\":\"o1\",\"nickName\":\"微信用户\"}";
            // Seeded, so the wrong key's chance of yielding valid padding cannot make the test flaky.
            var random = new Random(2026);
            // 16-byte keys select AES-128, matching the session keys the stub issues.
            byte[] key = new byte[16], iv = new byte[16], wrongKey = new byte[16];
            random.NextBytes(key);
            random.NextBytes(iv);
            random.NextBytes(wrongKey);
            using var aes = Aes.Create();
            aes.Key = key;
            var data = Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(json), iv));

            Assert.Equal(json, WechatUtility.Decrypt(data, Convert.ToBase64String(key), Convert.ToBase64String(iv)));
            // With the wrong key the PKCS7 padding check fails, and Decrypt surfaces that as a
            // CryptographicException rather than returning garbage text.
            Assert.Throws<CryptographicException>(() => WechatUtility.Decrypt(data, Convert.ToBase64String(wrongKey), Convert.ToBase64String(iv)));
        }
    }
}

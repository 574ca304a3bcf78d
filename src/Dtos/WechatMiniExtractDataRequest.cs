using System.Text.Json.Serialization;

namespace DRALAVAN.Lib.Wechat.Dtos
{
    /// <summary>
    /// Encrypted user data from the mini-program client: the openid, and the base64 data and IV.
    /// </summary>
    public class WechatMiniExtractDataRequest
    {
        [JsonPropertyName("openid")]
        public string OpenId { get; set; }

        [JsonPropertyName("encryptedData")]
        public string Data { get; set; }

        [JsonPropertyName("iv")]
        public string Iv { get; set; }
    }
}

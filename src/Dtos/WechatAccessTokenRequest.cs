using System.Text.Json.Serialization;

namespace DRALAVAN.Lib.Wechat.Dtos
{
    /// <summary>
    /// Official-account access-token request. client_credential is the one grant type WeChat
    /// accepts here.
    /// </summary>
    public class WechatAccessTokenRequest : WechatOAuthBase
    {
        [JsonPropertyName("grant_type")]
        public string GrantType { get; set; } = "client_credential";
    }

    /// <summary>
    /// Access-token reply. ExpiresIn is in seconds.
    /// </summary>
    public class WechatAccessTokenResponse : WechatResponseBase
    {
        [JsonPropertyName("access_token")]
        public string AccessToken { get; set; }

        [JsonPropertyName("expires_in")]
        public long ExpiresIn { get; set; }
    }
}

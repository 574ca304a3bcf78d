/*
 * Carries the app credentials and the login code that Auth puts into the code-to-session query
 * string.
 */
using System.Text.Json.Serialization;

namespace DRALAVAN.Lib.Wechat.Dtos
{
    public class WechatMiniAuthRequest:WechatOAuthBase
    {
        [JsonPropertyName("code")]
        public string Code { get; set; }
    }

    public class WechatOAuthBase
    {
        [JsonPropertyName("appid")]
        public string AppId { get; set; }

        [JsonPropertyName("secret")]
        public string AppSecret { get; set; }

    }
}

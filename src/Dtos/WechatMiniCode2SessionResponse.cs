/*
 * Defines the JSON shapes of the JS-SDK ticket reply and the code-to-session reply, both built on
 * the errcode/errmsg base.
 */
using System.Text.Json.Serialization;

namespace DRALAVAN.Lib.Wechat.Dtos
{


    public class WechatJsApiTicketResponse: WechatResponseBase
    {
        [JsonPropertyName("ticket")]
        public string Ticket { get; set; }

        [JsonPropertyName("expires_in")]
        public long ExpiresIn { get; set; }

        /// <summary>
        /// IssuedAt plus ExpiresIn: a ticket issued at 10:00:00 with expires_in 7200 expires at
        /// 12:00:00.
        /// </summary>
        [JsonPropertyName("expires_time")]
        public DateTime ExpireTime
        {
            get
            {
                return IssuedAt.AddSeconds(ExpiresIn);
            }
        }

        [JsonPropertyName("issued_at")]
        public DateTime IssuedAt { get; private set; }

        public WechatJsApiTicketResponse()
        {

            // System.Text.Json skips the private setter, so IssuedAt stays the local time at which
            // the reply object was built.
            IssuedAt = DateTime.Now;
        }
    }

    public class WechatMiniCode2SessionResponse : WechatResponseBase
    {
        [JsonPropertyName("openid")]
        public string OpenId { get; set; }
        [JsonPropertyName("session_key")]
        public string SessionKey { get; set; }
        [JsonPropertyName("unionid")]

        public string UnionId { get; set; }
    }
}

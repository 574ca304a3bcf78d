/*
 * Holds the errcode and errmsg fields shared by every reply; a missing errcode deserializes to 0,
 * which the services read as success.
 */
using System.Text.Json.Serialization;

namespace DRALAVAN.Lib.Wechat.Dtos
{
    public class WechatResponseBase
    {
        [JsonPropertyName("errcode")]

        public int ErrorCode { get; set; }


        [JsonPropertyName("errmsg")]

        public string ErrorMessage { get; set; }
    }
}

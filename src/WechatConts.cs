/*
 * Holds the official-account API host and the full mini-program code-to-session endpoint URL.
 */
namespace DRALAVAN.Lib.Wechat
{
    public static class WechatConts
    {
        public const string WECHAT_MP_API_ROOT = "https://api.weixin.qq.com";
        public const string WECHAT_MINI_CODE2SESSION_ENDPOINT = "https://api.weixin.qq.com/sns/jscode2session";
    }
}

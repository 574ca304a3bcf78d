/*
 * Maps the numeric errcode values the platform returns to named members, each with its Chinese
 * message in a Description attribute.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace DRALAVAN.Lib.Wechat.Dtos
{
    /// <summary>
    /// Member values must equal the platform's codes; casting an int that is not listed yields an
    /// unnamed value rather than failing.
    /// </summary>
    public enum WechatError
    {

        //系统错误 	系统繁忙，此时请开发者稍候再试 	-1
        [Description("系统繁忙，此时请开发者稍候再试")]
        SYSTEM_BUSY = -1,
        // 请求成功 	0
        [Description("请求成功")]
        SUCCESS = 0,
        //40001 	AppSecret错误或者AppSecret不属于这个公众号，请开发者确认AppSecret的正确性 	invalid credential, 
        [Description("AppSecret错误或者AppSecret不属于这个公众号，请开发者确认AppSecret的正确性")]
        CREDENTIAL_ERROR = 40001,
        //40002 	请确保grant_type字段值为client_credential 	invalid grant_type 
        [Description("请确保grant_type字段值为client_credential")]
        GRANT_TYPE_ERROR = 40002,
        //40164 	调用接口的IP地址不在白名单中，请在接口IP白名单中进行设置。（小程序及小游戏调用不要求IP地址在白名单内。） 
        [Description("调用接口的IP地址不在白名单中，请在接口IP白名单中进行设置。（小程序及小游戏调用不要求IP地址在白名单内。）")]
        IP_NOT_ALLOWED = 40164,
        //89503 	此IP调用需要管理员确认,请联系管理员
        [Description("此IP调用需要管理员确认,请联系管理员")]
        IP_NOT_CONFIRM = 89503,
        //89501 	此IP正在等待管理员确认,请联系管理员 
        [Description("此IP正在等待管理员确认,请联系管理员")]
        IP_IN_CONFIRM = 89501,
        //89506 	24小时内该IP被管理员拒绝调用两次，24小时内不可再使用该IP调用 
        [Description("24小时内该IP被管理员拒绝调用两次，24小时内不可再使用该IP调用")]
        IP_BANNED_FOR_DAY = 89506,
        //89507 	1小时内该IP被管理员拒绝调用一次，1小时内不可再使用该IP调用
        [Description("1小时内该IP被管理员拒绝调用一次，1小时内不可再使用该IP调用")]
        IP_BANNED_FOR_HOUR = 89507
    }

}

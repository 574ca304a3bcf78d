/*
 * Declares the official-account operations: fetching an access token and then, with that token, a
 * JS-SDK ticket.
 */
using System.Threading.Tasks;
using DRALAVAN.Lib.Wechat.Dtos;

namespace DRALAVAN.Lib.Wechat.MP
{
    public interface IWechatMPService
    {

        Task<WechatAccessTokenResponse> GetAccessToken(WechatAccessTokenRequest model);

        Task<WechatJsApiTicketResponse> GetJsApiTicket(string appId, string accessToken);

    }
}

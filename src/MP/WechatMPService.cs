/*
 * Fetches and caches official-account access tokens and JS-SDK tickets per app id. Each call first
 * checks IMemoryCache under an app-specific key. On a miss it calls the "Wechat" client, throws
 * HttpRequestException when errcode is non-zero, and caches the reply for expires_in seconds. A
 * ticket request takes an access token, so GetAccessToken comes first.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using DRALAVAN.Lib.Wechat.Dtos;

namespace DRALAVAN.Lib.Wechat.MP
{
    public class WechatMPService : IWechatMPService
    {

        private readonly IMemoryCache _cache;
        private readonly ILogger<WechatMPService> _logger;
        private readonly IHttpClientFactory _httpClientFactory;


        public WechatMPService(
            ILogger<WechatMPService> logger, 
            IHttpClientFactory httpClientFactory,
            IMemoryCache cache)
        {
            _logger = logger;
            _httpClientFactory = httpClientFactory;
            _cache = cache;
        }

        public async Task<WechatAccessTokenResponse> GetAccessToken(WechatAccessTokenRequest model)
        {
            var key = "wx_accesstoken_" + model.AppId;
            // A cached token is returned unchanged, so its ExpiresIn is the original lifetime, not
            // the time remaining.
            var token = _cache.Get<WechatAccessTokenResponse>(key);
            if (token != null)
            {
                return token;
            }
            var client = _httpClientFactory.CreateClient("Wechat");
            var url = $"/cgi-bin/token?grant_type={model.GrantType}&appid={model.AppId}&secret={model.AppSecret}";

            // GetStringAsync throws HttpRequestException on a non-success status before any JSON
            // is parsed.
            var content = await client.GetStringAsync(url);
            _logger.LogDebug("access token response received for " + model.AppId);
            var resp = JsonSerializer.Deserialize<WechatAccessTokenResponse>(content);
            if (resp.ErrorCode != 0)
            {
                throw new HttpRequestException(resp.ErrorMessage);
            }
            // An expires_in of 0 gives a zero relative expiration, which IMemoryCache rejects with
            // an exception.
            _cache.Set(key, resp, TimeSpan.FromSeconds(resp.ExpiresIn));
            return resp;
        }

        public async Task<WechatJsApiTicketResponse> GetJsApiTicket(string appId,  string accessToken)
        {
            // Keyed by app id alone, so a cached ticket is reused whatever access token later
            // callers pass.
            var key = "wx_jsticket_" + appId;
            var ticket = _cache.Get<WechatJsApiTicketResponse>(key);
            if (ticket != null)
            {
                return ticket;
            }
            var client = _httpClientFactory.CreateClient("Wechat");
            var url = "/cgi-bin/ticket/getticket?access_token="+ accessToken+ "&type=jsapi";

            var content = await client.GetStringAsync(url);
            _logger.LogDebug("jsapi ticket response received for " + appId);
            var resp = JsonSerializer.Deserialize<WechatJsApiTicketResponse>(content);
            if (resp.ErrorCode != 0)
            {
                throw new HttpRequestException(resp.ErrorMessage);
            }
            _cache.Set(key, resp, TimeSpan.FromSeconds(resp.ExpiresIn));
            return resp;
        }

    }


}

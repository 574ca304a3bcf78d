/*
 * Handles mini-program login and decryption of encrypted user data. Auth exchanges a login code
 * for openid and session key and stores the key in IDistributedCache under w_{openid}_session for
 * two hours. GetSessionKey reads that key back. ExtractData decrypts a payload with it through
 * WechatUtility.Decrypt, and the generic overload deserializes the result.
 */
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using System.Text;
using System.Text.Json;
using DRALAVAN.Lib.Wechat.Common;
using DRALAVAN.Lib.Wechat.Dtos;

namespace DRALAVAN.Lib.Wechat.MiniProgram
{
    public class WechatMiniProgramService : IWechatMiniProgramService
    {
        private readonly ILogger<WechatMiniProgramService> _logger;
        private readonly IHttpClientFactory _clientFactory;
        private readonly IDistributedCache _cache;


        public WechatMiniProgramService(ILogger<WechatMiniProgramService> logger, IHttpClientFactory factory, IDistributedCache cache)
        {
            _logger = logger;
            _clientFactory = factory;
            _cache = cache;
        }

        public async Task<WechatMiniCode2SessionResponse> Auth(WechatMiniAuthRequest model)
        {

            // Starts as an empty response, so a non-success HTTP status returns an object with
            // null fields and ErrorCode 0.
            WechatMiniCode2SessionResponse ret = new WechatMiniCode2SessionResponse();
            var url = $@"{WechatConts.WECHAT_MINI_CODE2SESSION_ENDPOINT}?appid={model.AppId}&secret={model.AppSecret}&js_code={model.Code}&grant_type=authorization_code";
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Add("Accept", "application/json");
            request.Headers.Add("User-Agent", "HttpClientFactory-Wechat");
            _logger.LogWarning("auth:" + model.AppId);
            // Uses the default unnamed client, so the full endpoint URL is built above instead of
            // relying on a base address.
            var response = await _clientFactory.CreateClient().SendAsync(request);

            if (response.IsSuccessStatusCode)
            {
                using var responseStream = await response.Content.ReadAsStreamAsync();
                ret = await JsonSerializer.DeserializeAsync<WechatMiniCode2SessionResponse>(responseStream);
                // A reply without session_key, such as one carrying only errcode, is returned
                // without caching anything.
                if (ret != null && !string.IsNullOrEmpty(ret.SessionKey))
                {
                    DistributedCacheEntryOptions o = new DistributedCacheEntryOptions().SetAbsoluteExpiration(TimeSpan.FromHours(2));
                    _logger.LogInformation($"session info [{model.AppId}]:{ret.OpenId}");
                    // A later Auth for the same openid overwrites the key and restarts the
                    // two-hour window.
                    await _cache.SetAsync("w_" + ret.OpenId + "_session",
                        Encoding.UTF8.GetBytes(ret.SessionKey),
                        options: o);
                }

            }
            return ret; 

        }

        /// <summary>
        /// Returns the UTF-8 text stored by Auth for this openid, or null when none is cached.
        /// </summary>
        public async Task<string> GetSessionKey(string openid)
        {
            var val =  await _cache.GetAsync("w_" + openid + "_session");
            return val == null ? null : Encoding.UTF8.GetString(val);

        }
        /// <summary>
        /// Deserializes the decrypted JSON into T, or returns null when no session is cached.
        /// </summary>
        public async Task<T> ExtractData<T>(WechatMiniExtractDataRequest model) where T : class
        {
            var str =  await ExtractData(model);
            return str == null ? null : JsonSerializer.Deserialize<T>(str);
        }

        /// <summary>
        /// Requires an earlier Auth for the same openid within the two-hour cache window, and
        /// returns null without one.
        /// </summary>
        public async Task<string> ExtractData(WechatMiniExtractDataRequest model)
        {
            string sessionKey  = await GetSessionKey(model.OpenId);
            if (sessionKey == null)
            {
                return null;
            }
            // Data, Iv and the cached key are all base64-decoded inside Decrypt, so malformed
            // input throws there instead of returning null.
            return WechatUtility.Decrypt(model.Data, sessionKey, model.Iv);

        }
    }


}

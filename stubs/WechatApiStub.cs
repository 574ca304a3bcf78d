// Stand-in for WeChat's API servers, which can't be reached from these machines. It is not part of
// the library: a caller plugs it in as the primary handler of the library's HTTP clients, e.g.
// services.ConfigureHttpClientDefaults(b => b.ConfigurePrimaryHttpMessageHandler(() => stub)).
// It keeps registered apps and what it issued in memory and answers as WeChat does: HTTP 200 with
// errcode and errmsg on errors, 404 for another host or path. Login and Encrypt stand in for the
// phone's side of a mini-program: wx.login's code, and the user data the client receives encrypted.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using DRALAVAN.Lib.Wechat.Dtos;

namespace DRALAVAN.Lib.Wechat.Stubs
{
    public class WechatApiStub : HttpMessageHandler
    {
        private static readonly string HOST = new Uri(WechatConts.WECHAT_MP_API_ROOT).Host;
        private const int EXPIRES_IN = 7200;

        private readonly ConcurrentDictionary<string, string> _secrets = new();
        // access token -> app id
        private readonly ConcurrentDictionary<string, string> _accessTokens = new();
        // ticket -> app id
        private readonly ConcurrentDictionary<string, string> _tickets = new();
        // login code -> app id and user, removed when used
        private readonly ConcurrentDictionary<string, (string AppId, string User)> _codes = new();
        // app id and user -> openid
        private readonly ConcurrentDictionary<(string AppId, string User), string> _openIds = new();
        // openid -> latest session key
        private readonly ConcurrentDictionary<string, string> _sessionKeys = new();

        public ICollection<string> IssuedAccessTokens => _accessTokens.Keys;
        public ICollection<string> IssuedTickets => _tickets.Keys;

        public WechatApiStub AddApp(string appId, string secret)
        {
            _secrets[appId] = secret;
            return this;
        }

        /// <summary>
        /// A fresh login code for the user of the app, as wx.login gives the client one.
        /// </summary>
        public string Login(string appId, string user)
        {
            var code = NewToken();
            _codes[code] = (appId, user);
            return code;
        }

        /// <summary>
        /// The JSON encrypted with AES-128-CBC and PKCS7 under the user's latest session key, as
        /// base64 data and IV.
        /// </summary>
        public (string Data, string Iv) Encrypt(string openId, string json)
        {
            using var aes = Aes.Create();
            aes.Key = Convert.FromBase64String(_sessionKeys[openId]);
            var iv = RandomNumberGenerator.GetBytes(16);
            return (Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(json), iv)), Convert.ToBase64String(iv));
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var uri = request.RequestUri;
            var query = HttpUtility.ParseQueryString(uri.Query);
            object body = uri.Host != HOST ? null : uri.AbsolutePath switch
            {
                "/cgi-bin/token" => Token(query["grant_type"], query["appid"], query["secret"]),
                "/cgi-bin/ticket/getticket" => Ticket(query["access_token"]),
                "/sns/jscode2session" => Code2Session(query["appid"], query["secret"], query["js_code"]),
                _ => null
            };
            return Task.FromResult(body == null
                ? new HttpResponseMessage(HttpStatusCode.NotFound)
                : new HttpResponseMessage(HttpStatusCode.OK) { Content = JsonContent.Create(body) });
        }

        private object Token(string grantType, string appId, string secret)
        {
            if (grantType != "client_credential")
            {
                return Error((int)WechatError.GRANT_TYPE_ERROR, "invalid grant_type");
            }
            if (!IsApp(appId, secret))
            {
                return Error((int)WechatError.CREDENTIAL_ERROR, "invalid credential");
            }
            var token = NewToken();
            _accessTokens[token] = appId;
            return new { access_token = token, expires_in = EXPIRES_IN };
        }

        private object Ticket(string accessToken)
        {
            if (accessToken == null || !_accessTokens.TryGetValue(accessToken, out var appId))
            {
                return Error((int)WechatError.CREDENTIAL_ERROR, "invalid credential, access_token is invalid or not latest");
            }
            var ticket = NewToken();
            _tickets[ticket] = appId;
            return new { errcode = 0, errmsg = "ok", ticket, expires_in = EXPIRES_IN };
        }

        private object Code2Session(string appId, string secret, string jsCode)
        {
            if (!IsApp(appId, secret))
            {
                return Error((int)WechatError.CREDENTIAL_ERROR, "invalid credential");
            }
            if (jsCode == null || !_codes.TryRemove(jsCode, out var login) || login.AppId != appId)
            {
                return Error(40029, "invalid code");
            }
            var openId = _openIds.GetOrAdd(login, _ => "o" + NewToken());
            var sessionKey = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
            _sessionKeys[openId] = sessionKey;
            return new { openid = openId, session_key = sessionKey };
        }

        private bool IsApp(string appId, string secret)
        {
            return appId != null && _secrets.TryGetValue(appId, out var known) && known == secret;
        }

        private static string NewToken()
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(24)).Replace('+', '-').Replace('/', '_');
        }

        private static object Error(int code, string message)
        {
            return new { errcode = code, errmsg = message };
        }
    }
}

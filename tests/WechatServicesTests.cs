/*
 * Drives the MP and mini-program services through dependency injection, with WechatApiStub as the
 * HTTP handler. The tests check what the services do with its replies: which calls reach the stub
 * and which are answered from cache, how error replies surface, and that data the stub encrypts
 * decrypts back to the same JSON. Each test builds a fresh container and a fresh stub.
 */
using System.Text.Json.Serialization;
using DRALAVAN.Lib.Wechat.Dtos;
using DRALAVAN.Lib.Wechat.MiniProgram;
using DRALAVAN.Lib.Wechat.MP;
using DRALAVAN.Lib.Wechat.Stubs;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DRALAVAN.Lib.Wechat.Tests
{
    /// <summary>
    /// The services as a caller joins them, with the stand-in for WeChat as the primary handler.
    /// </summary>
    public class WechatServicesTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test starts with an
        /// empty stub. Counts such as IssuedAccessTokens.Count therefore see only that test's own
        /// requests.
        /// </summary>
        private readonly WechatApiStub _stub = new WechatApiStub().AddApp("wx1", "secret1").AddApp("wx2", "secret2");
        private readonly IServiceProvider _provider;

        public WechatServicesTests()
        {
            var services = new ServiceCollection();
            // Neither registration reads its configuration argument.
            services.AddWechatMP(null).AddWechatMiniProgram(null);
            // Every client resolves to this same _stub, so the tests can inspect what the stub
            // issued.
            services.ConfigureHttpClientDefaults(b => b.ConfigurePrimaryHttpMessageHandler(() => _stub));
            _provider = services.BuildServiceProvider();
        }

        private IWechatMPService MP => _provider.GetRequiredService<IWechatMPService>();
        private IWechatMiniProgramService Mini => _provider.GetRequiredService<IWechatMiniProgramService>();

        private class UserInfo
        {
            [JsonPropertyName("nickName")]
            public string NickName { get; set; }

            [JsonPropertyName("city")]
            public string City { get; set; }
        }

        [Fact]
        public async Task GetAccessToken_IssuesOncePerAppId()
        {
            var first = await MP.GetAccessToken(new WechatAccessTokenRequest { AppId = "wx1", AppSecret = "secret1" });
            var again = await MP.GetAccessToken(new WechatAccessTokenRequest { AppId = "wx1", AppSecret = "secret1" });
            var other = await MP.GetAccessToken(new WechatAccessTokenRequest { AppId = "wx2", AppSecret = "secret2" });

            Assert.Contains(first.AccessToken, _stub.IssuedAccessTokens);
            Assert.Equal(7200, first.ExpiresIn);
            // The stub mints a new token on every /cgi-bin/token request. The tokens are equal,
            // and the count below is 2, only if the second request for wx1 never reaches the stub.
            Assert.Equal(first.AccessToken, again.AccessToken);
            Assert.NotEqual(first.AccessToken, other.AccessToken);
            Assert.Equal(2, _stub.IssuedAccessTokens.Count);
        }

        [Fact]
        public async Task GetAccessToken_WrongSecretThrows_AndCachesNothing()
        {
            // The stub answers a wrong secret with HTTP 200 and an errcode body. The test expects
            // the service to turn that body into an HttpRequestException whose message is the
            // errmsg.
            var error = await Assert.ThrowsAsync<HttpRequestException>(
                () => MP.GetAccessToken(new WechatAccessTokenRequest { AppId = "wx1", AppSecret = "wrong" }));
            Assert.Equal("invalid credential", error.Message);

            // If the failed reply had been stored for wx1, this call would return it instead of a
            // token the stub issued.
            var token = await MP.GetAccessToken(new WechatAccessTokenRequest { AppId = "wx1", AppSecret = "secret1" });
            Assert.Contains(token.AccessToken, _stub.IssuedAccessTokens);
        }

        [Fact]
        public async Task GetJsApiTicket_FetchesWithTokenOnce()
        {
            var token = await MP.GetAccessToken(new WechatAccessTokenRequest { AppId = "wx1", AppSecret = "secret1" });
            var ticket = await MP.GetJsApiTicket("wx1", token.AccessToken);
            var again = await MP.GetJsApiTicket("wx1", token.AccessToken);

            Assert.Equal(0, ticket.ErrorCode);
            // Single() requires that exactly one ticket was issued, so the second GetJsApiTicket
            // call must be served without a new getticket request.
            Assert.Equal(_stub.IssuedTickets.Single(), ticket.Ticket);
            Assert.Equal(ticket.Ticket, again.Ticket);
        }

        [Fact]
        public async Task Auth_CachesSessionKey_AndRejectsUsedCode()
        {
            var code = _stub.Login("wx1", "alice");
            var session = await Mini.Auth(new WechatMiniAuthRequest { AppId = "wx1", AppSecret = "secret1", Code = code });

            Assert.Equal(0, session.ErrorCode);
            Assert.NotNull(session.OpenId);
            Assert.Equal(session.SessionKey, await Mini.GetSessionKey(session.OpenId));

            // The stub removes a login code on first use, so the same code now gets errcode 40029.
            // Auth is awaited without ThrowsAsync, so the test requires it to return that error
            // reply rather than throw.
            var reused = await Mini.Auth(new WechatMiniAuthRequest { AppId = "wx1", AppSecret = "secret1", Code = code });
            Assert.Equal(40029, reused.ErrorCode);
            Assert.Null(reused.OpenId);
            Assert.Null(reused.SessionKey);
        }

        [Fact]
        public async Task ExtractData_DecryptsWithCachedSessionKey()
        {
            var session = await Mini.Auth(new WechatMiniAuthRequest { AppId = "wx1", AppSecret = "secret1", Code = _stub.Login("wx1", "bob") });
            // The non-ASCII nickname checks that the UTF-8 bytes survive encryption and
            // decryption.
            var (data, iv) = _stub.Encrypt(session.OpenId, "{\"nickName\":\"鲍勃\",\"city\":\"Shenzhen\"}");

            var user = await Mini.ExtractData<UserInfo>(new WechatMiniExtractDataRequest { OpenId = session.OpenId, Data = data, Iv = iv });
            Assert.Equal(("鲍勃", "Shenzhen"), (user.NickName, user.City));

            // An openid with no cached session gives null rather than a crash.
            Assert.Null(await Mini.GetSessionKey("o-unknown"));
            Assert.Null(await Mini.ExtractData<UserInfo>(new WechatMiniExtractDataRequest { OpenId = "o-unknown", Data = data, Iv = iv }));
        }

        [Fact]
        public async Task AddWechatMP_AloneServesAccessTokens()
        {
            // Registers only the MP service, checking that it resolves and works without the
            // mini-program registration.
            var services = new ServiceCollection().AddWechatMP(null);
            services.ConfigureHttpClientDefaults(b => b.ConfigurePrimaryHttpMessageHandler(() => _stub));
            var mp = services.BuildServiceProvider().GetRequiredService<IWechatMPService>();

            var token = await mp.GetAccessToken(new WechatAccessTokenRequest { AppId = "wx1", AppSecret = "secret1" });
            Assert.Contains(token.AccessToken, _stub.IssuedAccessTokens);
        }
    }
}

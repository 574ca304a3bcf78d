using DRALAVAN.Lib.Wechat.Dtos;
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
        private readonly WechatApiStub _stub = new WechatApiStub().AddApp("wx1", "secret1").AddApp("wx2", "secret2");
        private readonly IServiceProvider _provider;

        public WechatServicesTests()
        {
            var services = new ServiceCollection();
            // Neither registration reads its configuration argument.
            services.AddWechatMP(null).AddWechatMiniProgram(null);
            services.ConfigureHttpClientDefaults(b => b.ConfigurePrimaryHttpMessageHandler(() => _stub));
            _provider = services.BuildServiceProvider();
        }

        private IWechatMPService MP => _provider.GetRequiredService<IWechatMPService>();

        [Fact]
        public async Task GetAccessToken_IssuesOncePerAppId()
        {
            var first = await MP.GetAccessToken(new WechatAccessTokenRequest { AppId = "wx1", AppSecret = "secret1" });
            var again = await MP.GetAccessToken(new WechatAccessTokenRequest { AppId = "wx1", AppSecret = "secret1" });
            var other = await MP.GetAccessToken(new WechatAccessTokenRequest { AppId = "wx2", AppSecret = "secret2" });

            Assert.Contains(first.AccessToken, _stub.IssuedAccessTokens);
            Assert.Equal(7200, first.ExpiresIn);
            Assert.Equal(first.AccessToken, again.AccessToken);
            Assert.NotEqual(first.AccessToken, other.AccessToken);
            Assert.Equal(2, _stub.IssuedAccessTokens.Count);
        }

        [Fact]
        public async Task GetAccessToken_WrongSecretThrows_AndCachesNothing()
        {
            var error = await Assert.ThrowsAsync<HttpRequestException>(
                () => MP.GetAccessToken(new WechatAccessTokenRequest { AppId = "wx1", AppSecret = "wrong" }));
            Assert.Equal("invalid credential", error.Message);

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
            Assert.Equal(_stub.IssuedTickets.Single(), ticket.Ticket);
            Assert.Equal(ticket.Ticket, again.Ticket);
        }
    }
}

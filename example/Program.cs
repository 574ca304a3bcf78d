/*
 * Runs the WeChat services end to end with WechatApiStub answering every request: it registers
 * both services, then gets an access token, uses that token to get a JS-API ticket, signs a share
 * URL with the ticket, trades a login code for a mini-program session, and decrypts user data
 * encrypted under that session's key. Each step needs the result of the one before it, so the
 * order is fixed.
 */
using DRALAVAN.Lib.Wechat.Dtos;
using DRALAVAN.Lib.Wechat.MiniProgram;
using DRALAVAN.Lib.Wechat.MP;
using DRALAVAN.Lib.Wechat.Stubs;
using Microsoft.Extensions.DependencyInjection;

namespace DRALAVAN.Lib.Wechat.Example
{
    /// <summary>
    /// Runs each operation once against the stand-in for WeChat's servers, not against WeChat.
    /// </summary>
    public static class Program
    {
        public static async Task Main()
        {
            const string appId = "wx-example-app";
            const string secret = "example-secret";
            var stub = new WechatApiStub().AddApp(appId, secret);

            var services = new ServiceCollection();
            // Neither registration reads its configuration argument.
            services.AddWechatMP(null).AddWechatMiniProgram(null);
            // Every HttpClient the registrations create gets this one stub as its primary handler,
            // so all requests are answered from the stub's in-memory state.
            services.ConfigureHttpClientDefaults(b => b.ConfigurePrimaryHttpMessageHandler(() => stub));
            using var provider = services.BuildServiceProvider();
            var mp = provider.GetRequiredService<IWechatMPService>();
            var mini = provider.GetRequiredService<IWechatMiniProgramService>();

            var token = await mp.GetAccessToken(new WechatAccessTokenRequest { AppId = appId, AppSecret = secret });
            Console.WriteLine("access token: " + token.AccessToken);

            var ticket = await mp.GetJsApiTicket(appId, token.AccessToken);
            Console.WriteLine("JS-API ticket: " + ticket.Ticket);

            var shared = new WechatSharedDto(appId, ticket.Ticket, "https://example.com/page");
            Console.WriteLine("share signature for " + shared.Url + ": " + shared.Signature);

            var session = await mini.Auth(new WechatMiniAuthRequest { AppId = appId, AppSecret = secret, Code = stub.Login(appId, "user1") });
            Console.WriteLine("mini-program openid: " + session.OpenId);

            // Encrypt looks up the session key that the stub stored while answering Auth. Called
            // before Auth, that lookup would throw for this openid.
            var (data, iv) = stub.Encrypt(session.OpenId, "{\"nickName\":\"user1\",\"city\":\"Shenzhen\"}");
            var user = await mini.ExtractData(new WechatMiniExtractDataRequest { OpenId = session.OpenId, Data = data, Iv = iv });
            Console.WriteLine("decrypted user data: " + user);
        }
    }
}

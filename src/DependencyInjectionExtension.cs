/*
 * Registers the official-account and mini-program services with the caches and HTTP client factory
 * they resolve. Each method adds those dependencies, then registers its service as scoped.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using DRALAVAN.Lib.Wechat.MiniProgram;
using DRALAVAN.Lib.Wechat.MP;

namespace DRALAVAN.Lib.Wechat
{
    public static class DependencyInjectionExtension
    {
        public static IServiceCollection AddWechatMP(this IServiceCollection services, IConfiguration configuration)
        {
            services.AddDistributedMemoryCache();
            services.AddMemoryCache();
            // The official-account service calls relative URLs on the client named "Wechat".
            services.AddHttpClient("Wechat", client => client.BaseAddress = new Uri(WechatConts.WECHAT_MP_API_ROOT));
            services.AddScoped<IWechatMPService, WechatMPService>();
            return services;
        }

        public static IServiceCollection AddWechatMiniProgram(this IServiceCollection services, IConfiguration configuration)
        {
            services.AddDistributedMemoryCache();
            services.AddHttpClient();
            // Scoped means one service instance per scope, but the memory and distributed caches
            // are singletons, so cached tokens and sessions outlive each scope.
            services.AddScoped<IWechatMiniProgramService, WechatMiniProgramService>();
            return services;
        }
    }
}

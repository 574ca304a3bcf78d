/*
 * Declares mini-program login, session-key lookup, and decryption of user data as text or a typed
 * object.
 */
using System.Threading.Tasks;
using DRALAVAN.Lib.Wechat.Dtos;

namespace DRALAVAN.Lib.Wechat.MiniProgram
{
    public interface IWechatMiniProgramService
    {
        Task<WechatMiniCode2SessionResponse> Auth(WechatMiniAuthRequest model);
        Task<string> GetSessionKey(string openid);
        Task<T> ExtractData<T>(WechatMiniExtractDataRequest model) where T : class;
        Task<string> ExtractData(WechatMiniExtractDataRequest model);
    }
}

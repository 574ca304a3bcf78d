/*
 * Packages what a page needs to configure JS-SDK sharing: app id, share text and image, and a
 * nonce, timestamp and signature over the page URL and ticket. Nonce, timestamp and ticket are
 * fixed at construction, and the URL changes only through SetUrl, which re-signs.
 */
using DRALAVAN.Lib.Core;
using DRALAVAN.Lib.Wechat.Common;

namespace DRALAVAN.Lib.Wechat.Dtos
{
    public class WechatSharedDto: WechatOAuthBase
    {
        public string Url { get; private set; }
        public string ReturnUrl { get; set; }
        public string Title { get; set; }

        public string Description { get; set; }

        public string PosterImage { get; set; }

        public string NonceStr { get; private set; }

        public string JsApiTicket { get; private set; }

        public long Timestamp { get; private set; }

        public string Signature { get; private set; }

        public WechatSharedDto(string appId,string ticket,
            string url = "", 
            string returnUrl = "", 
            string title = "",
            string description = "",
            string poster = "")
        {
            this.AppId = appId;
            this.NonceStr = GlobalHelper.RandString(6, "");
            this.Timestamp = GlobalHelper.GetUnixTimestamp();
            this.JsApiTicket = ticket;
            this.Url = url;
            this.ReturnUrl = returnUrl;
            this.Title = title;
            this.Description = description;
            this.PosterImage = poster;
            // Signing with the stored nonce and timestamp keeps the signature consistent with what
            // the page receives; an empty url is still signed.
            this.Signature = WechatUtility.GenerateJSApiSignature(this.Url, 
                this.JsApiTicket,this.NonceStr, this.Timestamp );
        }


        /// <summary>
        /// Returns the same instance for chaining; nonce and timestamp stay those from
        /// construction.
        /// </summary>
        public WechatSharedDto SetUrl(string url)
        {
            this.Url = url;
            this.Signature = WechatUtility.GenerateJSApiSignature(this.Url,
             this.JsApiTicket, this.NonceStr, this.Timestamp);
            return this;
        }
    }
}

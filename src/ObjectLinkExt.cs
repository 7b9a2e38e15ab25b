/*
 * Turns ObjectLink values into anchors or route paths and gives some link types readable labels.
 * Typed links map to fixed app routes through GetUrl. Manual links carry their own URL, which
 * HLink keeps only if it has no scheme or an http, https or mailto scheme. Both href and text are
 * HTML-encoded.
 */
using System;
using System.Net;
using Microsoft.AspNetCore.Components;
using shared;

namespace manager
{
    public static class ObjectLinkExt
    {
        public static MarkupString HLink(this ObjectLink objectLink, string name = null)
        {
            string url = "";
            // A null link renders as empty markup rather than an anchor.
            if (objectLink == null)
                return new MarkupString("");
            switch (objectLink.Type)
            {
                default:
                    url = GetUrl(objectLink);
                    // Only a null name is replaced by LogView, while the Manual case below also
                    // replaces an empty or whitespace name.
                    if (name == null)
                        name = objectLink.LogView;
                    break;
                case ObjectLinkTypes.Manual:
                    url = objectLink.LinkId;
                    if (string.IsNullOrWhiteSpace(name))
                        name = url;
                    // If the URL's scheme is not allowed, href becomes empty while the link text
                    // stays as given.
                    if (url != null && !HasAllowedScheme(url))
                        url = "";
                    break;
            }

            return new MarkupString($"<a href='{WebUtility.HtmlEncode(url)}'>{WebUtility.HtmlEncode(name)}</a>");
        }
        /// <summary>
        /// A URL with no colon is treated as relative and accepted. A '/', '?' or '#' before the
        /// first colon means the colon sits in the path, query or fragment, so "/a?x=b:c" is
        /// accepted. Otherwise the text before the colon must be http, https or mailto, ignoring
        /// case, so "javascript:x" is rejected.
        /// </summary>
        private static bool HasAllowedScheme(string url)
        {
            int colon = url.IndexOf(':');
            if (colon < 0)
                return true;
            int separator = url.IndexOfAny(new[] { '/', '?', '#' });
            if (separator >= 0 && separator < colon)
                return true;
            string scheme = url.Substring(0, colon).Trim();
            return scheme.Equals(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase)
                || scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)
                || scheme.Equals(Uri.UriSchemeMailto, StringComparison.OrdinalIgnoreCase);
        }
        public static string GetUrl(this ObjectLink objectLink)
        {
            switch (objectLink.Type)
            {
                case ObjectLinkTypes.Account:
                    return "/payaccount/" + objectLink.LinkId;
                case ObjectLinkTypes.Client:
                    return "/client/" + objectLink.LinkId;
                case ObjectLinkTypes.Course:
                    return "/course/" + objectLink.LinkId;
                case ObjectLinkTypes.Transfer:
                    return "/transfer/" + objectLink.LinkId;
                case ObjectLinkTypes.Exchange:
                    return "/exchange/" + objectLink.LinkId;
                case ObjectLinkTypes.Task:
                    return "/task/" + objectLink.LinkId;
                case ObjectLinkTypes.BalanceAdjustment:
                    return "/balanceadjustment/" + objectLink.LinkId;
                case ObjectLinkTypes.Comment:
                    return "/reviews/" + objectLink.LinkId;
                case ObjectLinkTypes.Manual:
                    return objectLink.LinkId;
                default:
                    // Types without a dedicated route fall back to /link/{numeric type}/{LinkId}.
                    return "/link/" + ((int)objectLink.Type).ToString() + "/" + objectLink.LinkId;
            }
        }
        /// <summary>
        /// Two types get fixed Russian labels; every other type shows its enum member name.
        /// </summary>
        public static string ToText(this ObjectLinkTypes type)
        {
            switch (type)
            {
                case ObjectLinkTypes.ProfitСalculation:
                    return "Расчет прибыли";
                case ObjectLinkTypes.Payment:
                    return "Выплата";
                default:
                    return type.ToString();
            }
        }
    }
}

/*
 * Stores a JWT login in a WebView2 page's localStorage by running a script in the page. The script
 * decodes the token's middle, base64url payload segment into JSON. It then saves the raw token as
 * 'user', together with the payload's username and role claims.
 */
using Microsoft.Web.WebView2.Wpf;
using System.Text.Json;

namespace Cybevel.Core.Security
{
    public class WebView2XNSLoginService
    {
        public async Task LoginAsync(IWebView2 webView, string token)
        {
            // JsonSerializer.Serialize writes the token as a quoted, escaped JavaScript string
            // literal, so characters in the token cannot change the script's structure.
            string script = $@"async function parseJwt(token) {{
                    let base64Url = token.split('.')[1];
                    let base64 = base64Url.replace(/-/g, '+').replace(/_/g, '/');
                    let jsonPayload = await decodeURIComponent(
                        atob(base64)
                            .split('')
                            .map(function (c) {{
                                return '%' + ('00' + c.charCodeAt(0).toString(16)).slice(-2);
                            }})
                            .join('')
                    );

                    return JSON.parse(jsonPayload);
                }}
                let result = {JsonSerializer.Serialize(token)};
                (async () => {{
                    let payload = await parseJwt(result);
                    localStorage.setItem('user', result);
                    localStorage.setItem('username', payload.username);
                    localStorage.setItem('role', payload.role);
                    //window.location.pathname = '/';
                }})();";

            // CoreWebView2 must already be initialized, or this dereference fails.
            await webView.CoreWebView2.ExecuteScriptAsync(script);
        }
    }
}

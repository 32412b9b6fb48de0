// Stands in for the app's web site backend: the plain web pages that the app opens in its web view or
// the browser (news, feedback, learning and video portal, password pages, menu entries). Each page
// lists the parameters the app put on its address.
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace WpServer
{
    static class Pages
    {
        public static void Map(WebApplication app, Store store)
        {
            foreach (var page in store.Db["pages"].AsObject())
            {
                string title = (string)page.Value["title"];
                string html = (string)page.Value["html"];
                app.MapGet(page.Key, (HttpRequest request) =>
                {
                    string parameters = string.Join("", request.Query.Select(q => "<li>" + WebUtility.HtmlEncode(q.Key) + " = " + WebUtility.HtmlEncode(q.Value.ToString()) + "</li>"));
                    string body = "<!DOCTYPE html><html><head><meta charset='utf-8'><title>" + title + "</title></head><body><h1>" + title + "</h1>" + html
                        + "<h3>App parameters</h3><ul id='parameters'>" + parameters + "</ul></body></html>";
                    return Results.Content(body, "text/html; charset=utf-8");
                });
            }
        }
    }
}

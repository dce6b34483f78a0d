// Stand-in for the Aspire portal server (see README): what the app's web views open — the
// AngularAuth.ashx redirect (ENDPOINTS.md 49), the company logo, uploaded files, the PDF resources,
// and every other page, which answers with a plain HTML page naming its route.
using System.Net;
using static AspireServer.DataStore;

namespace AspireServer;

public static class WebPages
{
    public static void Map(WebApplication app, Portal portal)
    {
        var store = portal.Store;

        // The token comes in a JWT header; the redirect is a page of this server for the route.
        app.MapGet("WebServices_Public/AngularAuth.ashx", (HttpContext context) =>
            portal.ForUser(context, context.Request.Headers["JWT"].ToString(), (company, user) =>
            {
                var type = context.Request.Query["RouteType"].ToString();
                var id = context.Request.Query["GenID"].ToString();
                // the dashboard is the legacy (.NET) one, from which the legacy admin pages are opened
                var page = type == "dashboard" ? "Dashboard.aspx" : $"content2/{Uri.EscapeDataString(type)}/{Uri.EscapeDataString(id)}";
                return Portal.Json(new { redirect_url = $"https://{context.Request.Host}/{page}?r={Int(user, "RosterID")}" });
            }));

        app.MapGet("courses/course_{courseId:int}/Masterimages/logo.png", (HttpContext context, int courseId) => portal.ForCompany(context, company =>
            courseId == CourseIdOf(company) ? Results.File(Path.Combine(store.DataFolder, Str(company, "logo")), "image/png") : Results.NotFound()));

        app.MapGet("uploads/{rosterId:int}/{name}", (int rosterId, string name) =>
        {
            var path = Path.Combine(store.UploadFolder, rosterId.ToString(), Path.GetFileName(name));
            return File.Exists(path) ? Results.File(path, name.EndsWith(".jpeg") ? "image/jpeg" : "application/octet-stream") : Results.NotFound();
        });

        // A resource's PDF, fetched by the PDF viewer's Download without a token.
        app.MapGet("resources/{name}.pdf", (HttpContext context) => portal.ForCompany(context, company =>
        {
            var resource = Objects(store.Resources).FirstOrDefault(item => new Uri(Str(item, "ResourceURL")).AbsolutePath == context.Request.Path.Value);
            return resource is null ? Results.NotFound()
                : Results.File(Pdf.FromHtml($"<h1>{WebUtility.HtmlEncode(Str(resource, "ResourceTitle"))}</h1><p>{WebUtility.HtmlEncode(Str(company["info"], "strCourseName"))}</p>"), "application/pdf");
        }));

        app.MapFallback("{*path}", (HttpContext context) =>
        {
            var path = context.Request.Path.Value ?? "/";
            if (path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase) || !HttpMethods.IsGet(context.Request.Method))
            {
                return Results.NotFound();
            }
            string companyName;
            lock (store)
            {
                companyName = Str(store.CompanyForHost(context.Request.Host.Host)?["info"], "strCourseName");
            }
            var route = WebUtility.HtmlEncode(path + context.Request.QueryString);
            return Results.Content(
                $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{route}</title></head>" +
                $"<body><h1>{WebUtility.HtmlEncode(companyName)}</h1><p>Aspire portal page: <code>{route}</code></p></body></html>",
                "text/html; charset=utf-8");
        });
    }
}

// Stand-in for the Aspire portal server (see README): the company, sign-in, tokens, sign-up and
// password endpoints (ENDPOINTS.md 1-8 and 21-28).
using System.Text.Json.Nodes;
using static AspireServer.DataStore;

namespace AspireServer;

public static class SignInEndpoints
{
    public static void Map(WebApplication app, Portal portal)
    {
        var store = portal.Store;

        app.MapGet("api/course/getcourseinfobydomain", (HttpContext context) =>
        {
            lock (store)
            {
                // An unknown company is told apart by pkCourseID -1.
                return Portal.Json(store.CompanyForHost(context.Request.Host.Host)?["info"] ?? new JsonObject { ["pkCourseID"] = -1 });
            }
        });

        app.MapGet("api/mobile/styles", (HttpContext context) => portal.ForCompany(context, company =>
            Portal.Query(context, "cid") == CourseIdOf(company) ? Portal.Json(company["styles"]) : Results.NotFound()));

        app.MapGet("api/mobile/login", (HttpContext context) => portal.ForCompany(context, company =>
        {
            // uname is "{user name}###{course id}"
            var parts = context.Request.Query["uname"].ToString().Split("###");
            var user = parts.Length == 2 && parts[1] == CourseIdOf(company).ToString() ? store.UserByName(company, parts[0]) : null;
            if (user is null || Str(user, "password") != context.Request.Query["password"].ToString() || Str(user, "status") == "pending")
            {
                return Portal.Json(new { status = false, message = "Invalid username or password.", data = (object?)null, needsPasswordUpdate = false });
            }
            return SignedIn(portal, company, user);
        }));

        app.MapGet("api/impersonation/mobileoclvta", (HttpContext context) => portal.ForCompany(context, company =>
        {
            var code = context.Request.Query["ocl"].ToString();
            var user = store.UsersOf(company).FirstOrDefault(candidate => code != "" && Str(candidate, "magicCode") == code);
            return user is null
                ? Portal.Json(new { status = false, message = "Invalid magic link.", data = (object?)null, needsPasswordUpdate = false })
                : SignedIn(portal, company, user);
        }));

        app.MapPost("api/token/refresh", async (HttpContext context) =>
        {
            var body = await Portal.Body(context);
            lock (store)
            {
                var rosterId = portal.Tokens.RosterIdOf(Str(body, "accessToken"), allowExpired: true);
                var user = store.User(rosterId);
                if (rosterId == 0 || user is null || portal.Tokens.Redeem(Str(body, "refreshToken")) != rosterId)
                {
                    return Portal.Json("Refresh token cannot be generated.", 400);
                }
                return Portal.Json(new
                {
                    accessToken = portal.Tokens.Issue(rosterId, Int(user, "courseID"), Str(user["details"], "UserName")),
                    refreshToken = portal.Tokens.IssueRefresh(rosterId),
                });
            }
        });

        // Single sign-on: the sign-in page stands in for the identity provider, where the company's user is
        // already signed in, and sends the browser back to the app. The phone stand-in has no browser, so the
        // page is also opened when the app asks for it, and its callback address is printed (as mails are).
        app.MapGet("api/mobile/GetCaldanexOneURL", (HttpContext context) => portal.ForCompany(context, company =>
        {
            SsoCallback(portal, company);
            return Portal.Json(new { yardioneurl = $"https://{context.Request.Host}/sso/caldanexone?Domain={Uri.EscapeDataString(context.Request.Query["Domain"].ToString())}" });
        }));

        app.MapGet("sso/caldanexone", (HttpContext context) => portal.ForCompany(context, company =>
            SsoCallback(portal, company) is string callback ? Results.Redirect(callback) : Results.NotFound()));

        // Sent at start whenever a company is stored, signed in or not: the minimum version is the company's.
        app.MapGet("api/mobile/versionCheck", (HttpContext context) => portal.ForCompany(context, company =>
            Portal.Json(new
            {
                check = true,
                minversion = Str(company["minVersion"], context.Request.Query["platform"].ToString()),
                minbuild = Str(company, "minBuild"),
            })));

        app.MapPost("api/course/mobilelog", async (HttpContext context) =>
        {
            var body = await Portal.Body(context);
            lock (store)
            {
                store.MobileLogs.Add($"[{Int(body, "loglevel")}] {Str(body, "Message")}");
                return Portal.Json(true);
            }
        });

        // ---- sign-up (sent before sign-in, with an empty Bearer) ----

        app.MapGet("api/signup/checkUniqueness", (HttpContext context) => portal.ForCompany(context, company => Portal.Json(new
        {
            EmailRosterID = Int(store.UserByEmail(company, context.Request.Query["email"].ToString()), "RosterID"),
            UserNameRosterID = Int(store.UserByName(company, context.Request.Query["username"].ToString()), "RosterID"),
            UniqueResult = new
            {
                strAllowDomains = Str(company, "allowDomains"),
                intUnivStatus = Int(company["info"], "intStatus"),
                strResult = "",
                strResult_dupe = "",
            },
        })));

        app.MapGet("api/signup/customFields", (HttpContext context) => portal.ForCompany(context, company =>
        {
            var id = Portal.Query(context, "customFieldID");
            return Portal.Json(new JsonArray(Objects(company["customFields"])
                .Where(field => id == 0 || Int(field, "pkCustomFieldID") == id)
                .Select(field => (JsonNode)field.DeepClone()).ToArray()));
        }));

        app.MapPost("api/signup/addNewRoster", async (HttpContext context) =>
        {
            var body = await Portal.Body(context);
            return portal.ForCompany(context, company =>
            {
                var userName = Str(body, "username").Trim();
                var email = Str(body, "email").Trim();
                if (userName == "" || !email.Contains('@') || Int(body, "courseID") != CourseIdOf(company))
                {
                    return Results.BadRequest();
                }
                if (store.UserByName(company, userName) is not null || store.UserByEmail(company, email) is not null)
                {
                    return Portal.Json(new { isExists = true, RosterID = 0, DynUpdatedColumns = "", UsrCreationMailHold = false, nhp = "" });
                }
                var password = Str(body, "password") == "" ? NewPassword() : Str(body, "password");
                var hold = Bool(company, "signupNeedsApproval");
                var rosterId = store.NextId(store.Users, "RosterID", 30000);
                store.Users.Add(new JsonObject
                {
                    ["RosterID"] = rosterId,
                    ["courseID"] = CourseIdOf(company),
                    ["password"] = password,
                    ["status"] = hold ? "pending" : "active",
                    ["needsPasswordUpdate"] = true,
                    ["hasAcceptedTerms"] = true,
                    ["role"] = "learner",
                    ["details"] = new JsonObject
                    {
                        ["FirstName"] = Str(body, "firstName"), ["LastName"] = Str(body, "lastName"), ["Email"] = email, ["UserName"] = userName,
                        ["Country"] = "", ["City"] = Str(body, "city"), ["State"] = Str(body, "state"), ["PostalCode"] = "",
                        ["PhoneNumber"] = Str(body, "phone"), ["Title"] = "", ["Property"] = "", ["Department"] = "", ["Skills"] = "",
                    },
                    ["preferences"] = new JsonObject { ["IsDarkModeOn"] = false, ["languageId"] = 1 },
                    ["languages"] = new JsonArray(1),
                });
                return Portal.Json(new { isExists = false, RosterID = rosterId, DynUpdatedColumns = "", UsrCreationMailHold = hold, nhp = hold ? "" : password });
            });
        });

        app.MapPost("api/signup/updateCustomFields", async (HttpContext context) =>
        {
            var body = await Portal.Body(context);
            return portal.ForCompany(context, company =>
            {
                var user = store.User(Int(body, "RosterID"));
                if (user is null || Int(user, "courseID") != CourseIdOf(company))
                {
                    return Results.NotFound();
                }
                var saved = new JsonArray();
                var values = user["customFields"] as JsonObject ?? new JsonObject();
                user["customFields"] = values;
                foreach (var field in Objects(body["FieldsBeingUpdated"]))
                {
                    var known = Find(company["customFields"]!.AsArray(), "pkCustomFieldID", Int(field, "pkCustomFieldID"));
                    if (known is not null && !Bool(known, "bitReadOnly"))
                    {
                        values[Int(known, "pkCustomFieldID").ToString()] = Str(field, "strContents");
                        saved.Add(Str(known, "strName"));
                    }
                }
                return Portal.Json(saved);
            });
        });

        app.MapPost("api/signup/sendWelcome", async (HttpContext context) =>
        {
            var body = await Portal.Body(context);
            return portal.ForCompany(context, company =>
            {
                var user = store.User(Int(body, "newRosterID"));
                var sent = user is not null && Int(user, "courseID") == CourseIdOf(company) && Str(user, "password") == Str(body, "plainPassword");
                if (sent)
                {
                    store.Send(Str(user!["details"], "Email"), "Welcome to " + Str(company["info"], "strCourseName"),
                        $"Company: {Str(company, "name")}  User name: {Str(user["details"], "UserName")}  Password: {Str(user, "password")}");
                }
                return Portal.Json(sent);
            });
        });

        app.MapGet("api/signup/forgotpassword", (HttpContext context) => portal.ForCompany(context, company =>
        {
            var given = context.Request.Query["email"].ToString();
            var user = Portal.Query(context, "courseID") != CourseIdOf(company) ? null : store.UserByEmail(company, given) ?? store.UserByName(company, given);
            if (user is null)
            {
                return Portal.Json(new { Result = 0 }); // AccountNotFound
            }
            user["password"] = NewPassword();
            user["needsPasswordUpdate"] = true;
            store.Send(Str(user["details"], "Email"), "Your password was reset",
                $"User name: {Str(user["details"], "UserName")}  New password: {Str(user, "password")}");
            return Portal.Json(new { Result = 2 }); // UpdatedPasswordEmailSent
        }));

        app.MapPost("api/signup/updatePassword", async (HttpContext context) =>
        {
            var body = await Portal.Body(context);
            return portal.ForUser(context, (company, user) =>
            {
                var own = string.Equals(Str(user["details"], "UserName"), Str(body, "username"), StringComparison.OrdinalIgnoreCase);
                if (!own || Str(body, "newPwd").Length < 6)
                {
                    return Portal.Json(false);
                }
                user["password"] = Str(body, "newPwd");
                user["needsPasswordUpdate"] = false;
                return Portal.Json(true);
            });
        });

        app.MapPost("api/signup/acceptTerms", (HttpContext context) => portal.ForUser(context, (company, user) =>
        {
            user["hasAcceptedTerms"] = true;
            return Portal.Json(true);
        }));
    }

    /// <summary>The app's callback address with new tokens for the company's user; null when the company has no single sign-on.</summary>
    static string? SsoCallback(Portal portal, JsonObject company)
    {
        var user = portal.Store.UsersOf(company).FirstOrDefault();
        if (Int(company["info"], "BitAllowSSO") != 1 || user is null)
        {
            return null;
        }
        var rosterId = Int(user, "RosterID");
        var callback = $"aspiresso://callback?access_token={portal.Tokens.Issue(rosterId, CourseIdOf(company), Str(user["details"], "UserName"))}&refreshtoken={portal.Tokens.IssueRefresh(rosterId)}";
        Console.WriteLine($"[single sign-on for {Str(user["details"], "UserName")} at {Str(company, "name")}] {callback}");
        return callback;
    }

    static IResult SignedIn(Portal portal, JsonObject company, JsonObject user)
    {
        var rosterId = Int(user, "RosterID");
        var userName = Str(user["details"], "UserName");
        return Portal.Json(new
        {
            status = true,
            message = "",
            data = new
            {
                uname = userName,
                password = "",
                token = portal.Tokens.Issue(rosterId, CourseIdOf(company), userName),
                refreshtoken = portal.Tokens.IssueRefresh(rosterId),
            },
            needsPasswordUpdate = Bool(user, "needsPasswordUpdate"),
            hasAcceptedTerms = Bool(user, "hasAcceptedTerms"),
        });
    }
}

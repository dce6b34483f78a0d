// Stand-in for the Aspire portal server (see README): training — events, courses, learning plans,
// their progress for the signed-in user, registration, resources, attendee lists and the PDF of
// a page (ENDPOINTS.md 29-42 and the endpoints with no working caller).
using System.Globalization;
using System.Text.Json.Nodes;
using static AspireServer.DataStore;

namespace AspireServer;

public static class TrainingEndpoints
{
    public static void Map(WebApplication app, Portal portal)
    {
        var store = portal.Store;

        app.MapGet("api/mytraining/geteventsbyrosterid", (HttpContext context) => portal.ForUser(context, (company, user) =>
            Portal.Json(new JsonArray(Objects(store.Events)
                .Where(item => Progress.Attendee(item, Int(user, "RosterID")) is not null)
                .Select(item => (JsonNode)EventRow(item, Progress.Attendee(item, Int(user, "RosterID"))!)).ToArray()))));

        app.MapGet("api/mytraining/courses", (HttpContext context) => portal.ForUser(context, (company, user) =>
            Portal.Json(new JsonArray(Objects(user["courses"])
                .Select(enrolment => Find(store.Courses, "pkMiniCourseID", Int(enrolment, "id")))
                .Where(course => course is not null)
                .Select(course => (JsonNode)Progress.CourseRow(user, course!)).ToArray()))));

        app.MapGet("api/mytraining/course", (HttpContext context) => portal.ForUser(context, (company, user) =>
        {
            var course = Find(store.Courses, "pkMiniCourseID", Portal.Query(context, "id"));
            return course is null ? Results.NotFound() : Portal.Json(new JsonArray(Progress.CourseRow(user, course)));
        }));

        app.MapGet("api/mytraining/getmylearningplans", (HttpContext context) => portal.ForUser(context, (company, user) =>
            Portal.Json(new JsonArray(Objects(user["learningPlans"])
                .Select(enrolment => Find(store.LearningPlans, "pkPlanID", Int(enrolment, "id")))
                .Where(plan => plan is not null)
                .Select(plan => (JsonNode)Progress.PlanRow(store, user, plan!)).ToArray()))));

        app.MapGet("api/mytraining/learningplan", (HttpContext context) => portal.ForUser(context, (company, user) =>
        {
            var plan = Find(store.LearningPlans, "pkPlanID", Portal.Query(context, "id"));
            if (plan is null)
            {
                return Results.NotFound();
            }
            var enrolment = Progress.Enrolment(user, "learningPlans", Int(plan, "pkPlanID"));
            return Portal.Json(new JsonObject
            {
                ["LP"] = new JsonArray(new JsonObject
                {
                    ["pkPlanID"] = Int(plan, "pkPlanID"), ["strName"] = Str(plan, "strName"), ["strDescription"] = Str(plan, "strDescription"),
                    ["strLogo"] = Str(plan, "strLogo"), ["intStatus"] = Int(plan, "intStatus"), ["dtmExpired"] = Str(enrolment, "dtmcompleteBy"),
                    ["isAccessable"] = 1, ["isOwned"] = enrolment is null ? 0 : 1,
                }),
                ["Steps"] = new JsonArray(Progress.Steps(store, user, plan).ToArray<JsonNode>()),
            });
        }));

        app.MapGet("api/mytraining/metadata", (HttpContext context) => portal.ForUser(context, (company, user) =>
        {
            var (pastDue, inProgress) = Progress.Metadata(store, user, context.Request.Query["type"].ToString());
            return Portal.Json(new JsonArray(new JsonObject { ["PastDueCount"] = pastDue, ["InProgressCount"] = inProgress }));
        }));

        app.MapGet("api/mytraining/event", (HttpContext context) => portal.ForUser(context, (company, user) =>
        {
            var item = Find(store.Events, "pkeventID", Portal.Query(context, "id"));
            if (item is null)
            {
                return Results.NotFound();
            }
            var attendee = Progress.Attendee(item, Int(user, "RosterID"));
            return Portal.Json(new JsonObject
            {
                ["Id"] = Int(item, "pkeventID"), ["RosterId"] = Int(user, "RosterID"), ["RosterEventId"] = Int(attendee, "pkRosterEventID"),
                ["Title"] = Str(item, "strEventName"), ["StartDate"] = Str(item, "dtmStart"), ["EndDate"] = Str(item, "dtmEnd"),
                ["TimeZone"] = Str(item, "strTZID"), ["PhysicalLocation"] = Str(item, "strLocation"), ["Description"] = Str(item, "Description"),
                ["JoinURL"] = item["JoinURL"]?.DeepClone(), ["Instructors"] = item["Instructors"]?.DeepClone() ?? new JsonArray(),
                ["TestId"] = Int(item, "TestId"), ["TookTest"] = Bool(attendee, "TookTest"),
                ["SurveyId"] = Int(item, "SurveyId"), ["TookSurvey"] = Bool(attendee, "TookSurvey"),
                ["AttendanceRequired"] = Bool(item, "bitAttRequired"), ["BitAttended"] = Int(attendee, "bitAttended") == 1,
            });
        }));

        app.MapGet("api/mytraining/eventsbytag", (HttpContext context) => portal.ForUser(context, (company, user) =>
            Portal.Json(new JsonArray(Objects(store.Events)
                .Where(item => Progress.HasTag(item, Portal.Query(context, "tag")) && !Bool(item, "bitClosed") && Progress.Date(Str(item, "dtmEnd")) > DateTime.Now)
                .Select(item => (JsonNode)new JsonObject
                {
                    ["EventID"] = Int(item, "pkeventID"), ["EventName"] = Str(item, "strEventName"),
                    ["StartDay"] = Progress.Date(Str(item, "dtmStart"))!.Value.ToString("ddd, MMM d", CultureInfo.InvariantCulture),
                    ["StartTime"] = Progress.Date(Str(item, "dtmStart"))!.Value.ToString("h:mm tt", CultureInfo.InvariantCulture),
                }).ToArray()))));

        app.MapPost("api/adminevents/AddEventAttendee", async (HttpContext context) =>
        {
            var body = await Portal.Body(context);
            return portal.ForUser(context, (company, user) =>
            {
                var item = Find(store.Events, "pkeventID", Int(body, "eventId"));
                var added = 0;
                foreach (var rosterId in Objects(body["rosterIds"]).Select(entry => Int(entry, "Index")))
                {
                    var attendee = store.User(rosterId);
                    var allowed = rosterId == Int(user, "RosterID") || Str(user, "role") == "superadmin";
                    if (item is null || Bool(item, "bitClosed") || attendee is null || !allowed || Int(attendee, "courseID") != CourseIdOf(company) || Progress.Attendee(item, rosterId) is not null)
                    {
                        continue;
                    }
                    Array(item, "attendees").Add(new JsonObject
                    {
                        ["RosterID"] = rosterId, ["pkRosterEventID"] = store.NextRosterEventId(), ["bitAttended"] = 0, ["intGrade"] = 0, ["note"] = Str(body, "note"),
                    });
                    added++;
                }
                return Portal.Json($"Added {added} attendee(s) to {Str(item, "strEventName")}.");
            });
        });

        app.MapDelete("api/adminevents/RemoveEventAttendee", async (HttpContext context) =>
        {
            var body = await Portal.Body(context);
            return portal.ForUser(context, (company, user) =>
            {
                var item = Find(store.Events, "pkeventID", Int(body, "attendanceEventId"));
                var ids = Objects(body["deleteIds"]).Select(entry => Int(entry, "Id")).ToHashSet();
                var removed = item is null ? new List<JsonObject>() : Objects(item["attendees"])
                    .Where(attendee => ids.Contains(Int(attendee, "pkRosterEventID")) && (Int(attendee, "RosterID") == Int(user, "RosterID") || Str(user, "role") == "superadmin"))
                    .ToList();
                foreach (var attendee in removed)
                {
                    item!["attendees"]!.AsArray().Remove(attendee);
                }
                return Portal.Json($"Removed {removed.Count} attendee(s) from {Str(item, "strEventName")}.");
            });
        });

        app.MapGet("api/adminevents/GetEventAttendeesById", (HttpContext context) => portal.ForUser(context, (company, user) =>
        {
            var item = Find(store.Events, "pkeventID", Portal.Query(context, "eventId"));
            if (item is null)
            {
                return Results.NotFound();
            }
            var attendees = Objects(item["attendees"]).Select(attendee =>
            {
                var person = store.User(Int(attendee, "RosterID"))?["details"];
                return (JsonNode)new JsonObject
                {
                    ["Attendance"] = Int(attendee, "bitAttended") == 1 ? "Attended" : "Registered",
                    ["DispName"] = $"{Str(person, "FirstName")} {Str(person, "LastName")}", ["strFName"] = Str(person, "FirstName"), ["strLName"] = Str(person, "LastName"),
                    ["strDepartment"] = Str(person, "Department"), ["strProperty"] = Str(person, "Property"), ["strTitle"] = Str(person, "Title"), ["strEmail"] = Str(person, "Email"),
                    ["intGrade"] = Int(attendee, "intGrade").ToString(), ["intAttendance"] = Int(attendee, "bitAttended"), ["GradingOpts"] = Int(item, "intGradingOptions"),
                    ["Status"] = Int(attendee, "bitAttended") == 1 ? "Attended" : "Registered", ["pkRosterEventID"] = Int(attendee, "pkRosterEventID"),
                    ["bitAttended"] = Int(attendee, "bitAttended") == 1, ["decRosterID"] = Int(attendee, "RosterID"), ["JoinTime"] = Str(item, "dtmStart"),
                };
            }).ToArray();
            return Portal.Json(new JsonObject
            {
                ["attendees"] = new JsonArray(attendees),
                ["waitingList"] = new JsonArray(),
                ["eventData"] = new JsonArray(new JsonObject
                {
                    ["strEventName"] = Str(item, "strEventName"), ["strIntegrationEventID"] = "", ["dtmStart"] = Str(item, "dtmStart"), ["UnivID"] = CourseIdOf(company),
                }),
                ["lastSyncedDate"] = new JsonArray(),
            });
        }));

        app.MapPost("api/Common/GeneratePDF", async (HttpContext context) =>
        {
            var body = await Portal.Body(context);
            return portal.ForUser(context, (company, user) =>
                Results.File(Pdf.FromHtml(Str(body, "html")), "application/pdf", Str(body, "filename") == "" ? "document.pdf" : Str(body, "filename")));
        });

        app.MapGet("api/mytraining/resources", (HttpContext context) => portal.ForUser(context, (company, user) =>
            Portal.Json(new JsonArray(Objects(store.Resources).OrderBy(resource => Int(resource, "ResourceOrder")).Select(resource => resource.DeepClone()).ToArray()))));

        app.MapGet("api/mytraining/resource", (HttpContext context) => portal.ForUser(context, (company, user) =>
            Portal.Json(Find(store.Resources, "ResourceID", Portal.Query(context, "Id"))?.DeepClone() ?? new JsonObject())));

        app.MapGet("api/mytraining/resourceByLoc", (HttpContext context) => portal.ForUser(context, (company, user) =>
            Portal.Json(Find(store.Resources, "ResourceLocationID", Portal.Query(context, "Id"))?.DeepClone() ?? new JsonObject())));

        app.MapGet("api/mytraining/lpStepData", (HttpContext context) => portal.ForUser(context, (company, user) =>
        {
            var step = Objects(store.LearningPlans).SelectMany(plan => Objects(plan["Steps"])).FirstOrDefault(candidate => Int(candidate, "pkStepID") == Portal.Query(context, "stepID"));
            return Portal.Json(step is null ? new JsonArray() : new JsonArray(new JsonObject
            {
                ["Title"] = Str(step, "strName"),
                ["Source"] = $"https://{context.Request.Host}/content2/lpstep/{Int(step, "pkStepID")}?type={Portal.Query(context, "stepType")}",
                ["CloseCommand"] = "close", ["Source2"] = "", ["StpRosterID"] = Int(user, "RosterID"),
            }));
        }));
    }

    static JsonObject EventRow(JsonObject item, JsonObject attendee) => new()
    {
        ["strEventName"] = Str(item, "strEventName"), ["pkeventID"] = Int(item, "pkeventID"), ["strLocation"] = Str(item, "strLocation"),
        ["strOrganizerName"] = Str(item, "strOrganizerName"), ["dtmStart"] = Str(item, "dtmStart"), ["dtmEnd"] = Str(item, "dtmEnd"),
        ["bitAttended"] = Int(attendee, "bitAttended"), ["intGrade"] = Int(attendee, "intGrade"), ["intGradingOptions"] = Int(item, "intGradingOptions"),
        ["StudentStatus"] = Int(attendee, "bitAttended") == 1 ? "Attended" : "Registered", ["strTZID"] = Str(item, "strTZID"),
        ["fkRosterID"] = Int(attendee, "RosterID"), ["pkRosterEventID"] = Int(attendee, "pkRosterEventID"), ["TagIDs"] = Str(item, "TagIDs"),
        ["TagTitles"] = Str(item, "TagTitles"), ["intManualPassingGrade"] = Int(item, "intManualPassingGrade"), ["bitClosed"] = Bool(item, "bitClosed"),
        ["strColor"] = Str(item, "strColor"), ["bitAttRequired"] = Bool(item, "bitAttRequired"),
    };
}

/// <summary>A user's progress, computed from their enrolments, attendance and uploads.</summary>
public static class Progress
{
    public static DateTime? Date(string text) => DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : null;

    static bool Passed(string date) => Date(date) is DateTime when && when < DateTime.Now;

    public static JsonObject? Enrolment(JsonObject user, string kind, int id) => Find(Array(user, kind), "id", id);

    public static JsonObject? Attendee(JsonObject? item, int rosterId) => Find(Array(item ?? new JsonObject(), "attendees"), "RosterID", rosterId);

    public static bool HasTag(JsonObject item, int tag) => Str(item, "TagIDs").Split(',', StringSplitOptions.TrimEntries).Contains(tag.ToString());

    public static bool CourseDone(JsonObject user, JsonObject course)
    {
        var enrolment = Enrolment(user, "courses", Int(course, "pkMiniCourseID"));
        return enrolment is not null && Int(enrolment, "TotalPagesVisted") >= Int(course, "TotalPages");
    }

    public static int CompletedCourses(DataStore store, JsonObject user) =>
        Objects(store.Courses).Count(course => Enrolment(user, "courses", Int(course, "pkMiniCourseID")) is not null && CourseDone(user, course));

    public static JsonObject CourseRow(JsonObject user, JsonObject course)
    {
        var enrolment = Enrolment(user, "courses", Int(course, "pkMiniCourseID"));
        var row = new JsonObject
        {
            ["dtmExpired"] = null, ["dtmValidated"] = "", ["OwnedCourse"] = enrolment is null ? 0 : 1, ["intLAstPageVisited"] = 0,
            ["dtmstarted"] = "", ["dtmcompleted"] = "", ["MiniCoursePreReqNotCompleted"] = "", ["CommentPosted"] = 0, ["TotalPagesVisted"] = 0,
        };
        foreach (var (key, value) in course.Concat(enrolment ?? new JsonObject()).Where(pair => pair.Key != "id"))
        {
            row[key] = value?.DeepClone();
        }
        var visited = Int(row, "TotalPagesVisted");
        row["intstatus"] = visited == 0 ? 0 : visited < Int(course, "TotalPages") ? 1 : 2;
        return row;
    }

    /// <summary>The plan's steps as the user stands on them.</summary>
    public static List<JsonObject> Steps(DataStore store, JsonObject user, JsonObject plan)
    {
        var rosterId = Int(user, "RosterID");
        var enrolment = Enrolment(user, "learningPlans", Int(plan, "pkPlanID"));
        var steps = new List<JsonObject>();
        foreach (var step in Objects(plan["Steps"]))
        {
            var type = Int(step, "intType");
            var id = Int(step, "pkStepID");
            var genId = Int(step, "GenID");
            var progress = Array(enrolment ?? new JsonObject(), "completedSteps").Any(done => (int)done! == id) ? "Completed" : "";
            if (type == 1 && Find(store.Courses, "pkMiniCourseID", genId) is JsonObject course)
            {
                var pages = Math.Max(1, Int(course, "TotalPages"));
                var percent = 100 * Int(Enrolment(user, "courses", genId), "TotalPagesVisted") / pages;
                progress = CourseDone(user, course) ? "Completed" : percent > 0 ? $"{percent}" : "";
            }
            else if (type == 3)
            {
                // GenID is the tag whose events fulfil the step
                var mine = Objects(store.Events).Where(item => HasTag(item, genId)).Select(item => (item, attendee: Attendee(item, rosterId))).Where(pair => pair.attendee is not null).ToList();
                var attended = mine.FirstOrDefault(pair => Int(pair.attendee, "bitAttended") == 1);
                progress = attended.item is not null ? $"Completed-{Int(attended.item, "pkeventID")}" : mine.Count > 0 ? $"event-{Int(mine[0].item, "pkeventID")}" : "pick-event";
            }
            else if (type == 15)
            {
                var video = Objects(user["uploads"]).LastOrDefault(upload => Str(upload, "method") == "learningplanvideoresponse" && Int(upload, "genericId") == id);
                progress = video is null ? "" : "Completed-" + Str(video, "path");
            }
            var done = progress.Contains("Completed");
            steps.Add(new JsonObject
            {
                ["pkStepID"] = id, ["intType"] = type, ["strName"] = Str(step, "strName"), ["strAction"] = Str(step, "strAction"),
                ["strConditions"] = Str(step, "strConditions"), ["strStatus"] = done ? "Completed" : progress == "" ? "Not Started" : "In Progress",
                ["intStatus"] = done ? 1 : 0, ["stepRosID"] = rosterId * 100 + id % 100, ["expiresOnDate"] = Str(enrolment, "dtmcompleteBy"),
                ["currentProgress"] = type == 0 ? "" : progress, ["GenID"] = genId, ["hasAccess"] = Bool(step, "hasAccess"),
            });
        }
        return steps;
    }

    public static JsonObject PlanRow(DataStore store, JsonObject user, JsonObject plan)
    {
        var steps = Steps(store, user, plan).Where(step => Int(step, "intType") != 0).ToList();
        var enrolment = Enrolment(user, "learningPlans", Int(plan, "pkPlanID"));
        return new JsonObject
        {
            ["pkPlanID"] = Int(plan, "pkPlanID"), ["strName"] = Str(plan, "strName"), ["strDescription"] = Str(plan, "strDescription"),
            ["strLogo"] = Str(plan, "strLogo"), ["fkCourseID"] = Int(plan, "fkCourseID"),
            ["dtmcompleteBy"] = Str(enrolment, "dtmcompleteBy") == "" ? null : Str(enrolment, "dtmcompleteBy"),
            ["intTotalSteps"] = steps.Count, ["intTotalAssigned"] = steps.Count,
            ["intTotalCompleted"] = steps.Count(step => Int(step, "intStatus") == 1), ["intPosition"] = 0, ["hasContainer"] = 0,
        };
    }

    public static (int PastDue, int InProgress) Metadata(DataStore store, JsonObject user, string kind)
    {
        switch (kind)
        {
            case "course":
                var courses = Objects(user["courses"]).Select(enrolment => (enrolment, course: Find(store.Courses, "pkMiniCourseID", Int(enrolment, "id")))).Where(pair => pair.course is not null).ToList();
                return (courses.Count(pair => Passed(Str(pair.enrolment, "dtmExpired")) && !CourseDone(user, pair.course!)),
                        courses.Count(pair => Int(pair.enrolment, "TotalPagesVisted") > 0 && !CourseDone(user, pair.course!)));
            case "learningplan":
                var plans = Objects(user["learningPlans"]).Select(enrolment => Find(store.LearningPlans, "pkPlanID", Int(enrolment, "id"))).Where(plan => plan is not null).Select(plan => PlanRow(store, user, plan!)).ToList();
                return (plans.Count(plan => Passed(Str(plan, "dtmcompleteBy")) && Int(plan, "intTotalCompleted") < Int(plan, "intTotalSteps")),
                        plans.Count(plan => Int(plan, "intTotalCompleted") > 0 && Int(plan, "intTotalCompleted") < Int(plan, "intTotalSteps")));
            case "event":
                var mine = Objects(store.Events).Where(item => Attendee(item, Int(user, "RosterID")) is not null).ToList();
                return (mine.Count(item => Passed(Str(item, "dtmEnd")) && Bool(item, "bitAttRequired") && Int(Attendee(item, Int(user, "RosterID")), "bitAttended") != 1),
                        mine.Count(item => !Passed(Str(item, "dtmEnd"))));
            default:
                return (0, 0);
        }
    }

    /// <summary>The user's assigned tasks less those already done; section headers (LPType0) stay only above a task.</summary>
    public static List<JsonObject> PendingTasks(DataStore store, JsonObject user)
    {
        var rosterId = Int(user, "RosterID");
        bool Done(JsonObject task)
        {
            var action = Str(task, "app_action");
            var id = int.TryParse(action.Split('-').Last(), out var number) ? number : 0;
            if (action.Contains("-rec-"))
            {
                return false;
            }
            return action.Split('-')[0] switch
            {
                "e" when action.StartsWith("e-tag-") => Objects(store.Events).Any(item => HasTag(item, id) && Attendee(item, rosterId) is not null),
                "e" => Int(Attendee(Find(store.Events, "pkeventID", id), rosterId), "bitAttended") == 1,
                "c" => Find(store.Courses, "pkMiniCourseID", id) is JsonObject course && CourseDone(user, course),
                "lp" => Find(store.LearningPlans, "pkPlanID", id) is JsonObject plan && PlanRow(store, user, plan) is var row && Int(row, "intTotalCompleted") >= Int(row, "intTotalSteps"),
                _ => false,
            };
        }
        var open = Objects(user["pendingTasks"]).Where(task => Str(task, "style") == "LPType0" || !Done(task)).ToList();
        return open.Where((task, index) => Str(task, "style") != "LPType0" || (index + 1 < open.Count && Str(open[index + 1], "style") != "LPType0")).ToList();
    }
}

// Stand-in for the Services API (api/...): sign-in helpers, config and lookups, people, consultations and questionnaires.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace DorveLor.Server
{
    public partial class Api
    {
        readonly Store _store;
        readonly Identity _identity;
        readonly Broker _broker;

        public Api(Store store, Identity identity, Broker broker) { _store = store; _identity = identity; _broker = broker; }

        static Guid? Project(HttpRequest r) => r.Header("project");

        // An entity belongs to the selected project when its AppId/ProjectId is that project or unset.
        static bool InProject(JObject e, Guid? project)
        {
            if (project == null) return true;
            var a = e.G("AppId") ?? e.G("ProjectId");
            return a == null || a == Guid.Empty || a == project;
        }

        // Like the real API, a missing single object answers 204 with no body.
        static IResult OkOrEmpty(JToken t) => t == null ? Results.NoContent() : Json.Ok(t);

        static JArray Arr(IEnumerable<JObject> items) => new JArray(items);

        // Keeps a child list out of the parent and stores each child in its own table.
        void Split(JObject parent, string listName, string type, string fkName, Guid? fk)
        {
            if (parent.P(listName) is JArray list)
                foreach (JObject c in list)
                {
                    if (fk != null && c.G(fkName) == null) c[fkName] = fk;
                    _store.Put(type, c, save: false);
                }
            parent.Remove(listName);
        }

        // Push a download action to the users' devices; a missing broker does not fail the API call.
        void Push(IEnumerable<Guid?> users, string type, Guid? id)
        {
            try
            {
                _broker.Notify(users.Where(u => u != null).Select(u => u.ToString()),
                    new JArray(new JObject { ["MessageActionType"] = 0, ["AffectedId"] = id, ["Type"] = type, ["Id"] = Guid.NewGuid() }));
            }
            catch (Exception e) { Console.WriteLine("push failed: " + e.Message); }
        }

        IEnumerable<Guid?> ProjectUsers(Guid? project, string role) => _store.List("Users").Cast<JObject>()
            .Where(u => u.S("Role") == role && (project == null || ((u.P("ProjectIds") as JArray) ?? new JArray()).Any(p => (Guid?)p == project)))
            .Select(u => u.G("Id"));

        public void Map(WebApplication app)
        {
            MapAccount(app);
            MapLookups(app);
            MapPeople(app);
            MapConsultations(app);
            MapMore(app);
            MapGeneric(app);
        }

        void MapAccount(WebApplication app)
        {
            app.MapGet("api/user/passwordChangeRequired", (HttpContext c) => Json.Ok(_identity.UserById(c.UserId())?.Value<bool?>("PasswordChangeRequired") ?? false));

            app.MapGet("api/user/profile", (HttpContext c) =>
            {
                var u = _identity.UserById(c.UserId());
                if (u == null) return Results.NotFound();
                var p = _store.Get("Person", c.UserId());
                return Json.Ok(new JObject { ["Email"] = u["Email"], ["Firstname"] = p?.S("FirstName"), ["Lastname"] = p?.S("LastName") });
            });

            app.MapPost("api/user/changePassword", async Task<IResult> (HttpContext c) =>
            {
                var b = (JObject)await Json.Body(c.Request);
                var u = _identity.UserById(c.UserId());
                if (u == null) return Results.NotFound();
                if (b.S("OldPassword") != (string)u["Password"]) return Json.Bad("The current password is not correct.");
                if (string.IsNullOrEmpty(b.S("NewPassword")) || b.S("NewPassword") != b.S("ConfirmPassword")) return Json.Bad("The new passwords do not match.");
                u["Password"] = b.S("NewPassword");
                u["PasswordChangeRequired"] = false;
                _store.Save();
                return Json.Ok(true);
            });

            app.MapPost("api/user/forgotPasswordPost", async (HttpRequest r) =>
            {
                var b = (JObject)await Json.Body(r);
                var u = _identity.FindUser(b?.S("Username"));
                if (u == null) return Json.Bad("Unknown user name.");
                // The old password and sessions end; the temporary password is "sent" to the server's log and kept with the request.
                var temporary = $"Tmp{RandomNumberGenerator.GetInt32(1000000):D6}!";
                u["Password"] = temporary;
                u["PasswordChangeRequired"] = true;
                _store.Take("RefreshTokens", t => (string)t["Username"] == (string)u["Username"]);
                _store.Add("PasswordResetRequests", new JObject { ["Username"] = u["Username"], ["Requested"] = DateTime.UtcNow, ["TemporaryPassword"] = temporary });
                Console.WriteLine($"Temporary password for {u["Username"]}: {temporary}");
                return Json.Ok(true);
            });

            // The whole query string is the user name.
            app.MapGet("api/user/usernameAvailable", (HttpRequest r) =>
                Json.Ok(_identity.FindUser(Uri.UnescapeDataString(r.QueryString.Value?.TrimStart('?') ?? "")) == null));

            app.MapPost("api/patient/register/{mobileProjectId:int}", async (int mobileProjectId, HttpRequest r) =>
            {
                var b = (JObject)await Json.Body(r);
                string name = b?.S("Username"), pwd = b?.S("Password");
                JObject Fail(string m) => new JObject { ["Result"] = false, ["ResultMessage"] = m };
                if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(pwd)) return Json.Ok(Fail("User name and password are required."));
                if (pwd != b.S("ConfirmPassword")) return Json.Ok(Fail("The passwords do not match."));
                if (_identity.FindUser(name) != null) return Json.Ok(Fail("That user name is taken."));
                var project = _store.All("App").FirstOrDefault(a => a.S("MobileProjectId") == mobileProjectId.ToString());
                var id = Guid.NewGuid();
                _store.List("Users").Add(new JObject
                {
                    ["Id"] = id.ToString(), ["Username"] = name, ["Password"] = pwd, ["Email"] = b.S("Email"), ["Role"] = "patient",
                    ["OrganisationIds"] = new JArray(project?.S("OrganisationId")), ["ProjectIds"] = new JArray(project?.S("Id")),
                    ["Permissions"] = _store.Seed["PatientPermissions"].DeepClone(),
                });
                DateTime.TryParse(b.S("DOB"), out var dob);
                var person = new JObject
                {
                    ["Id"] = id, ["FirstName"] = b.S("FirstName"), ["LastName"] = b.S("LastName"), ["Email"] = b.S("Email"),
                    ["IdentificationNo"] = b.S("IDNumber"), ["MobileNumber"] = b.S("MobileNumber"), ["DOB"] = b.S("DOB") == null ? null : dob,
                    ["DoctorName"] = b.S("DoctorName"), ["IsPatient"] = true, ["IsPractitioner"] = false, ["Status"] = 1,
                    ["Datestamp"] = DateTime.UtcNow, ["AppId"] = project?.S("Id"), ["ProjectId"] = project?.S("Id"),
                };
                _store.Put("Person", (JObject)person.DeepClone(), save: false);
                _store.Put("Patient", person, save: false);
                if (!string.IsNullOrEmpty(b.S("VoucherCode")))
                    _store.Put("PersonVoucher", new JObject { ["VoucherCode"] = b.S("VoucherCode"), ["PersonId"] = id, ["Status"] = 1, ["Redeemed"] = 0, ["Datestamp"] = DateTime.UtcNow }, save: false);
                _store.Save();
                return Json.Ok(new JObject { ["Result"] = true, ["ResultMessage"] = "Registered", ["ResultObject"] = id });
            });

            app.MapGet("termsAndConditions.html", () => Results.Content($"<html><body><h1>Terms and conditions</h1><p>{_store.Seed["TermsAndConditions"]}</p></body></html>", "text/html"));
            app.MapGet("privacyPolicy.html", () => Results.Content($"<html><body><h1>Privacy policy</h1><p>{_store.Seed["PrivacyPolicy"]}</p></body></html>", "text/html"));
            app.MapGet("Tutorial.html", () => Results.Content($"<html><body><h1>How the app works</h1><p>{_store.Seed["Tutorial"]}</p></body></html>", "text/html"));
        }

        void MapLookups(WebApplication app)
        {
            // The signed-in user's organisations, projects, permissions and role questionnaire groups.
            app.MapGet("api/config", (HttpContext c) =>
            {
                var u = _identity.UserById(c.UserId());
                if (u == null) return Results.NotFound();
                var orgIds = ((JArray)u["OrganisationIds"]).Select(o => (Guid?)o).ToList();
                var projIds = ((JArray)u["ProjectIds"]).Select(o => (Guid?)o).ToList();
                var projects = _store.All("App", a => projIds.Contains(a.G("Id")) && orgIds.Contains(a.G("OrganisationId")));
                var roles = (u.P("RoleIds") as JArray) ?? new JArray();
                var orgs = _store.All("Organisation", o => orgIds.Contains(o.G("Id"))).Select(o =>
                {
                    o["PermissionsWithRights"] = u["Permissions"].DeepClone();
                    o["RoleIds"] = roles.DeepClone();
                    o["Projects"] = new JArray(projects.Where(p => p.G("OrganisationId") == o.G("Id")).Select(p => p["Id"]));
                    return o;
                });
                var roleIds = roles.Select(x => (Guid?)x).ToList();
                return Json.Ok(new JObject
                {
                    ["Id"] = u["Id"], ["HasLocalPasswordSet"] = true, ["DefaultLandingPage"] = u.S("DefaultLandingPage") ?? "",
                    ["PasswordExpiryDays"] = null, ["IsSuperAdmin"] = false,
                    ["ThemeName"] = projects.FirstOrDefault()?.S("ThemeName") ?? "", ["SkinName"] = projects.FirstOrDefault()?.S("SkinName") ?? "",
                    ["AppId"] = projects.FirstOrDefault()?["Id"], ["AppName"] = _store.Seed["AppName"],
                    ["Organisations"] = Arr(orgs), ["Projects"] = Arr(projects),
                    ["ExcludedObjects"] = Arr(_store.All("ExcludedObjectModel", e => projIds.Contains(e.G("AppId")) || (e.G("RoleId") != null && roleIds.Contains(e.G("RoleId"))))),
                    ["RoleQuestionnaireGroups"] = Arr(_store.All("RoleQuestionnaireGroup", g => roleIds.Contains(g.G("RoleId")))),
                });
            });

            app.MapGet("api/config/ipad/{section}", (string section) => Json.Ok(Arr(_store.All("TorretecConfig", t => t.S("Section") == section))));

            app.MapGet("api/LookupValue/userApps", (HttpContext c) =>
            {
                var projIds = ((_identity.UserById(c.UserId())?.P("ProjectIds") as JArray) ?? new JArray()).Select(p => (Guid?)p).ToList();
                return Json.Ok(Arr(_store.All("LookupValue", l => l.G("ProjectId") == null || projIds.Contains(l.G("ProjectId")))));
            });
            app.MapGet("api/LookupValue/{id:guid}", (Guid id) => OkOrEmpty(_store.Get("LookupValue", id)));

            app.MapGet("api/consultationType/availableConsultationTypes", (HttpRequest r) => Json.Ok(Arr(_store.All("ConsultationType", t =>
                Project(r) == null || ((t.P("AppConsultationTypes") as JArray) ?? new JArray()).Cast<JObject>().Any(a => a.G("AppId") == Project(r))))));
            // A consultation type with its lookup category (the lookup group that names the type) and its element settings.
            app.MapGet("api/ConsultationType/Id/{id:guid}", (Guid id) =>
            {
                var t = _store.Get("ConsultationType", id);
                if (t != null)
                {
                    t["QuestionnaireCategory"] = _store.All("QuestionnaireLookupGroup", g => g.Is("ConsultationTypeId", id)).Select(LookupGroup).FirstOrDefault();
                    t["ElementSettings"] = Arr(_store.All("ElementSetting", e => e.Is("ConsultationTypeId", id)));
                }
                return OkOrEmpty(t);
            });

            // Categories with their groups and each group's items.
            app.MapGet("api/QuestionnaireCategory", () => Json.Ok(Arr(_store.All("QuestionnaireCategory").Select(cat =>
            {
                cat["QuestionnaireGroups"] = Arr(_store.All("QuestionnaireGroup", g => g.Is("QuestionnaireCategoryId", cat.G("Id"))).Select(g =>
                {
                    g["QuestionnaireItems"] = Arr(_store.All("QuestionnaireItem", i => i.Is("QuestionnaireGroupId", g.G("Id"))));
                    return g;
                }));
                return cat;
            }))));

            app.MapGet("api/QuestionnaireCategory/lookups", (HttpRequest r) =>
            {
                var perProject = string.Equals(r.Query["perProject"], "true", StringComparison.OrdinalIgnoreCase);
                return Json.Ok(Arr(_store.All("QuestionnaireLookupGroup", g => !perProject || InProject(g, Project(r))).Select(LookupGroup)));
            });

            app.MapGet("api/user/facilitiesForApps", (HttpContext c) =>
            {
                var projIds = ((_identity.UserById(c.UserId())?.P("ProjectIds") as JArray) ?? new JArray()).Select(p => (Guid?)p)
                    .Where(p => Project(c.Request) == null || p == Project(c.Request));
                var res = new JObject();
                foreach (var p in projIds) res[p.ToString()] = Arr(Facilities(p));
                return Json.Ok(res);
            });

            app.MapGet("api/facilities/details/{id?}", (string id, HttpRequest r) =>
                OkOrEmpty(Guid.TryParse(id, out var g) ? Facility(_store.Get("Facility", g)) : Facilities(Project(r)).FirstOrDefault()));

            app.MapGet("api/qaprocess/dropdown", (HttpRequest r) => Json.Ok(Arr(_store.All("QAProcess", q => r.Header("organisation-context") == null || q.Is("OrganisationId", r.Header("organisation-context"))))));
        }

        JObject LookupGroup(JObject g)
        {
            g["QuestionnaireLookupValues"] = Arr(_store.All("QuestionnaireLookupValue", v => v.Is("QuestionnaireLookupGroupId", g.G("Id"))));
            return g;
        }

        JObject Facility(JObject f)
        {
            if (f != null) f["FacilityProjects"] = Arr(_store.All("FacilityProject", fp => fp.Is("FacilityId", f.G("Id"))));
            return f;
        }

        IEnumerable<JObject> Facilities(Guid? project) => _store.All("Facility").Select(Facility)
            .Where(f => project == null || ((JArray)f["FacilityProjects"]).Cast<JObject>().Any(fp => fp.Is("ProjectId", project)));
    }
}

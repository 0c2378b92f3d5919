// Stand-in for the Services API: people, patients, consultations, questionnaire answers and woundcare.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace DorveLor.Server
{
    public partial class Api
    {
        static readonly (string List, string Type, string Fk)[] PersonChildren =
        {
            ("Addresses", "Address", "PersonId"), ("ContactDetails", "ContactDetail", "PersonId"), ("NextOfKins", "NextOfKin", "PatientId"),
            ("MedicalAids", "PatientMedicalAid", "PatientId"), ("PersonVouchers", "PersonVoucher", "PersonId"),
        };

        JObject Person(Guid? id) => _store.Get("Person", id) ?? _store.Get("Patient", id);

        // A patient with the child rows the app reads, rebuilt from their tables.
        JObject Patient(Guid? id)
        {
            var p = _store.Get("Patient", id);
            if (p == null) return null;
            foreach (var (list, type, fk) in PersonChildren) p[list] = Arr(_store.All(type, x => x.Is(fk, id)));
            p["ChildMasterPatientIds"] = new JArray(_store.All("Patient", x => x.Is("MasterPartyId", id)).Select(x => x["Id"]));
            return p;
        }

        // Patient and person are one party: a saved patient updates both tables (with its display name), its children go to theirs.
        JObject SavePatient(JObject p, Guid? project)
        {
            if (p.G("Id") == null) p["Id"] = Guid.NewGuid();
            if (p.G("AppId") == null && project != null) p["AppId"] = project;
            foreach (var (list, type, fk) in PersonChildren) Split(p, list, type, fk, p.G("Id"));
            p["Datestamp"] = DateTime.UtcNow;
            var old = _store.Get("Patient", p.G("Id")) ?? new JObject();
            old.Merge(p, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            old["DisplayName"] = $"{old.S("FirstName")} {old.S("LastName")}".Trim();
            _store.Put("Person", (JObject)old.DeepClone(), save: false);
            return _store.Put("Patient", old);
        }

        IEnumerable<JObject> Consultations(Func<JObject, bool> where) => _store.All("Consultation", where).OrderByDescending(c => (DateTime?)c.P("ConsultationDate"));

        // Consultation with its questionnaire answers and woundcare assessment.
        JObject Overview(Guid? id)
        {
            var c = _store.Get("Consultation", id);
            if (c == null) return null;
            c["QuestionnaireGroupAnswers"] = Arr(GroupAnswers(a => a.Is("ConsultationId", id)));
            var wa = _store.Get("WoundcareAssessment", id);
            if (wa != null)
            {
                wa["WoundcareWoundDTOs"] = Arr(_store.All("WoundcareWound", w => w.Is("WoundcareAssessmentId", id)));
                wa["WoundcareProgressDTOs"] = Arr(_store.All("WoundcareProgres", w => w.Is("WoundcareAssessmentId", id)).Select(p =>
                {
                    p["WoundcareWoundProgressDTOs"] = Arr(_store.All("WoundcareWoundProgres", w => w.Is("WoundcareProgressId", p.G("Id"))));
                    return p;
                }));
                c["WoundcareAssessment"] = wa;
            }
            c["Practitioner"] = Person(c.G("PractitionerId"));
            return c;
        }

        IEnumerable<JObject> GroupAnswers(Func<JObject, bool> where) => _store.All("QuestionnaireGroupAnswer", where).Select(g =>
        {
            g["QuestionnaireItemPropertyItemAnswers"] = Arr(_store.All("QuestionnaireItemPropertyItemAnswer", a => a.Is("QuestionnaireGroupAnswerId", g.G("Id"))));
            return g;
        });

        JObject SaveConsultation(JObject c, Guid? project, Guid? user)
        {
            if (c.G("Id") == null) c["Id"] = Guid.NewGuid();
            if (c.G("AppId") == null && project != null) c["AppId"] = project;
            if (c.P("QuestionnaireGroupAnswers") is JArray qs)
                foreach (JObject g in qs)
                {
                    g["ConsultationId"] = c["Id"];
                    Split(g, "QuestionnaireItemPropertyItemAnswers", "QuestionnaireItemPropertyItemAnswer", "QuestionnaireGroupAnswerId", g.G("Id") ?? (Guid?)(g["Id"] = Guid.NewGuid()));
                    _store.Put("QuestionnaireGroupAnswer", g, save: false);
                }
            c.Remove("QuestionnaireGroupAnswers");
            c.Remove("Practitioner");
            c["Datestamp"] = DateTime.UtcNow;
            if (c.G("ChangedBy") == null && user != null) c["ChangedBy"] = user;
            var old = _store.Get("Consultation", c.G("Id")) ?? new JObject();
            old.Merge(c, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            return _store.Put("Consultation", old);
        }

        // Answers of one questionnaire group for a consultation, a party or a batch; the group answer row is kept in step.
        IResult SaveAnswers(JArray answers, Guid? groupId, string ownerField, Guid? owner)
        {
            if (answers == null || groupId == null) return Json.Bad("answers and questionnaireGroupId are required");
            foreach (var groupAnswerId in answers.Cast<JObject>().Select(a => a.G("QuestionnaireGroupAnswerId")).Distinct())
            {
                var g = _store.Get("QuestionnaireGroupAnswer", groupAnswerId) ?? new JObject { ["Id"] = groupAnswerId ?? Guid.NewGuid(), ["Status"] = 1 };
                g["QuestionnaireGroupId"] = groupId;
                g[ownerField] = owner;
                g["Datestamp"] = DateTime.UtcNow;
                _store.Put("QuestionnaireGroupAnswer", g, save: false);
                foreach (JObject a in answers.Where(a => ((JObject)a).G("QuestionnaireGroupAnswerId") == groupAnswerId))
                {
                    a["QuestionnaireGroupAnswerId"] = g["Id"];
                    if (a.P("MarkForDelete")?.Type == JTokenType.Boolean && (bool)a.P("MarkForDelete")) _store.Remove("QuestionnaireItemPropertyItemAnswer", a.G("Id") ?? Guid.Empty);
                    else _store.Put("QuestionnaireItemPropertyItemAnswer", a, save: false);
                }
            }
            _store.Save();
            return Json.Ok(answers.Count);
        }

        void MapPeople(WebApplication app)
        {
            app.MapGet("api/person/{id:guid}", (Guid id) => OkOrEmpty(Person(id)));
            app.MapGet("api/practitioner/{id:guid}", (Guid id) => OkOrEmpty(Person(id)));
            app.MapGet("api/person/contactDetails/{id:guid}", (Guid id) => Json.Ok(Arr(_store.All("ContactDetail", x => x.Is("PersonId", id)))));
            app.MapPost("api/person/savePhoto/{id:guid}", async (Guid id, HttpRequest r) =>
            {
                var b = (JObject)await Json.Body(r);
                foreach (var t in new[] { "Person", "Patient" })
                {
                    var p = _store.Get(t, id);
                    if (p == null) continue;
                    p["Photo"] = b?.S("Photo");
                    p["ProfilePicSrc"] = b?.S("Photo");
                    _store.Put(t, p);
                }
                return Person(id) == null ? Results.NotFound() : Json.Ok(new JObject { ["Id"] = id });
            });

            app.MapGet("api/userprofile/{id:guid}", (Guid id) =>
            {
                var u = _identity.UserById(id);
                var p = Person(id);
                return u == null ? Results.NotFound() : Json.Ok(new JObject
                {
                    ["Id"] = id, ["Username"] = u["Username"], ["Email"] = u["Email"], ["PhoneNumber"] = p?.S("MobileNumber"),
                    ["DisplayName"] = p == null ? u["Username"] : $"{p.S("FirstName")} {p.S("LastName")}",
                });
            });

            app.MapGet("api/patient/{id:guid}", (Guid id) => OkOrEmpty(Patient(id)));
            app.MapPost("api/patient/create", async (HttpRequest r) => Json.Ok(SavePatient((JObject)await Json.Body(r), Project(r))));
            app.MapPost("api/patient/update/{id:guid}", async (Guid id, HttpRequest r) =>
            {
                var p = (JObject)await Json.Body(r);
                p["Id"] = id;
                return Json.Ok(SavePatient(p, Project(r)));
            });

            app.MapGet("api/patient/lastModifiedWithConsultations/{id:guid}", (Guid id) =>
            {
                var p = Person(id);
                return p == null ? Results.NotFound() : Json.Ok(new JObject { ["PatientData"] = p.P("Datestamp"), ["Consultations"] = Arr(Consultations(c => c.Is("PatientId", id))) });
            });
            app.MapGet("api/patient/consultations/{id:guid}", (Guid id) => Json.Ok(Arr(Consultations(c => c.Is("PatientId", id)).Select(c => Overview(c.G("Id"))))));
            app.MapGet("api/patient/consultationsPatientsApp/{id:guid}", (Guid id) => Json.Ok(Arr(Consultations(c => c.Is("PatientId", id) || c.Is("RequestedById", id)).Select(c => Overview(c.G("Id"))))));
            app.MapGet("api/patient/familyMembers/{id:guid}", (Guid id) =>
            {
                var family = Person(id)?.G("PatientFamilyId");
                return Json.Ok(Arr(_store.All("Patient", p => p.Is("Id", id) || p.Is("MasterPartyId", id) || (family != null && p.Is("PatientFamilyId", family))).Select(p => Patient(p.G("Id")))));
            });
            app.MapGet("api/patient/primaryMemberCardLoaded/{id:guid}", (Guid id) => Json.Ok(Person(id)?.Value<bool?>("PrimaryMemberCardLoaded") ?? false));
            app.MapGet("api/patient/exists/{id:guid}", (Guid id, HttpRequest r) =>
            {
                var p = _store.Get("Patient", id);
                return Json.Ok(new JObject { ["PatientExists"] = p != null, ["AllowedToViewPatient"] = p != null && InProject(p, Project(r)) });
            });
            app.MapGet("api/patient/validateUniqueIdentifier/{identifier}", (string identifier, HttpRequest r) =>
                Json.Ok(new JObject { ["PINUnique"] = !_store.All("Patient", p => InProject(p, Project(r)) && (p.S("PublicIdentifier") == identifier || p.S("IdentificationNo") == identifier)).Any() }));
            app.MapPost("api/patient/mobileDuplicates", async (HttpRequest r) =>
            {
                var b = (JObject)await Json.Body(r);
                var no = b?.S("identificationNo");
                return Json.Ok(Arr(string.IsNullOrEmpty(no) ? new List<JObject>() : _store.All("Patient", p => p.S("IdentificationNo") == no
                    && (b.G("identificationTypeId") == null || p.Is("IdentificationTypeId", b.G("identificationTypeId")))).Select(p => Patient(p.G("Id")))));
            });
            app.MapPost("api/patient/lazy", async (HttpRequest r) =>
            {
                var sp = (JObject)await Json.Body(r);
                return Json.Ok(Arr(Page(Search(_store.All("Patient", p => InProject(p, Project(r))), sp), sp).Select(VMPatient)));
            });
            app.MapPost("api/patient/lazyCount", async (HttpRequest r) => Json.Ok(Search(_store.All("Patient", p => InProject(p, Project(r))), (JObject)await Json.Body(r)).Count()));
            app.MapGet("api/patient/GetBannersForPatient/{id:guid}", (Guid id, HttpRequest r) =>
                Json.Ok(Arr(_store.All("PatientBanners", b => b.Is("PatientId", id) && InProject(b, Project(r))))));
            app.MapGet("api/Patient/BannerInfo/{id:guid}", (Guid id) => OkOrEmpty(_store.All("PatientBanners", b => b.Is("PatientId", id)).OrderBy(b => (int?)b.P("Sequence")).FirstOrDefault()));
        }

        JObject VMPatient(JObject p) => new JObject
        {
            ["Id"] = p["Id"], ["FirstName"] = p.P("FirstName"), ["LastName"] = p.P("LastName"), ["Dob"] = p.P("DOB"), ["Email"] = p.P("Email"),
            ["IdentificationNo"] = p.P("IdentificationNo"), ["PublicIdentifier"] = p.P("PublicIdentifier"), ["Photo"] = p.P("Photo"),
            ["OnlinePatient"] = _identity.UserById(p.G("Id")) != null, ["FriendlyName"] = $"{p.S("FirstName")} {p.S("LastName")}".Trim(),
        };

        // SearchParams: Filters [{ColumnName, FilterValue}] match by "contains"; a filter without a column, or on "anySearch", matches any field.
        static IEnumerable<JObject> Search(IEnumerable<JObject> items, JObject sp)
        {
            foreach (JObject f in (sp?.P("Filters") as JArray) ?? new JArray())
            {
                var col = f.S("ColumnName");
                var val = f.S("FilterValue");
                if (string.IsNullOrEmpty(val)) continue;
                items = items.Where(i => (string.IsNullOrEmpty(col) || col == "anySearch"
                    ? i.Properties().Where(p => p.Value.Type == JTokenType.String).Select(p => (string)p.Value)
                    : new[] { i.S(col) ?? (col == "FriendlyName" ? $"{i.S("FirstName")} {i.S("LastName")}" : null) })
                    .Any(v => v != null && v.Contains(val, StringComparison.OrdinalIgnoreCase)));
            }
            return items.OrderBy(i => i.S("LastName")).ThenBy(i => i.S("FirstName"));
        }

        static IEnumerable<JObject> Page(IEnumerable<JObject> items, JObject sp)
        {
            var start = (int?)sp?.P("StartCount") ?? 0;
            var size = (int?)sp?.P("PageSize") ?? 0;
            return size > 0 ? items.Skip(start).Take(size) : items.Skip(start);
        }

        void MapConsultations(WebApplication app)
        {
            app.MapGet("api/Consultation/Overview/v3/{id:guid}", (Guid id) => OkOrEmpty(Overview(id)));
            app.MapPost("api/consultation/create", async Task<IResult> (HttpContext c) => Json.Ok(SaveConsultation((JObject)await Json.Body(c.Request), Project(c.Request), c.UserId())));
            app.MapPost("api/consultation/update/{id:guid}", async (Guid id, HttpContext c) =>
            {
                var b = (JObject)await Json.Body(c.Request);
                b["Id"] = id;
                return Json.Ok(SaveConsultation(b, Project(c.Request), c.UserId()));
            });

            // A patient asks for a consultation: it is stored and the project's practitioners are told.
            app.MapPost("api/consultation/request", async Task<IResult> (HttpContext c) =>
            {
                var b = (JObject)await Json.Body(c.Request);
                if (b?.G("PatientId") == null) return Json.Bad("PatientId is required");
                b.Remove("ConsultationSymptom");
                var saved = SaveConsultation(b, Project(c.Request), c.UserId());
                var project = saved.G("AppId") ?? _store.All("App").FirstOrDefault(a => a.S("MobileProjectId") == b.S("MobileAppProjectId"))?.G("Id");
                Push(ProjectUsers(project, "practitioner"), "Consultation", saved.G("Id"));
                return Json.Ok(saved);
            });

            app.MapPost("api/consultation/updateVitals/{id:guid}", async (Guid id, HttpRequest r) =>
            {
                var vitals = (JArray)await Json.Body(r) ?? new JArray();
                foreach (JObject v in vitals) { v["ConsultationId"] = id; _store.Put("ConsultationVital", v, save: false); }
                _store.Save();
                return Json.Ok(id);
            });

            app.MapPost("api/consultation/updateQuestionnaire/{owner:guid}", async (Guid owner, HttpRequest r) =>
                SaveAnswers((JArray)await Json.Body(r), r.Query["questionnaireGroupId"].ToString() is var g && Guid.TryParse(g, out var gid) ? gid : null,
                    _store.Get("Consultation", owner) != null ? "ConsultationId" : "PartyId", owner));
            app.MapPost("api/questionnaireGroup/updateQuestionnaire", async (HttpRequest r) =>
                SaveAnswers((JArray)await Json.Body(r), Guid.TryParse(r.Query["questionnaireGroupId"], out var gid) ? gid : null,
                    "PartyId", Guid.TryParse(r.Query["partyId"], out var pid) ? pid : null));
            app.MapPost("api/consultationBatch/updateQuestionnaire/{batch:guid}", async (Guid batch, HttpRequest r) =>
                SaveAnswers((JArray)await Json.Body(r), Guid.TryParse(r.Query["questionnaireGroupId"], out var gid) ? gid : null, "ConsultationBatchId", batch));
            app.MapPost("api/questionnaireGroupAnswer/delete/{id:guid}", (Guid id) =>
            {
                foreach (var a in _store.All("QuestionnaireItemPropertyItemAnswer", a => a.Is("QuestionnaireGroupAnswerId", id))) _store.Remove("QuestionnaireItemPropertyItemAnswer", a.G("Id").Value);
                return _store.Remove("QuestionnaireGroupAnswer", id) ? Json.Ok(true) : Results.NotFound();
            });

            // Workflow status changes; the patient's devices are told to download the consultation again.
            IResult Workflow(Guid? id, int? status, JObject body, HttpContext c)
            {
                var cons = _store.Get("Consultation", id);
                if (cons == null && body == null) return Results.NotFound();
                cons ??= new JObject { ["Id"] = id };
                if (body != null) cons.Merge(body);
                if (status != null) cons["WorkFlowId"] = status;
                if (status != null && cons.G("PractitionerId") == null && _identity.UserById(c.UserId())?.S("Role") == "practitioner") cons["PractitionerId"] = c.UserId();
                var saved = SaveConsultation(cons, Project(c.Request), c.UserId());
                Push(new[] { saved.G("PatientId"), saved.G("RequestedById"), saved.G("PractitionerId") }.Where(u => u != c.UserId()), "Consultation", saved.G("Id"));
                return Json.Ok(saved);
            }
            app.MapPost("api/workflow/update", async Task<IResult> (HttpContext c) =>
                Workflow(Guid.TryParse(c.Request.Query["consultationId"], out var id) ? id : null, int.TryParse(c.Request.Query["workflowStatusId"], out var s) ? s : null, await Json.Body(c.Request) as JObject, c));
            app.MapPost("api/workflow/updateAutoWorkflow", async Task<IResult> (HttpContext c) =>
                Workflow(Guid.TryParse(c.Request.Query["consultationId"], out var id) ? id : null, int.TryParse(c.Request.Query["workflowStatusId"], out var s) ? s : null, await Json.Body(c.Request) as JObject, c));

            app.MapPost("api/consultation/heartbeat/{id:guid}", (Guid id, HttpContext c) =>
            {
                var cons = _store.Get("Consultation", id);
                if (cons == null) return Results.NotFound();
                cons["LastHeartbeat"] = DateTime.UtcNow;
                _store.Put("Consultation", cons);
                var who = cons.G("PractitionerId") != null ? new[] { cons.G("PractitionerId") } : ProjectUsers(cons.G("AppId"), "practitioner");
                return Json.Ok(new JObject { ["PractitionerOnline"] = who.Any(Available) });
            });
            app.MapGet("api/consultation/anyPractitionersOnlineForVC/{id:guid}", (Guid id) =>
                Json.Ok(new JObject { ["Count"] = ProjectUsers(_store.Get("Consultation", id)?.G("AppId"), "practitioner").Count(Available) }));

            app.MapGet("api/consultation/getReserveFee/{id:guid?}", (Guid? id) =>
            {
                var type = _store.Get("ConsultationType", _store.Get("Consultation", id)?.G("ConsultationTypeId"));
                return Json.Ok((decimal?)type?.P("ReserveFee") ?? (decimal)_store.Seed["ReserveFee"]);
            });
            app.MapPost("api/consultation/useVoucher/{id:guid}/{code}", (Guid id, string code) =>
            {
                var cons = _store.Get("Consultation", id);
                var v = _store.All("PersonVoucher", x => x.S("VoucherCode") == code && (int?)x.P("Redeemed") == 0 && (cons == null || x.Is("PersonId", cons.G("PatientId")) || x.G("PersonId") == null)).FirstOrDefault();
                if (cons == null || v == null) return Json.Ok(new JObject { ["Item1"] = false, ["Item2"] = null });
                v["Redeemed"] = 1;
                _store.Put("PersonVoucher", v, save: false);
                cons["WaiveConsultationFee"] = true;
                _store.Put("Consultation", cons);
                return Json.Ok(new JObject { ["Item1"] = true, ["Item2"] = v["Id"] });
            });

            app.MapGet("api/practitioner/scheduledConsultations", (HttpContext c) => Json.Ok(new JArray(
                Consultations(x => x.Is("PractitionerId", c.UserId()) && (int?)x.P("WorkFlowId") is not (8 or 9)).GroupBy(x => x.S("PatientId"))
                    .Select(g => new JObject { ["PatientId"] = g.Key, ["ConsultationIds"] = new JArray(g.Select(x => x["Id"])) }))));
            app.MapGet("api/practitioner/consultations/customHeader", (HttpRequest r) =>
                Json.Ok(new JArray(Consultations(x => InProject(x, Project(r))).Select(x => x["Id"]))));
            app.MapGet("api/practitioner/latestUserAvailabilityHistory/{id:guid}", (Guid id) => OkOrEmpty(LatestAvailability(id)));
            app.MapGet("api/users/availability", (HttpContext c) => Json.Ok(Arr(_store.All("UserAvailabilityHistory", a => a.Is("UserId", c.UserId())).OrderByDescending(a => (DateTime?)a.P("Datestamp")))));
            app.MapGet("api/users/{id:guid}/availability", (Guid id) => Json.Ok(Arr(_store.All("UserAvailabilityHistory", a => a.Is("UserId", id)).OrderByDescending(a => (DateTime?)a.P("Datestamp")))));

            app.MapGet("api/DigitalCabinet/ByReference/{id:guid}", (Guid id) => Json.Ok(Arr(_store.All("DigitalCabinet", d => d.Is("ReferenceId", id)).Select(d =>
            {
                d["DigitalCabinetDocument"] = _store.Get("DigitalCabinetDocument", d.G("DigitalCabinetDocumentId"));
                return d;
            }))));

            app.MapPost("api/woundcareAssessment/updateWoundcareAssessment/{id:guid}", async (Guid id, HttpRequest r) =>
            {
                var wa = (JObject)await Json.Body(r);
                if (wa == null) return Json.Bad();
                wa["Id"] = id;
                foreach (var (list, type) in new[] { ("WoundcareWounds", "WoundcareWound"), ("WoundcareWoundDTOs", "WoundcareWound"), ("WoundcareProgress", "WoundcareProgres"), ("WoundcareProgressDTOs", "WoundcareProgres") })
                    Split(wa, list, type, "WoundcareAssessmentId", id);
                foreach (var k in new[] { "Consultation", "FirstWoundcareProgress" }) wa.Remove(k);
                return Json.Ok(_store.Put("WoundcareAssessment", wa));
            });
            foreach (var (route, type, childList, childType) in new[] { ("WoundcareProgress", "WoundcareProgres", "WoundcareWoundProgress", "WoundcareWoundProgres"), ("WoundcareWoundProgress", "WoundcareWoundProgres", "WoundcareWoundStockOrderItems", "WoundcareWoundStockOrderItem") })
            {
                async System.Threading.Tasks.Task<IResult> Save(Guid? id, HttpRequest r)
                {
                    var e = (JObject)await Json.Body(r);
                    if (e == null) return Json.Bad();
                    if (id != null) e["Id"] = id;
                    e["Id"] = e.G("Id") ?? Guid.NewGuid();
                    Split(e, childList, childType, type == "WoundcareProgres" ? "WoundcareProgressId" : "WoundcareWoundProgressId", e.G("Id"));
                    e.Remove("WoundcareWoundProgressDTOs"); e.Remove("StockItems"); e.Remove("WoundcareWound"); e.Remove("WoundcareEdge"); e.Remove("WoundPhotos"); e.Remove("WoundcareWoundStockOrderItemsInstances");
                    return Json.Ok(_store.Put(type, e));
                }
                app.MapPost($"api/{route}/create", (HttpRequest r) => Save(null, r));
                app.MapPost($"api/{route}/update/{{id:guid}}", (Guid id, HttpRequest r) => Save(id, r));
            }

            app.MapPost("api/consultationThread/createAndNotify", async Task<IResult> (HttpContext c) =>
            {
                var t = (JObject)await Json.Body(c.Request);
                if (t?.G("ConsultationId") == null) return Json.Bad("ConsultationId is required");
                t.Remove("PickerItem");
                t["Datestamp"] = DateTime.UtcNow;
                var saved = _store.Put("ConsultationThread", t);
                var cons = _store.Get("Consultation", t.G("ConsultationId"));
                Push(new[] { cons?.G("PatientId"), cons?.G("RequestedById"), cons?.G("PractitionerId") }.Where(u => u != c.UserId()), "ConsultationThread", saved.G("Id"));
                return Json.Ok(saved);
            });
        }

        JObject LatestAvailability(Guid? user) => _store.All("UserAvailabilityHistory", a => a.Is("UserId", user)).OrderByDescending(a => (DateTime?)a.P("Datestamp")).FirstOrDefault();

        bool Available(Guid? user) => (int?)LatestAvailability(user)?.P("Available") == 1;
    }
}

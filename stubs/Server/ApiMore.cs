// Stand-in for the Services API: bookings, batches, medicines, project settings, payments and the generic create/update/delete/list routes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace DorveLor.Server
{
    public partial class Api
    {
        static Guid SlotId(Guid booking, DateTime start) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes($"{booking}{start:O}")));

        // Free slots of a scheduled booking: each day from fromDate to toDate, its hours cut in duration-minute steps, less the slots already taken.
        IEnumerable<JObject> Slots(Guid booking, DateTime from, DateTime to, int minutes)
        {
            var b = _store.Get("ScheduledBooking", booking);
            if (b == null || minutes <= 0) yield break;
            var open = ((DateTime?)b.P("StartTime"))?.TimeOfDay ?? TimeSpan.Parse((string)_store.Seed["Schedule"]["Open"]);
            var close = ((DateTime?)b.P("EndTime"))?.TimeOfDay ?? TimeSpan.Parse((string)_store.Seed["Schedule"]["Close"]);
            var taken = _store.All("BookingTimeSlot", s => s.Is("ScheduledBookingId", booking) && s.G("ConsultationId") != null).Select(s => s.G("Id")).ToHashSet();
            for (var day = from.Date; day <= to.Date; day = day.AddDays(1))
                for (var t = day + open; t + TimeSpan.FromMinutes(minutes) <= day + close; t += TimeSpan.FromMinutes(minutes))
                    if (!taken.Contains(SlotId(booking, t)))
                        yield return new JObject { ["Id"] = SlotId(booking, t), ["ScheduledBookingId"] = booking, ["StartTime"] = t, ["EndTime"] = t.AddMinutes(minutes), ["ConsultationId"] = null };
        }

        JObject Batch(JObject b)
        {
            if (b == null) return null;
            b["QuestionnaireGroupAnswers"] = Arr(GroupAnswers(a => a.Is("ConsultationBatchId", b.G("Id"))));
            b["PatientInThisSessionIds"] = new JArray(((JArray)b["QuestionnaireGroupAnswers"]).Select(a => ((JObject)a).G("PartyId")).Where(p => p != null).Distinct().Select(p => p.ToString()));
            return b;
        }

        JObject Payment(Guid? consultation, decimal amount, HttpContext c, string checkoutId)
        {
            var p = new JObject
            {
                ["Id"] = Guid.NewGuid(), ["Status"] = 1, ["Datestamp"] = DateTime.UtcNow, ["ChangedBy"] = c.UserId(), ["Amount"] = amount, ["Currency"] = _store.Seed["Currency"],
                ["ConsultationId"] = consultation, ["CheckOutId"] = checkoutId, ["PaymentSuccess"] = false, ["ResultCode"] = "000.200.000", ["ResultCodeDescription"] = "transaction pending",
            };
            return _store.Put("PeachPayment", p);
        }

        JObject Registration(HttpContext c) => _store.Put("PeachUserRegistration", new JObject
        {
            ["Id"] = Guid.NewGuid(), ["Status"] = 1, ["Datestamp"] = DateTime.UtcNow, ["UserId"] = c.UserId(), ["CheckoutId"] = Guid.NewGuid().ToString("N"),
            ["RegistrationSuccess"] = false, ["ResultCodeDescription"] = "transaction pending",
        });

        void MapMore(WebApplication app)
        {
            app.MapGet("api/scheduledBooking/{id:guid}", (Guid id) => OkOrEmpty(_store.Get("ScheduledBooking", id)));
            app.MapGet("api/scheduledBooking/scheduledBookingsForUser", (HttpContext c) => Json.Ok(Arr(_store.All("ScheduledBooking", b =>
                InProject(b, Project(c.Request)) && (b.Is("PartyId", c.UserId()) || b.Is("ChangedBy", c.UserId()) || _identity.UserById(c.UserId())?.S("Role") == "practitioner")))));
            app.MapGet("api/scheduled-bookings/available-time-slots/{id:guid}", (Guid id, HttpRequest r) =>
            {
                DateTime.TryParse(r.Query["fromDate"], out var from);
                var to = DateTime.TryParse(r.Query["toDate"], out var t) ? t : from;
                var slots = Slots(id, from, to, int.TryParse(r.Query["duration"], out var d) ? d : (int)_store.Seed["Schedule"]["Minutes"]).ToList();
                return slots.Count == 0 ? Results.NoContent() : Json.Ok(Arr(slots));
            });
            app.MapGet("api/scheduled-bookings/booking-time-slots/consultation/{id:guid}", (Guid id) =>
            {
                var slots = _store.All("BookingTimeSlot", s => s.Is("ConsultationId", id) || s.Is("Id", _store.Get("Consultation", id)?.G("BookingTimeSlotId")));
                return slots.Count == 0 ? Results.NoContent() : Json.Ok(Arr(slots));
            });
            // Availability per day of a consultation type's bookings between StartDate and EndDate.
            app.MapPost("api/scheduledBooking/scheduledBookings", async (HttpRequest r) =>
            {
                var q = (JObject)await Json.Body(r);
                var type = q?.G("ConsultationTypeId");
                DateTime from = (DateTime?)q?.P("StartDate") ?? DateTime.Today, to = (DateTime?)q?.P("EndDate") ?? from;
                var minutes = (int)_store.Seed["Schedule"]["Minutes"];
                var slots = _store.All("ScheduledBooking", b => b.Is("ConsultationTypeId", type) && b.G("PartyId") == null && InProject(b, Project(r)))
                    .SelectMany(b => Slots(b.G("Id").Value, from, to, minutes)).ToList();
                var booked = _store.All("ScheduledBooking", b => b.Is("ConsultationTypeId", type) && b.G("PartyId") != null).Select(b => (DateTime?)b.P("StartTime")).ToList();
                var table = slots.GroupBy(s => (DateTime)s["StartTime"]).Select(g => new JObject
                {
                    ["StartTime"] = g.Key, ["EndTime"] = g.First()["EndTime"], ["AvailableBookings"] = g.Count() - booked.Count(b => b == g.Key),
                }).Where(x => (int)x["AvailableBookings"] > 0).OrderBy(x => (DateTime)x["StartTime"]).ToList();
                return Json.Ok(new JObject { ["Summary"] = new JArray(table.Select(x => ((DateTime)x["StartTime"]).Date).Distinct().Select(d => new JObject { ["Start"] = d })), ["TableData"] = Arr(table) });
            });
            app.MapPost("api/ScheduledBooking/schedule", async Task<IResult> (HttpContext c) =>
            {
                var b = (JObject)await Json.Body(c.Request);
                if (b?.G("ConsultationTypeId") == null || b.P("StartDate") == null) return Json.Bad("ConsultationTypeId and StartDate are required");
                var booking = new JObject
                {
                    ["ConsultationTypeId"] = b["ConsultationTypeId"], ["PartyId"] = b.G("SelectedPatientId") ?? c.UserId(), ["ChangedBy"] = c.UserId()?.ToString(), ["Status"] = 1,
                    ["AppId"] = Project(c.Request), ["StartTime"] = b["StartDate"], ["EndTime"] = b.P("EndDate"), ["FirstName"] = b.P("FirstName"), ["LastName"] = b.P("LastName"),
                    ["DOB"] = b.P("DOB"), ["ContactNumber"] = b.P("ContactNumber"), ["IdentificationNo"] = b.P("IdentificationNo"),
                    ["PublicIdentifier"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(4)),
                };
                return Json.Ok(new JObject { ["Id"] = _store.Put("ScheduledBooking", booking)["Id"] });
            });
            app.MapPost("api/ScheduledBooking/searchScheduledBookingsForUser", async (HttpRequest r) =>
            {
                var q = (JObject)await Json.Body(r);
                var b = _store.All("ScheduledBooking", x => (x.S("PublicIdentifier") == q?.S("UniqueId") || x.S("Id") == q?.S("UniqueId")) && (q.G("PatientId") == null || x.Is("PartyId", q.G("PatientId")))).FirstOrDefault();
                return Json.Ok(b?["Id"] ?? JValue.CreateNull());
            });

            // The API root, which GetConsultationBatches calls when it has no id: nothing to list there.
            app.MapGet("/", () => Results.NoContent());
            app.MapGet("api/Consultation/Batch/{id:guid?}", (Guid? id, HttpRequest r) => Json.Ok(Arr(_store.All("ConsultationBatch", b => (id == null || b.Is("Id", id) || b.Is("ConsultationBatchTypeId", id)) && InProject(b, Project(r))).Select(Batch))));
            app.MapGet("api/Consultation/Batch/consultation/{id:guid}", (Guid id) =>
            {
                var batchId = _store.All("QuestionnaireGroupAnswer", a => a.Is("ConsultationId", id) && a.G("ConsultationBatchId") != null).Select(a => a.G("ConsultationBatchId")).FirstOrDefault();
                return batchId == null ? Results.NoContent() : OkOrEmpty(Batch(_store.Get("ConsultationBatch", batchId)));
            });
            app.MapGet("api/ConsultationBatch/Type/{id:guid}", (Guid id) => OkOrEmpty(_store.Get("ConsultationBatchType", id)));
            app.MapGet("api/consultationBatch/GetAvailableBatchesMobile", (HttpRequest r) => Json.Ok(Arr(_store.All("ConsultationBatch", b => InProject(b, Project(r))).Select(Batch))));
            app.MapGet("api/consultationBatch/GetAvailableBatchDetail/{id:guid}", (Guid id) => OkOrEmpty(Batch(_store.Get("ConsultationBatch", id))));
            app.MapGet("api/ConsultationBatchType/GetAvailableConsultationBatchTypes", (HttpRequest r) => Json.Ok(Arr(_store.All("ConsultationBatchType", t =>
                Project(r) == null || ((t.P("AppConsultationBatchTypes") as JArray) ?? new JArray()).Count == 0 || ((JArray)t.P("AppConsultationBatchTypes")).Cast<JObject>().Any(a => a.Is("AppId", Project(r)))))));
            app.MapPost("api/consultationBatch/createMobile", async Task<IResult> (HttpContext c) =>
            {
                var b = (JObject)await Json.Body(c.Request);
                if (b == null) return Json.Bad();
                b.Remove("QuestionnaireGroupAnswers"); b.Remove("PatientInThisSessionIds"); b.Remove("IsNewBatch");
                b["AppId"] = b.G("AppId") ?? Project(c.Request);
                b["CreatedById"] = b.G("CreatedById") ?? c.UserId();
                if (string.IsNullOrEmpty(b.S("BatchNumber"))) b["BatchNumber"] = $"B{_store.All("ConsultationBatch").Count + 1:D5}";
                return Json.Ok(_store.Put("ConsultationBatch", b));
            });
            app.MapPost("api/consultationBatch/updateAutoWorkflow", async (HttpRequest r) =>
            {
                var b = _store.Get("ConsultationBatch", Guid.TryParse(r.Query["consultationBatchId"], out var id) ? id : null);
                if (b == null) return Results.NotFound();
                b["BatchWorkflowId"] = Guid.TryParse(r.Query["workflowStatusId"], out var w) ? w : null;
                return Json.Ok(_store.Put("ConsultationBatch", b));
            });
            app.MapPost("api/consultationBatch/LinkParticipantToGroupSession", async (HttpRequest r) =>
            {
                var l = (JObject)await Json.Body(r);
                Guid? batch = l?.G("ConsultationBatchId"), patient = l?.G("PatientId") ?? l?.G("PartyId");
                if (batch == null || patient == null) return Json.Bad("ConsultationBatchId and PatientId are required");
                var existing = _store.All("QuestionnaireGroupAnswer", a => a.Is("ConsultationBatchId", batch) && a.Is("PartyId", patient)).FirstOrDefault();
                if (existing != null) return Json.Ok(existing);
                var cons = SaveConsultation(new JObject { ["PatientId"] = patient, ["ConsultationDate"] = DateTime.UtcNow, ["WorkFlowId"] = 1, ["Status"] = 1, ["ConsultationTypeId"] = l.P("ConsultationTypeId") }, Project(r), null);
                return Json.Ok(_store.Put("QuestionnaireGroupAnswer", new JObject
                {
                    ["Status"] = 1, ["Datestamp"] = DateTime.UtcNow, ["QuestionnaireGroupId"] = l.P("QuestionnaireGroupId"), ["ConsultationBatchId"] = batch, ["PartyId"] = patient, ["ConsultationId"] = cons["Id"], ["AppId"] = Project(r),
                }));
            });
            foreach (var count in new[] { false, true })
                app.MapPost(count ? "api/consultationBatch/GetAvailableParticipantsLazyCount/{id:guid}" : "api/consultationBatch/GetAvailableParticipantsLazy/{id:guid}", async (Guid id, HttpRequest r) =>
                {
                    var sp = (JObject)await Json.Body(r);
                    var linked = _store.All("QuestionnaireGroupAnswer", a => a.Is("ConsultationBatchId", id)).ToDictionary(a => a.S("PartyId") ?? "", a => a);
                    var found = Search(_store.All("Patient", p => InProject(p, Project(r))), sp);
                    return count ? Json.Ok(found.Count()) : Json.Ok(Arr(Page(found, sp).Select(p =>
                    {
                        var v = VMPatient(p);
                        if (linked.TryGetValue(p.S("Id"), out var a)) { v["QuestionnaireGroupAnswer"] = a; v["GroupSessionSignatureLoaded"] = true; }
                        return v;
                    })));
                });

            // Medicines: counts of items (the app cuts its own pages) and pages, of the medicines and of the names of the type the app names ("what").
            int size = (int)_store.Seed["MedicineBatchSize"];
            List<JObject> Meds() => _store.All("Medicine").OrderBy(m => m.S("Name")).ToList();
            List<string> Names(string what) => _store.All(what).Select(e => e.S("Name")).Where(n => n != null).OrderBy(n => n).ToList();
            app.MapGet("api/Medicines/batchCount", () => Json.Ok(Meds().Count));
            app.MapGet("api/Medicines/batchCount/{what}", (string what) => Json.Ok(Names(what).Count));
            app.MapGet("api/Medicines/batchValues/{what}/page/{page:int}/size/{n:int}", (string what, int page, int n) => Json.Ok(new JArray(Names(what).Skip(page * n).Take(n))));
            app.MapGet("api/Medicines/batchList/page/{page:int}/size/{n:int}", (int page, int n) => Json.Ok(Arr(Meds().Skip(page * n).Take(n))));
            app.MapGet("api/medicine/batchingCategoryCount", () => Json.Ok(new JObject { ["Total"] = _store.All("MedicineCategory").Count, ["BatchSize"] = size }));
            app.MapGet("api/medicine/batchingCount", () => Json.Ok(new JObject { ["Total"] = Meds().Count, ["BatchSize"] = size }));
            app.MapPost("api/medicine/lazyCategory", async (HttpRequest r) => { var sp = (JObject)await Json.Body(r); return Json.Ok(Arr(Page(Search(_store.All("MedicineCategory"), sp), sp))); });
            app.MapPost("api/medicine/lazy", async (HttpRequest r) => { var sp = (JObject)await Json.Body(r); return Json.Ok(Arr(Page(Search(Meds(), sp), sp))); });

            // Project settings: the project's settings answers, settings per menu, and their documents.
            app.MapGet("api/app/GetProjectSettingsForUser", (HttpContext c) =>
            {
                var projIds = ((_identity.UserById(c.UserId())?.P("ProjectIds") as JArray) ?? new JArray()).Select(p => (Guid?)p).ToList();
                return Json.Ok(Arr(GroupAnswers(a => projIds.Contains(a.G("PartyId")))));
            });
            app.MapGet("api/project/{project:guid}/settings/{menu:guid}/internal", (Guid project, Guid menu) =>
                Json.Ok(Arr(_store.All("ProjectSetting", s => s.Is("ProjectId", project) && (s.G("MenuId") == null || s.Is("MenuId", menu))))));
            app.MapGet("api/Project/Settings/Documents/{id:guid}", (Guid id) => Json.Ok(Arr(_store.All("ProjectSettingDocument", d => d.Is("ProjectSettingId", id)))));

            // Payments: checkouts are created, but nothing is ever paid here.
            app.MapGet("api/peachPaymentsHelper/registerAndInitialPay/{amount:decimal}/{id:guid}", (decimal amount, Guid id, HttpContext c) =>
            {
                var reg = Registration(c);
                return Json.Ok(new JObject { ["Item1"] = reg, ["Item2"] = Payment(id, amount, c, reg.S("CheckoutId")) });
            });
            app.MapGet("api/peachPaymentsHelper/registeredPay/{amount:decimal}/{id:guid}", (decimal amount, Guid id, HttpContext c) =>
                Json.Ok(new JObject { ["Item1"] = _store.All("PeachUserRegistration", x => x.Is("UserId", c.UserId())).FirstOrDefault(), ["Item2"] = Payment(id, amount, c, Guid.NewGuid().ToString("N")) }));
            app.MapGet("api/peachPaymentsHelper/registrationToken", (HttpContext c) => Json.Ok(Registration(c)));
            app.MapGet("api/peachPaymentsHelper/registerSubscription", (HttpContext c) =>
            {
                var reg = Registration(c);
                return Json.Ok(new JObject { ["Item1"] = reg, ["Item2"] = Payment(null, (decimal)_store.Seed["SubscriptionFee"], c, reg.S("CheckoutId")) });
            });
            app.MapPost("api/peachPaymentsHelper/regResult", async Task<IResult> (HttpContext c) =>
            {
                var b = (JObject)await Json.Body(c.Request);
                var checkout = b?.S("checkoutId") ?? b?.S("Item1");
                var reg = _store.All("PeachUserRegistration", x => x.S("CheckoutId") == checkout).FirstOrDefault();
                var pay = _store.All("PeachPayment", x => x.S("CheckOutId") == checkout).FirstOrDefault();
                if (reg == null && pay == null) return Results.Text("Unknown checkout", "text/plain", null, 404);
                const string unpaid = "Payment not completed: this server takes no payments";
                foreach (var (x, t) in new[] { (reg, "PeachUserRegistration"), (pay, "PeachPayment") }.Where(p => p.Item1 != null))
                {
                    x["ResultCode"] = "100.396.101"; x["ResultCodeDescription"] = unpaid; x["ResultJson"] = b.ToString();
                    if (t == "PeachPayment") x["PaymentSuccess"] = false; else x["RegistrationSuccess"] = false;
                    _store.Put(t, x);
                }
                return Json.Ok(new JObject { ["Item1"] = reg, ["Item2"] = pay ?? new JObject { ["PaymentSuccess"] = false, ["ResultCodeDescription"] = unpaid } });
            });
            app.MapPost("api/peachPaymentsHelper/reqPreAuthPayment/{amount:decimal}/{id:guid}/{registrationId}", (decimal amount, Guid id, string registrationId, HttpContext c) =>
            {
                var p = Payment(id, amount, c, null);
                p["ResultCodeDescription"] = _store.All("PeachUserRegistration", x => x.S("RegistrationId") == registrationId && x.Value<bool?>("RegistrationSuccess") == true).Any()
                    ? "Payment not completed: this server takes no payments" : "Unknown or unconfirmed card registration";
                return Json.Ok(_store.Put("PeachPayment", p));
            });
        }

        // Any other type: list, one by id, create, update, delete.
        void MapGeneric(WebApplication app)
        {
            app.MapGet("api/{type}", (string type, HttpRequest r) => Json.Ok(Arr(_store.All(type, e => InProject(e, Project(r))))));
            app.MapGet("api/{type}/{id:guid}", (string type, Guid id) => OkOrEmpty(_store.Get(type, id)));
            async System.Threading.Tasks.Task<IResult> Save(string type, Guid? id, HttpContext c)
            {
                var e = await Json.Body(c.Request) as JObject;
                if (e == null) return Json.Bad("an entity is required");
                if (id != null) e["Id"] = id;
                if (type.Equals("Patient", StringComparison.OrdinalIgnoreCase) || type.Equals("Person", StringComparison.OrdinalIgnoreCase)) return Json.Ok(SavePatient(e, Project(c.Request)));
                if (type.Equals("Consultation", StringComparison.OrdinalIgnoreCase)) return Json.Ok(SaveConsultation(e, Project(c.Request), c.UserId()));
                var old = _store.Get(type, e.G("Id")) ?? new JObject();
                old.Merge(e, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                return Json.Ok(_store.Put(type, old));
            }
            app.MapPost("api/{type}/create", (string type, HttpContext c) => Save(type, null, c));
            app.MapPost("api/{type}/update", (string type, HttpContext c) => Save(type, null, c));
            app.MapPost("api/{type}/update/{id:guid}", (string type, Guid id, HttpContext c) => Save(type, id, c));
            app.MapPost("api/{type}/delete/{id:guid}", (string type, Guid id) => _store.Remove(type, id) ? Json.Ok(true) : Results.NotFound());
        }
    }
}

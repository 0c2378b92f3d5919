// Stand-in for the clinic PC's modality HTTP API (port 43561): reachability test, worklist count, posted worklists and audits.
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace DorveLor.Server
{
    public class Modality
    {
        readonly Store _store;

        public Modality(Store store) => _store = store;

        // The patient IDs of a posted sheet: the values of its first column (a row's cells start at column 0; empty cells are left out).
        static string[] PatientIds(JObject post) => ((post.P("Worksheets") as JArray) ?? new JArray()).Cast<JObject>()
            .SelectMany(w => ((w.P("Data") as JArray) ?? new JArray()).Cast<JObject>())
            .Where(c => c.P("ColNumber")?.Type == JTokenType.Integer && (int)c.P("ColNumber") == 0).Select(c => c.S("Value")).ToArray();

        static int Rows(JObject post) => PatientIds(post).Length;

        public void Map(WebApplication app)
        {
            var host = $"*:{Program.ModalityPort}";
            app.MapGet("/Modality/Test", () => Results.Text("OK")).RequireHost(host);

            app.MapGet("/Modality/WorklistCount", () =>
                Results.Text(_store.List("ModalityPosts").Cast<JObject>().Where(p => p.S("Type") == "Worklist").SelectMany(PatientIds).Distinct().Count().ToString())).RequireHost(host);

            app.MapPost("/Modality", async (HttpRequest r) =>
            {
                var b = await Json.Body(r) as JObject;
                if (b == null || b.S("Type") == null || b.P("Worksheets") is not JArray) return Json.Bad("Type and Worksheets are required");
                b["Received"] = DateTime.UtcNow;
                _store.Add("ModalityPosts", b);
                return Json.Ok(new JObject { ["Rows"] = Rows(b) });
            }).RequireHost(host);
        }
    }
}

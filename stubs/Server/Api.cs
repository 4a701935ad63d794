// Stand-in for the workshop's REST server: the endpoints the app calls through SyveTro.WebService, and no others.
// JSON goes through Newtonsoft.Json with default settings, as the client reads and writes it; every request to an
// endpoint but authentication needs a session opened under its ClientGuid header; errors are {"Code":…,"Error":"…"}.
// A path that is no endpoint is answered 404 with no body, as a web server answers a wrong address.
using System.Globalization;
using System.Text;
using Newtonsoft.Json;
using SyveTro;
using SyveTro.JsonModels;
using SyveTro.Models;

namespace WorkshopServer
{
    public static class Api
    {
        class AuthenticationRequest
        {
            public string Username { get; set; }
            public string Password { get; set; }
        }

        public static void Map(WebApplication app)
        {
            Store s = app.Services.GetRequiredService<Store>();

            app.Use(async (HttpContext c, RequestDelegate next) =>
            {
                try
                {
                    if (c.GetEndpoint() != null && !c.Request.Path.StartsWithSegments("/api/authentication"))
                        lock (s.Sync) s.CheckSession(c.Request.Headers["ClientGuid"]);
                    await next(c);
                }
                catch (ApiException e) { await Error(c, e.Status, e.Code, e.Message); }
                catch (JsonException e) { await Error(c, 400, ApiExceptionErrorCode.Unknown, "The request body could not be read: " + e.Message); }
                catch (BadHttpRequestException e) { await Error(c, e.StatusCode, ApiExceptionErrorCode.Unknown, e.Message); }
                catch (Exception e) { await Error(c, 500, ApiExceptionErrorCode.Unknown, e.Message); }
            });

            // Runs f under the store's lock and answers its result as JSON, or 204 when it gives none.
            IResult Do(Func<object> f)
            {
                string json;
                lock (s.Sync)
                {
                    object result = f();
                    json = result == null ? null : JsonConvert.SerializeObject(result);
                }
                return json == null ? Results.NoContent() : Results.Bytes(Encoding.UTF8.GetBytes(json), "application/json; charset=utf-8");
            }

            // Authentication, config, capabilities
            app.MapPost("/api/authentication", async (HttpContext c) =>
            {
                AuthenticationRequest r = await Body<AuthenticationRequest>(c);
                return Do(() => new { FacilityID = s.OpenSession(c.Request.Headers["ClientGuid"], r.Username, r.Password) });
            });
            app.MapDelete("/api/authentication", (HttpContext c) => Do(() => { s.CloseSession(c.Request.Headers["ClientGuid"]); return null; }));
            app.MapGet("/api/config", () => Do(() => s.Seed.Config));
            app.MapGet("/api/capabilities", () => Do(() => s.Seed.Capabilities));

            // Lookups
            Seed d = s.Seed;
            app.MapGet("/api/lookups/contracts", () => Do(() => s.Contracts()));
            app.MapGet("/api/lookups/processes", () => Do(() => d.Processes));
            app.MapGet("/api/lookups/employees", (HttpContext c) => Do(() => s.Employees(Bool(c, "IncludeInactive"))));
            app.MapGet("/api/lookups/employeerates", () => Do(() => d.EmployeeRates));
            app.MapGet("/api/lookups/costcodes", () => Do(() => d.CostCodes));
            app.MapGet("/api/lookups/bundles", (HttpContext c) => Do(() => Store.ByContract(d.Bundles, x => x.ContractID, Int(c, "ContractID"))));
            app.MapGet("/api/lookups/lots", (HttpContext c) => Do(() => Store.ByContract(d.Lots, x => x.ContractID, Int(c, "ContractID"))));
            app.MapGet("/api/lookups/phases", (HttpContext c) => Do(() => Store.ByContract(d.Phases, x => x.ContractID, Int(c, "ContractID"))));
            app.MapGet("/api/lookups/marks", (HttpContext c) => Do(() => Store.ByContract(d.Marks, x => x.ContractID, Int(c, "ContractID"))));
            app.MapGet("/api/lookups/markitems", (HttpContext c) => Do(() => Store.ByContract(d.MarkItems, x => x.ContractID, Int(c, "ContractID"))));
            app.MapGet("/api/lookups/workorders", (HttpContext c) => Do(() => Store.ByContract(d.WorkOrders, x => x.ContractID, Int(c, "ContractID"))));
            app.MapGet("/api/lookups/cuttingplans", (HttpContext c) => Do(() => Store.ByContract(d.CuttingPlans, x => x.ContractID, Int(c, "ContractID"))));
            app.MapGet("/api/lookups/shippingagents", () => Do(() => d.ShippingAgents));
            app.MapGet("/api/lookups/facilities", () => Do(() => d.Facilities));
            app.MapGet("/api/lookups/itemlocations", () => Do(() => d.ItemLocations));
            app.MapGet("/api/lookups/trailers", () => Do(() => d.Trailers));
            app.MapGet("/api/lookups/addresses", () => Do(() => d.Addresses));
            app.MapGet("/api/lookups/productionphotosheadings", () => Do(() => d.ProductionPhotosHeadings));

            // Jobs
            void JobAction(string action, Action<int, List<Job>> run) => app.MapPost("/api/job/" + action, async (HttpContext c) =>
            {
                int emp = Required(c, "EmployeeID");
                List<Job> jobs = await Body<List<Job>>(c);
                return Do(() => { run(emp, jobs); return null; });
            });
            JobAction("start", s.StartJobs);
            JobAction("stop", s.StopJobs);
            JobAction("finish", s.FinishJobs);
            JobAction("cancel", s.CancelJobs);
            app.MapGet("/api/job/started", (HttpContext c) => Do(() => s.StartedJobs(Required(c, "EmployeeID"))));
            app.MapGet("/api/job/stopped", (HttpContext c) => Do(() => s.StoppedJobs(Required(c, "EmployeeID"))));
            app.MapGet("/api/job/assigned", (HttpContext c) => Do(() => s.AssignedJobs(Required(c, "EmployeeID"))));
            app.MapPost("/api/job/assigned", async (HttpContext c) =>
            {
                JobAssignRequest r = await Body<JobAssignRequest>(c);
                return Do(() => { s.AssignJobs(r); return null; });
            });
            app.MapPost("/api/job/assigned/delete/fromEmployees", async (HttpContext c) =>
            {
                List<int> employees = await Body<List<int>>(c);
                return Do(() => { s.ClearAssigned(employees); return null; });
            });
            app.MapGet("/api/job/workOrderBarcode", (HttpContext c) =>
                Do(() => s.JobsFromWorkOrderBarcode(c.Request.Query["Barcode"], Ints(c, "LimitProcessIDs[]"))));
            app.MapGet("/api/job", (HttpContext c) => Do(() => s.AvailableJobs(Int(c, "ContractID"), Int(c, "ProcessID"), Int(c, "MarkID"),
                Int(c, "MarkItemID"), Int(c, "WorkOrderID"), Int(c, "CuttingPlanID"), Int(c, "BundleID"), Int(c, "PhaseID"), Ints(c, "LimitProcessIDs[]"))));
            app.MapPost("/api/job/search", async (HttpContext c) =>
            {
                JobSearchParams p = await Body<JobSearchParams>(c);
                return Do(() => s.SearchJobs(p));
            });
            app.MapPut("/api/job", async (HttpContext c) =>
            {
                List<Job> jobs = await Body<List<Job>>(c);
                return Do(() => { s.UpdateNotes(jobs); return null; });
            });

            // Shifts and breaks (the client's paths end in a slash, which these routes match)
            app.MapPost("/api/timesheets/shift", (HttpContext c) => Do(() => s.StartShift(Required(c, "EmployeeID"), Bool(c, "RestartStopped"))));
            app.MapDelete("/api/timesheets/shift", (HttpContext c) => Do(() => s.EndShift(Required(c, "EmployeeID"))));
            app.MapPost("/api/timesheets/break", (HttpContext c) => Do(() => s.StartBreak(Required(c, "EmployeeID"))));
            app.MapDelete("/api/timesheets/break", (HttpContext c) => Do(() => s.EndBreak(Required(c, "EmployeeID"))));

            // Documents
            app.MapGet("/api/document/search", (HttpContext c) => Do(() => s.SearchDocuments(Int(c, "ContractID"), Int(c, "PhaseID"),
                c.Request.Query["Name"], c.Request.Query["NameSearchType"])));
            app.MapGet("/api/document/{id:int}", (int id) =>
            {
                (byte[] bytes, string fileName) doc;
                lock (s.Sync) doc = s.DownloadDocument(id);
                return Results.File(doc.bytes, "application/pdf", doc.fileName);
            });
            app.MapPut("/api/document/{id:int}/{revision:int}", async (HttpContext c, int id, int revision) =>
            {
                MemoryStream ms = new();
                await c.Request.Body.CopyToAsync(ms);
                return Do(() => s.UpdateDocument(id, revision, Bool(c, "NewRevisionCode"), ms.ToArray()));
            });

            // Deliveries
            app.MapGet("/api/deliveries", (HttpContext c) => Do(() => s.Deliveries(Bool(c, "Completed"))));
            app.MapPost("/api/deliveries", async (HttpContext c) =>
            {
                Delivery delivery = await Body<Delivery>(c);
                return Do(() => s.SaveDelivery(delivery));
            });
            app.MapDelete("/api/deliveries/{id:guid}", (Guid id) => Do(() => { s.DeleteDelivery(id); return null; }));
            app.MapGet("/api/deliveries/{id:guid}/items", (Guid id) => Do(() => s.DeliveryItems(id)));
            app.MapPost("/api/deliveries/{id:guid}/items/sync", async (HttpContext c, Guid id) =>
            {
                List<DeliveryItem> items = await Body<List<DeliveryItem>>(c);
                return Do(() => s.SyncDeliveryItems(id, items));
            });
            app.MapGet("/api/deliveries/{id:guid}/photos", (HttpContext c, Guid id) => Do(() => s.DeliveryPhotos(id, Bool(c, "IncludeBytes"))));
            app.MapPost("/api/deliveries/{id:guid}/photos/sync", async (HttpContext c, Guid id) =>
            {
                List<DeliveryPhoto> photos = await Body<List<DeliveryPhoto>>(c);
                return Do(() => s.SyncDeliveryPhotos(id, photos));
            });

            // Loadings
            app.MapGet("/api/loadings", () => Do(() => s.OpenLoadings()));
            app.MapPost("/api/loadings", async (HttpContext c) =>
            {
                Loading loading = await Body<Loading>(c);
                return Do(() => s.SaveLoading(loading));
            });
            app.MapDelete("/api/loadings/{id:guid}", (Guid id) => Do(() => { s.DeleteLoading(id); return null; }));
            app.MapGet("/api/loadings/{id:guid}/items", (Guid id) => Do(() => s.LoadingItems(id)));
            app.MapPost("/api/loadings/{id:guid}/items/sync", async (HttpContext c, Guid id) =>
            {
                List<LoadingItem> items = await Body<List<LoadingItem>>(c);
                return Do(() => s.SyncLoadingItems(id, items));
            });

            // Production photos
            app.MapGet("/api/productionphotos", (HttpContext c) =>
                Do(() => s.GetProductionPhotos(Int(c, "PwocID"), Int(c, "ProcessID"), Bool(c, "IncludeThumbs"))));
            app.MapGet("/api/productionphotos/{id:guid}", (Guid id) => Do(() => s.GetProductionPhoto(id)));
            app.MapPost("/api/productionphotos", async (HttpContext c) =>
            {
                ProductionPhoto photo = await Body<ProductionPhoto>(c);
                return Do(() => { s.SavePhoto(photo); return null; });
            });

            // Item search: by Barcode when it is given, else by the filters
            app.MapGet("/api/itemsearch", (HttpContext c) => Do(() => c.Request.Query.ContainsKey("Barcode")
                ? s.SearchItemsBarcode(c.Request.Query["Barcode"], Int(c, "Limit"))
                : s.SearchItems(Int(c, "HasProcessID"), Int(c, "ProcessID"), Int(c, "ContractID"), Int(c, "WorkOrderID"), Int(c, "PhaseID"),
                    Int(c, "LotID"), Int(c, "BundleID"), Int(c, "ItemLocationID"), c.Request.Query["Name"], Int(c, "Limit"))));
        }

        static Task Error(HttpContext c, int status, ApiExceptionErrorCode code, string message)
        {
            if (c.Response.HasStarted)
                return Task.CompletedTask;
            c.Response.Clear();
            c.Response.StatusCode = status;
            c.Response.ContentType = "application/json; charset=utf-8";
            return c.Response.WriteAsync(JsonConvert.SerializeObject(new { Code = code, Error = message }));
        }

        /// <summary>The JSON body, read the way the client writes it (UTF-8, with a byte order mark).</summary>
        static async Task<T> Body<T>(HttpContext c)
        {
            using StreamReader reader = new(c.Request.Body, Encoding.UTF8, true);
            T value = JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync());
            return value ?? throw ApiException.Bad("A JSON body is required.");
        }

        static int? Int(HttpContext c, string name)
        {
            string v = c.Request.Query[name];
            if (string.IsNullOrEmpty(v))
                return null;
            return int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i
                : throw ApiException.Bad($"The query parameter {name} must be a whole number.");
        }

        static int Required(HttpContext c, string name) => Int(c, name) ?? throw ApiException.Bad($"The query parameter {name} is required.");

        static int[] Ints(HttpContext c, string name) => c.Request.Query[name].Select(v =>
            int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i
                : throw ApiException.Bad($"The query parameter {name} must be whole numbers.")).ToArray();

        static bool Bool(HttpContext c, string name) => bool.TryParse(c.Request.Query[name], out bool b) && b;
    }
}

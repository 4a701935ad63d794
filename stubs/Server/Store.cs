// Stand-in for the workshop's REST server: its in-memory store. It starts from the seed data file and answers from
// what it holds, so what is posted can be read back. Callers hold Store.Sync while they use it.
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using SkiaSharp;
using SyveTro;
using SyveTro.Enums;
using SyveTro.JsonModels;
using SyveTro.Models;

namespace WorkshopServer
{
    /// <summary>Becomes the error body {"Code":…,"Error":"…"} with its HTTP status.</summary>
    public class ApiException : Exception
    {
        public int Status { get; }
        public ApiExceptionErrorCode Code { get; }

        public ApiException(int status, ApiExceptionErrorCode code, string message) : base(message)
        {
            Status = status;
            Code = code;
        }

        public static ApiException NotFound(string message) => new(404, ApiExceptionErrorCode.RecordNotFound, message);
        public static ApiException Bad(string message) => new(400, ApiExceptionErrorCode.Unknown, message);
        public static ApiException Unauthorized(string message) => new(401, ApiExceptionErrorCode.AuthenticationRequired, message);
    }

    public class RowVersionResponse<T>
    {
        public long RowVersion { get; set; }
        public T Data { get; set; }
    }

    public class JobAssignRequest
    {
        public int AssignedBy { get; set; }
        public List<int> AssignedTo { get; set; }
        public List<Job> Jobs { get; set; }
    }

    /// <summary>A job: one process step of one work-order item, optionally split by an item reservation.</summary>
    public record struct JobKey(int Pwop, int Pwoc, int? Reservation);

    public class Store
    {
        class Session { public string Username; public int FacilityID; public DateTime LastUsedUtc; }
        class JobEntry { public int Quantity; public DateTime? StartTime; }
        class DeliveryRecord { public Delivery Header; public List<DeliveryItem> Items = new(); public List<DeliveryPhoto> Photos = new(); }
        class LoadingRecord { public Loading Header; public List<LoadingItem> Items = new(); }

        static readonly TimeSpan SessionIdle = TimeSpan.FromMinutes(60);
        static readonly Regex RxC = new("C([0-9]+)"), RxQ = new("Q([0-9]+)"), RxW = new("W([0-9]+)"),
            RxL = new("L([0-9]+)"), RxM = new("M([0-9]+)"), RxP = new("P([0-9]+)");

        /// <summary>The one lock every request takes while it reads or changes the store.</summary>
        public object Sync { get; } = new();
        public Seed Seed { get; }

        readonly Dictionary<Guid, Session> m_sessions = new();
        readonly Dictionary<(int Emp, JobKey Key), JobEntry> m_started = new(), m_stopped = new(), m_assigned = new();
        readonly Dictionary<JobKey, string> m_notes = new();
        readonly List<Shift> m_shifts = new();
        readonly List<Break> m_breaks = new();
        readonly Dictionary<Guid, DeliveryRecord> m_deliveries = new();
        readonly Dictionary<Guid, LoadingRecord> m_loadings = new();
        readonly Dictionary<Guid, ProductionPhoto> m_photos = new();
        readonly Dictionary<Guid, ProductionPhoto> m_thumbs = new();
        long m_rowVersion;
        int m_nextRevisionID, m_deliveryNumber;

        public static Store Load(string seedPath)
        {
            if (!File.Exists(seedPath))
                throw new FileNotFoundException("Seed data file not found", seedPath);
            Seed seed = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(seedPath));
            return new Store(seed, Path.GetDirectoryName(Path.GetFullPath(seedPath)));
        }

        public Store(Seed seed, string seedDir)
        {
            Seed = seed;
            // Seed files are looked for beside the seed file, then beside the default seed.
            byte[] Read(string name)
            {
                string path = Path.Combine(seedDir, name);
                return File.ReadAllBytes(File.Exists(path) ? path : Path.Combine(Path.GetDirectoryName(ServerHost.DefaultSeedPath), name));
            }
            foreach (RevisionRecord r in seed.Documents.SelectMany(d => d.Revisions))
                r.Bytes = Read(r.File);
            m_nextRevisionID = seed.Documents.SelectMany(d => d.Revisions).Select(r => r.DocumentRevisionID).DefaultIfEmpty(0).Max() + 1;
            foreach (PhotoRecord p in seed.ProductionPhotos)
                SavePhoto(new ProductionPhoto
                {
                    ProductionPhotoID = p.ProductionPhotoID, ProductionWorkOrderContractID = p.ProductionWorkOrderContractID,
                    ProductionProcessID = p.ProductionProcessID, HeadingText = p.HeadingText, BodyText = p.BodyText,
                    Timestamp = p.Timestamp, MimeType = p.MimeType, PhotoBytes = Read(p.File),
                });
            foreach (AssignedRecord a in seed.AssignedJobs)
            {
                ItemRecord it = Seed.Items.First(i => i.Route.Any(s => s.ID == a.ProductionWorkOrderProcessID));
                Add(m_assigned, a.EmployeeID, new JobKey(a.ProductionWorkOrderProcessID, it.ID, null), a.Quantity, null);
            }
        }

        #region Sessions

        public int OpenSession(string clientGuid, string username, string password)
        {
            if (!Guid.TryParse(clientGuid, out Guid g))
                throw ApiException.Bad("The ClientGuid header is missing or not a GUID.");
            User u = Seed.Users.FirstOrDefault(x => string.Equals(x.Username, username, StringComparison.OrdinalIgnoreCase) && x.Password == password);
            if (u == null)
                throw ApiException.Unauthorized("Invalid username or password");
            m_sessions[g] = new Session { Username = u.Username, FacilityID = u.FacilityID, LastUsedUtc = DateTime.UtcNow };
            return u.FacilityID;
        }

        public void CloseSession(string clientGuid)
        {
            if (Guid.TryParse(clientGuid, out Guid g))
                m_sessions.Remove(g);
        }

        public void CheckSession(string clientGuid)
        {
            if (!Guid.TryParse(clientGuid, out Guid g) || !m_sessions.TryGetValue(g, out Session s) || DateTime.UtcNow - s.LastUsedUtc > SessionIdle)
            {
                if (g != Guid.Empty) m_sessions.Remove(g);
                throw ApiException.Unauthorized("Authentication required");
            }
            s.LastUsedUtc = DateTime.UtcNow;
        }

        #endregion

        #region Lookups

        public List<Contract> Contracts() => Seed.Contracts.Select(c => new Contract
        {
            ID = c.ID, Name = c.Name, Description = c.Description ?? "", FacilityID = c.FacilityID,
            DocumentCount = Seed.Documents.Count(d => d.ContractID == c.ID),
        }).ToList();

        public List<Employee> Employees(bool includeInactive)
        {
            DateTime now = DateTime.UtcNow;
            DateTime monday = now.Date.AddDays(-(((int)now.DayOfWeek + 6) % 7));
            return Seed.Employees.Where(e => includeInactive || e.Active).Select(e =>
            {
                decimal[] hours = new decimal[7];
                for (int d = 0; d < 7; d++)
                {
                    DateTime from = monday.AddDays(d), to = from.AddDays(1);
                    double worked = m_shifts.Where(s => s.EmployeeID == e.ID).Sum(s => Overlap(s.ShiftStart, s.ShiftEnd ?? now, from, to))
                        - m_breaks.Where(b => b.EmployeeID == e.ID).Sum(b => Overlap(b.BreakStart, b.BreakEnd ?? now, from, to));
                    hours[d] = Math.Round((decimal)Math.Max(0, worked), 2);
                }
                bool onShift = m_shifts.Any(s => s.EmployeeID == e.ID && s.ShiftEnd == null);
                return new Employee
                {
                    ID = e.ID, Code = e.Code, Name = e.Name, CostCodeID = e.CostCodeID, IsSupervisor = e.IsSupervisor,
                    ActiveJobCount = m_started.Keys.Count(k => k.Emp == e.ID),
                    StoppedJobCount = m_stopped.Keys.Count(k => k.Emp == e.ID),
                    AssignedJobCount = m_assigned.Keys.Count(k => k.Emp == e.ID),
                    HasOpenWorkLog = m_started.Keys.Any(k => k.Emp == e.ID),
                    FirstDay = DateTime.SpecifyKind(monday, DateTimeKind.Unspecified), ExpectedHoursPerDay = e.ExpectedHoursPerDay,
                    CurrentHoursDay0 = hours[0], CurrentHoursDay1 = hours[1], CurrentHoursDay2 = hours[2], CurrentHoursDay3 = hours[3],
                    CurrentHoursDay4 = hours[4], CurrentHoursDay5 = hours[5], CurrentHoursDay6 = hours[6],
                    IsOnShift = onShift,
                    IsOnBreak = onShift && m_breaks.Any(b => b.EmployeeID == e.ID && b.BreakEnd == null),
                };
            }).ToList();
        }

        static double Overlap(DateTime start, DateTime end, DateTime from, DateTime to)
        {
            DateTime a = start > from ? start : from, b = end < to ? end : to;
            return b > a ? (b - a).TotalHours : 0;
        }

        public static List<T> ByContract<T>(List<T> list, Func<T, int> contractOf, int? contractID)
            => contractID == null ? list : list.Where(x => contractOf(x) == contractID).ToList();

        EmployeeRecord RequireEmployee(int id)
            => Seed.Employees.FirstOrDefault(e => e.ID == id) ?? throw ApiException.NotFound($"Employee {id} was not found.");

        ItemRecord FindItem(int id) => Seed.Items.FirstOrDefault(i => i.ID == id);
        int ContractOf(ItemRecord it) => Seed.WorkOrders.First(w => w.ID == it.WorkOrderID).ContractID;
        ContractRecord FindContract(int id) => Seed.Contracts.FirstOrDefault(c => c.ID == id);
        string ProcessName(int id) => Seed.Processes.FirstOrDefault(p => p.ID == id)?.Name;
        string PhaseName(int? id) => Seed.Phases.FirstOrDefault(p => p.ID == id)?.Name;
        string BundleName(int? id) => Seed.Bundles.FirstOrDefault(b => b.ID == id)?.Name;
        string MarkName(int id) => Seed.Marks.FirstOrDefault(m => m.ID == id)?.Name;

        /// <summary>The first step of the route not yet complete, or the last step when all are.</summary>
        static StepRecord CurrentStep(ItemRecord it) => it.Route.FirstOrDefault(s => s.QuantityComplete < it.Quantity) ?? it.Route.Last();

        #endregion

        #region Jobs

        Job MakeJob(ItemRecord it, StepRecord st, int quantity, int? reservation = null, DateTime? startTime = null)
        {
            int contractID = ContractOf(it);
            return new Job
            {
                ProductionWorkOrderProcessID = st.ID, ProductionWorkOrderContractID = it.ID, ProductionWorkOrderID = it.WorkOrderID,
                ProcessID = st.ProcessID, ItemReservationID = reservation, MarkID = it.MarkID, ContractID = contractID,
                PhaseID = it.PhaseID, Quantity = quantity, ContractName = FindContract(contractID)?.Name, Bundle = BundleName(it.BundleID),
                Phase = PhaseName(it.PhaseID), MarkName = MarkName(it.MarkID), ProcessName = ProcessName(st.ProcessID),
                Description = it.Description, Length = it.Length,
                Notes = m_notes.TryGetValue(new JobKey(st.ID, it.ID, reservation), out string n) ? n : null, StartTime = startTime,
            };
        }

        (ItemRecord, StepRecord) Resolve(JobKey k)
        {
            ItemRecord it = FindItem(k.Pwoc);
            StepRecord st = it?.Route.FirstOrDefault(s => s.ID == k.Pwop);
            if (st == null)
                throw ApiException.NotFound($"Job {k.Pwop} of item C{k.Pwoc} was not found.");
            return (it, st);
        }

        /// <summary>Quantity of a step neither complete nor started or stopped by anyone.</summary>
        int Available(ItemRecord it, StepRecord st)
            => it.Quantity - st.QuantityComplete - m_started.Where(x => x.Key.Key.Pwop == st.ID).Sum(x => x.Value.Quantity)
               - m_stopped.Where(x => x.Key.Key.Pwop == st.ID).Sum(x => x.Value.Quantity);

        static int Held(Dictionary<(int, JobKey), JobEntry> d, int emp, JobKey k) => d.TryGetValue((emp, k), out JobEntry e) ? e.Quantity : 0;

        static void Add(Dictionary<(int, JobKey), JobEntry> d, int emp, JobKey k, int quantity, DateTime? startTime)
        {
            if (!d.TryGetValue((emp, k), out JobEntry e))
                d[(emp, k)] = e = new JobEntry { StartTime = startTime };
            e.Quantity += quantity;
        }

        static int Take(Dictionary<(int, JobKey), JobEntry> d, int emp, JobKey k, int quantity)
        {
            if (quantity <= 0 || !d.TryGetValue((emp, k), out JobEntry e))
                return 0;
            int taken = Math.Min(quantity, e.Quantity);
            e.Quantity -= taken;
            if (e.Quantity == 0)
                d.Remove((emp, k));
            return taken;
        }

        /// <summary>The posted jobs summed per job key, each checked to exist and to have a positive quantity.</summary>
        List<(JobKey Key, ItemRecord Item, StepRecord Step, int Quantity)> Group(List<Job> jobs)
        {
            if (jobs == null || jobs.Count == 0)
                throw ApiException.Bad("No jobs were given.");
            return jobs.GroupBy(j => new JobKey(j.ProductionWorkOrderProcessID, j.ProductionWorkOrderContractID, j.ItemReservationID)).Select(g =>
            {
                (ItemRecord it, StepRecord st) = Resolve(g.Key);
                int q = g.Sum(j => j.Quantity);
                if (q <= 0)
                    throw ApiException.Bad($"The quantity of job {g.Key.Pwop} must be above zero.");
                return (g.Key, it, st, q);
            }).ToList();
        }

        static ApiException TooMany(JobKey k, int wanted, int have, string what)
            => ApiException.Bad($"Job {k.Pwop} of item C{k.Pwoc}: {wanted} asked for, but only {have} {what}.");

        public void StartJobs(int emp, List<Job> jobs)
        {
            RequireEmployee(emp);
            var groups = Group(jobs);
            foreach (var g in groups)
            {
                int have = Available(g.Item, g.Step) + Held(m_stopped, emp, g.Key);
                if (g.Quantity > have) throw TooMany(g.Key, g.Quantity, have, "available");
            }
            foreach (var g in groups)
            {
                Take(m_stopped, emp, g.Key, g.Quantity);
                Take(m_assigned, emp, g.Key, g.Quantity);
                Add(m_started, emp, g.Key, g.Quantity, DateTime.UtcNow);
            }
        }

        public void StopJobs(int emp, List<Job> jobs)
        {
            RequireEmployee(emp);
            var groups = Group(jobs);
            foreach (var g in groups)
                if (g.Quantity > Held(m_started, emp, g.Key)) throw TooMany(g.Key, g.Quantity, Held(m_started, emp, g.Key), "started");
            foreach (var g in groups)
            {
                DateTime? start = m_started[(emp, g.Key)].StartTime;
                Take(m_started, emp, g.Key, g.Quantity);
                Add(m_stopped, emp, g.Key, g.Quantity, start);
            }
        }

        public void CancelJobs(int emp, List<Job> jobs)
        {
            RequireEmployee(emp);
            var groups = Group(jobs);
            foreach (var g in groups)
                if (g.Quantity > Held(m_started, emp, g.Key)) throw TooMany(g.Key, g.Quantity, Held(m_started, emp, g.Key), "started");
            foreach (var g in groups)
                Take(m_started, emp, g.Key, g.Quantity);
        }

        /// <summary>Completes quantity taken from the employee's started, then stopped jobs, then what is available.</summary>
        public void FinishJobs(int emp, List<Job> jobs)
        {
            RequireEmployee(emp);
            var groups = Group(jobs);
            foreach (var g in groups)
            {
                int have = Held(m_started, emp, g.Key) + Held(m_stopped, emp, g.Key) + Available(g.Item, g.Step);
                if (g.Quantity > have) throw TooMany(g.Key, g.Quantity, have, "left to finish");
            }
            foreach (var g in groups)
            {
                int rest = g.Quantity - Take(m_started, emp, g.Key, g.Quantity);
                Take(m_stopped, emp, g.Key, rest);
                Take(m_assigned, emp, g.Key, g.Quantity);
                g.Step.QuantityComplete += g.Quantity;
                int remaining = g.Item.Quantity - g.Step.QuantityComplete;
                foreach (var a in m_assigned.Where(x => x.Key.Key.Pwop == g.Step.ID && x.Value.Quantity > remaining).ToList())
                    Take(m_assigned, a.Key.Emp, a.Key.Key, a.Value.Quantity - remaining);
            }
        }

        List<Job> ListOf(Dictionary<(int Emp, JobKey Key), JobEntry> d, int emp, bool withStart)
        {
            RequireEmployee(emp);
            return d.Where(x => x.Key.Emp == emp).Select(x =>
            {
                (ItemRecord it, StepRecord st) = Resolve(x.Key.Key);
                return MakeJob(it, st, x.Value.Quantity, x.Key.Key.Reservation, withStart ? x.Value.StartTime : null);
            }).ToList();
        }

        public List<Job> StartedJobs(int emp) => ListOf(m_started, emp, true);
        public List<Job> StoppedJobs(int emp) => ListOf(m_stopped, emp, false);
        public List<Job> AssignedJobs(int emp) => ListOf(m_assigned, emp, false);

        public void AssignJobs(JobAssignRequest request)
        {
            if (request?.AssignedTo == null || request.AssignedTo.Count == 0)
                throw ApiException.Bad("No employees were given to assign to.");
            if (!RequireEmployee(request.AssignedBy).IsSupervisor)
                throw ApiException.Bad($"Employee {request.AssignedBy} is not a supervisor.");
            foreach (int e in request.AssignedTo)
                RequireEmployee(e);
            var groups = Group(request.Jobs);
            foreach (var g in groups)
            {
                int left = g.Item.Quantity - g.Step.QuantityComplete;
                if (g.Quantity > left) throw TooMany(g.Key, g.Quantity, left, "left to do");
            }
            foreach (int e in request.AssignedTo)
                foreach (var g in groups)
                    Add(m_assigned, e, g.Key, Math.Min(g.Quantity, g.Item.Quantity - g.Step.QuantityComplete - Held(m_assigned, e, g.Key)), null);
            foreach (var k in m_assigned.Where(x => x.Value.Quantity <= 0).Select(x => x.Key).ToList())
                m_assigned.Remove(k);
        }

        public void ClearAssigned(List<int> employees)
        {
            if (employees == null)
                throw ApiException.Bad("No employees were given.");
            foreach (var k in m_assigned.Keys.Where(k => employees.Contains(k.Emp)).ToList())
                m_assigned.Remove(k);
        }

        public void UpdateNotes(List<Job> jobs)
        {
            foreach (Job j in jobs ?? throw ApiException.Bad("No jobs were given."))
            {
                JobKey k = new(j.ProductionWorkOrderProcessID, j.ProductionWorkOrderContractID, j.ItemReservationID);
                Resolve(k);
                m_notes[k] = j.Notes;
            }
        }

        IEnumerable<Job> AvailableJobs(Func<ItemRecord, StepRecord, bool> filter)
            => from it in Seed.Items
               from st in it.Route
               where filter(it, st)
               let a = Available(it, st)
               where a > 0
               select MakeJob(it, st, a);

        public List<Job> AvailableJobs(int? contractID, int? processID, int? markID, int? markItemID, int? workOrderID,
            int? cuttingPlanID, int? bundleID, int? phaseID, int[] limitProcessIDs)
            => AvailableJobs((it, st) => (contractID == null || ContractOf(it) == contractID) && (processID == null || st.ProcessID == processID)
                && (markID == null || it.MarkID == markID) && (markItemID == null || (markItemID == -1 ? it.MarkItemID == null : it.MarkItemID == markItemID))
                && (workOrderID == null || it.WorkOrderID == workOrderID) && (cuttingPlanID == null || it.CuttingPlanID == cuttingPlanID)
                && (bundleID == null || it.BundleID == bundleID) && (phaseID == null || it.PhaseID == phaseID)
                && (limitProcessIDs.Length == 0 || limitProcessIDs.Contains(st.ProcessID))).ToList();

        /// <summary>Jobs whose names match the lists: every non-empty list (MatchAll) or any list (MatchAny).</summary>
        public List<Job> SearchJobs(JobSearchParams p)
        {
            if (p == null)
                throw ApiException.Bad("No search was given.");
            static bool In(List<string> names, string name) => names.Any(n => string.Equals(n?.Trim(), name, StringComparison.OrdinalIgnoreCase));
            List<(List<string> Names, Func<ItemRecord, string> NameOf)> tests = new()
            {
                (p.Marks, it => MarkName(it.MarkID)),
                (p.MarkItems, it => Seed.MarkItems.FirstOrDefault(m => m.ID == it.MarkItemID)?.Name),
                (p.Contracts, it => FindContract(ContractOf(it))?.Name),
                (p.WorkOrders, it => Seed.WorkOrders.FirstOrDefault(w => w.ID == it.WorkOrderID)?.Name),
                (p.CuttingPlans, it => Seed.CuttingPlans.FirstOrDefault(c => c.ID == it.CuttingPlanID)?.Name),
                (p.Bundles, it => BundleName(it.BundleID)),
            };
            tests.RemoveAll(t => t.Names == null || t.Names.Count == 0);
            if (tests.Count == 0)
                return new List<Job>();
            return AvailableJobs((it, st) => p.SearchMode == JobSearchMode.MatchAny
                ? tests.Any(t => In(t.Names, t.NameOf(it)))
                : tests.All(t => In(t.Names, t.NameOf(it)))).ToList();
        }

        static int? Code(string barcode, Regex rx)
        {
            Match m = rx.Match(barcode ?? "");
            return m.Success && int.TryParse(m.Groups[1].Value, out int v) ? v : null;
        }

        /// <summary>The items a barcode names by C (item), W (work order), M (mark) and L (cutting plan), all that it gives.</summary>
        List<ItemRecord> ItemsForBarcode(string barcode)
        {
            int? c = Code(barcode, RxC), w = Code(barcode, RxW), m = Code(barcode, RxM), l = Code(barcode, RxL);
            if (c == null && w == null && m == null && l == null)
                return new List<ItemRecord>();
            return Seed.Items.Where(it => (c == null || it.ID == c) && (w == null || it.WorkOrderID == w)
                && (m == null || it.MarkID == m) && (l == null || it.CuttingPlanID == l)).ToList();
        }

        public WorkOrderJobsResult JobsFromWorkOrderBarcode(string barcode, int[] limitProcessIDs)
        {
            List<ItemRecord> items = ItemsForBarcode(barcode);
            if (items.Count == 0)
                throw ApiException.NotFound($"No item was found for barcode '{barcode}'.");
            int? p = Code(barcode, RxP);
            return new WorkOrderJobsResult
            {
                Usage = FindContract(ContractOf(items[0]))?.ItemUsage ?? ItemUsageEnum.PromptForQuantityIfMultiple,
                Jobs = AvailableJobs((it, st) => items.Contains(it) && (p == null || st.ProcessID == p)
                    && (limitProcessIDs.Length == 0 || limitProcessIDs.Contains(st.ProcessID))).ToList(),
            };
        }

        #endregion

        #region Shifts and breaks

        public Shift StartShift(int emp, bool restartStopped)
        {
            RequireEmployee(emp);
            if (m_shifts.Any(s => s.EmployeeID == emp && s.ShiftEnd == null))
                throw ApiException.Bad("Employee is already on shift.");
            Shift shift = new() { ID = m_shifts.Count + 1, EmployeeID = emp, ShiftStart = DateTime.UtcNow };
            m_shifts.Add(shift);
            if (restartStopped)
                foreach (var k in m_stopped.Keys.Where(k => k.Emp == emp).ToList())
                {
                    Add(m_started, emp, k.Key, m_stopped[k].Quantity, shift.ShiftStart);
                    m_stopped.Remove(k);
                }
            return shift;
        }

        /// <summary>Closes the open shift and any open break; the employee's started jobs are stopped.</summary>
        public Shift EndShift(int emp)
        {
            RequireEmployee(emp);
            Shift shift = m_shifts.FirstOrDefault(s => s.EmployeeID == emp && s.ShiftEnd == null)
                ?? throw ApiException.Bad("Employee is not on shift.");
            DateTime now = DateTime.UtcNow;
            foreach (Break b in m_breaks.Where(b => b.EmployeeID == emp && b.BreakEnd == null))
                b.BreakEnd = now;
            shift.ShiftEnd = now;
            foreach (var k in m_started.Keys.Where(k => k.Emp == emp).ToList())
            {
                Add(m_stopped, emp, k.Key, m_started[k].Quantity, m_started[k].StartTime);
                m_started.Remove(k);
            }
            return shift;
        }

        public Break StartBreak(int emp)
        {
            RequireEmployee(emp);
            Shift shift = m_shifts.FirstOrDefault(s => s.EmployeeID == emp && s.ShiftEnd == null)
                ?? throw ApiException.Bad("Employee is not on shift.");
            if (m_breaks.Any(b => b.EmployeeID == emp && b.BreakEnd == null))
                throw ApiException.Bad("Employee is already on break.");
            Break brk = new() { ID = m_breaks.Count + 1, EmployeeID = emp, ShiftID = shift.ID, BreakStart = DateTime.UtcNow };
            m_breaks.Add(brk);
            return brk;
        }

        public Break EndBreak(int emp)
        {
            RequireEmployee(emp);
            Break brk = m_breaks.FirstOrDefault(b => b.EmployeeID == emp && b.BreakEnd == null)
                ?? throw ApiException.Bad("Employee is not on break.");
            brk.BreakEnd = DateTime.UtcNow;
            return brk;
        }

        #endregion

        #region Documents

        static RevisionRecord Latest(DocumentRecord d) => d.Revisions.OrderBy(r => r.Version).ThenBy(r => r.DocumentRevisionID).Last();

        DocumentRecord RequireDocument(int id)
            => Seed.Documents.FirstOrDefault(d => d.DocumentID == id && d.Revisions.Count > 0) ?? throw ApiException.NotFound("Document not found.");

        DocumentDetails Details(DocumentRecord d, RevisionRecord r) => new()
        {
            DocumentID = d.DocumentID, DocumentRevisionID = r.DocumentRevisionID, DocumentTypeID = d.DocumentTypeID,
            DocumentStatusID = d.DocumentStatusID, ContractID = d.ContractID, PhaseID = d.PhaseID,
            ContractName = FindContract(d.ContractID)?.Name, PhaseName = PhaseName(d.PhaseID), Name = d.Name ?? "",
            Description = d.Description, FileName = r.FileName, Version = r.Version, FileSize = r.Bytes.Length,
        };

        /// <summary>A full match is case-insensitive equality of the name, a partial one a case-insensitive "contains".</summary>
        public List<DocumentDetails> SearchDocuments(int? contractID, int? phaseID, string name, string nameSearchType)
        {
            bool full = nameSearchType is "FullMatch" or "Full" or "1";
            return Seed.Documents.Where(d => d.Revisions.Count > 0 && (contractID == null || d.ContractID == contractID)
                    && (phaseID == null || d.PhaseID == phaseID)
                    && (string.IsNullOrEmpty(name) || (full ? string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase)
                        : (d.Name ?? "").Contains(name, StringComparison.OrdinalIgnoreCase))))
                .Select(d => Details(d, Latest(d))).ToList();
        }

        public (byte[] Bytes, string FileName) DownloadDocument(int id)
        {
            RevisionRecord r = Latest(RequireDocument(id));
            return (r.Bytes, r.FileName);
        }

        /// <summary>Stores the bytes as a new revision (Version+1) or over the given revision.</summary>
        public DocumentDetails UpdateDocument(int id, int revisionID, bool newRevision, byte[] bytes)
        {
            DocumentRecord d = RequireDocument(id);
            RevisionRecord r = d.Revisions.FirstOrDefault(x => x.DocumentRevisionID == revisionID)
                ?? throw ApiException.NotFound($"Revision {revisionID} of document {id} was not found.");
            if (bytes == null || bytes.Length == 0)
                throw ApiException.Bad("No document bytes were sent.");
            if (newRevision)
            {
                r = new RevisionRecord { DocumentRevisionID = m_nextRevisionID++, Version = Latest(d).Version + 1, FileName = r.FileName };
                d.Revisions.Add(r);
            }
            r.Bytes = bytes;
            return Details(d, r);
        }

        #endregion

        #region Item search

        ItemSearchResult ItemResult(ItemRecord it, StepRecord st)
        {
            int contractID = ContractOf(it);
            return new ItemSearchResult
            {
                ProductionWorkOrderContractID = it.ID, Quantity = it.Quantity, QuantityComplete = st.QuantityComplete, ItemType = it.ItemType,
                ItemLocationID = it.ItemLocationID, ItemLocation = Seed.ItemLocations.FirstOrDefault(l => l.ID == it.ItemLocationID)?.Name,
                ContractID = contractID, Contract = FindContract(contractID)?.Name, ProcessID = st.ProcessID, Process = ProcessName(st.ProcessID),
                MarkID = it.MarkID, Mark = MarkName(it.MarkID), MarkItemID = it.MarkItemID,
                MarkItem = Seed.MarkItems.FirstOrDefault(m => m.ID == it.MarkItemID)?.Name, Description = it.Description,
                PhaseID = it.PhaseID, Phase = PhaseName(it.PhaseID), LotID = it.LotID, Lot = Seed.Lots.FirstOrDefault(l => l.ID == it.LotID)?.Name,
                BundleID = it.BundleID, Bundle = BundleName(it.BundleID), WorkOrderID = it.WorkOrderID,
                WorkOrder = Seed.WorkOrders.FirstOrDefault(w => w.ID == it.WorkOrderID)?.Name, Item = it.Item,
                Length = it.Length, Width = it.Width, Weight = it.Weight, PaintFinish = it.PaintFinish,
            };
        }

        /// <summary>Items at their current process. HasProcessID: the route includes it; Name: in item, mark or mark item.</summary>
        public List<ItemSearchResult> SearchItems(int? hasProcessID, int? processID, int? contractID, int? workOrderID, int? phaseID,
            int? lotID, int? bundleID, int? itemLocationID, string name, int? limit)
            => Seed.Items.Select(it => ItemResult(it, CurrentStep(it)))
                .Where(r => (hasProcessID == null || FindItem(r.ProductionWorkOrderContractID).Route.Any(s => s.ProcessID == hasProcessID))
                    && (processID == null || r.ProcessID == processID) && (contractID == null || r.ContractID == contractID)
                    && (workOrderID == null || r.WorkOrderID == workOrderID) && (phaseID == null || r.PhaseID == phaseID)
                    && (lotID == null || r.LotID == lotID) && (bundleID == null || r.BundleID == bundleID)
                    && (itemLocationID == null || r.ItemLocationID == itemLocationID)
                    && (string.IsNullOrEmpty(name) || new[] { r.Item, r.Mark, r.MarkItem }.Any(s => s != null && s.Contains(name, StringComparison.OrdinalIgnoreCase))))
                .Take(limit ?? int.MaxValue).ToList();

        /// <summary>The items the barcode names, at the process its P part names (when on the route) or else at their current process.</summary>
        public List<ItemSearchResult> SearchItemsBarcode(string barcode, int? limit)
        {
            int? p = Code(barcode, RxP);
            return ItemsForBarcode(barcode)
                .Select(it => (it, st: p == null ? CurrentStep(it) : it.Route.FirstOrDefault(s => s.ProcessID == p)))
                .Where(x => x.st != null).Select(x => ItemResult(x.it, x.st)).Take(limit ?? int.MaxValue).ToList();
        }

        /// <summary>Fills a delivery or loading item from the item its barcode names (C…); its quantity is the one the client sent, else the barcode's Q….</summary>
        void ResolveBarcode<T>(T target, string barcode, Func<T, double?> quantityOf, Action<T, double?> setQuantity,
            Action<T, bool, string> setResult)
        {
            int? pwoc = Code(barcode, RxC);
            ItemRecord it = pwoc == null ? null : FindItem(pwoc.Value);
            if (it == null)
            {
                setResult(target, false, pwoc == null ? $"Barcode '{barcode}' names no item." : $"Item C{pwoc} was not found.");
                return;
            }
            double? quantity = quantityOf(target) ?? Code(barcode, RxQ) ?? it.Quantity;
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(ItemResult(it, CurrentStep(it))), target);
            setQuantity(target, quantity);
            setResult(target, true, null);
        }

        #endregion

        #region Deliveries

        bool IsCompleted(Delivery d) => Seed.CompletedDeliveryStatuses.Contains((int)d.StatusID);

        DeliveryRecord RequireDelivery(Guid id) => m_deliveries.TryGetValue(id, out DeliveryRecord r) ? r : throw ApiException.NotFound($"Delivery {id} was not found.");

        public List<Delivery> Deliveries(bool completed) => m_deliveries.Values.Select(r => r.Header).Where(d => IsCompleted(d) == completed).ToList();

        /// <summary>Upserts by the client's ID; a process or destination location the server lacks is refused. A new note named by its type's auto-name mask gets the mask's # digits filled.</summary>
        public Delivery SaveDelivery(Delivery d)
        {
            if (d == null || d.ID == Guid.Empty)
                throw ApiException.Bad("A delivery with an ID is required.");
            if (!Seed.Processes.Any(p => p.ID == d.ProcessID))
                throw ApiException.Bad($"Process {d.ProcessID} was not found.");
            if (!Seed.ItemLocations.Any(l => l.ID == d.DestLocationID))
                throw ApiException.Bad($"Item location {d.DestLocationID} was not found.");
            d.Name ??= "";
            d.Description ??= "";
            d.Notes ??= "";
            if (m_deliveries.TryGetValue(d.ID, out DeliveryRecord r))
            {
                d.CreatedUtc = r.Header.CreatedUtc;
                d.UpdatedUtc = DateTime.UtcNow;
                r.Header = d;
            }
            else
            {
                ProductionDeliveryNoteConfig c = Seed.Config.ProductionDeliveryNoteConfig;
                string mask = d.DestLocationTypeID switch
                {
                    LocationTypeEnum.Storage => c.StorageMask, LocationTypeEnum.Workshop => c.WorkshopMask,
                    LocationTypeEnum.Subcontractor => c.SubContractorMask, LocationTypeEnum.ErectionSite => c.ErectionSiteMask,
                    LocationTypeEnum.ContractOffSite => c.ContractOffSiteMask, _ => null,
                };
                if (c.EnableAutoName && !string.IsNullOrEmpty(mask) && d.Name == mask && mask.Contains('#'))
                {
                    int n = ++m_deliveryNumber;
                    d.Name = new Regex("#+").Replace(mask, m => n.ToString().PadLeft(m.Length, '0'), 1);
                }
                if (d.CreatedUtc == default)
                    d.CreatedUtc = DateTime.UtcNow;
                m_deliveries[d.ID] = new DeliveryRecord { Header = d };
            }
            d.RowVersion = ++m_rowVersion;
            return d;
        }

        public void DeleteDelivery(Guid id) => m_deliveries.Remove(id);

        public List<DeliveryItem> DeliveryItems(Guid id) => RequireDelivery(id).Items;

        static void CheckIDs<T>(List<T> list, Func<T, Guid> idOf)
        {
            if (list == null)
                throw ApiException.Bad("A list is required.");
            if (list.Any(x => idOf(x) == Guid.Empty) || list.Select(idOf).Distinct().Count() != list.Count)
                throw ApiException.Bad("Every entry needs its own ID.");
        }

        /// <summary>Makes the stored items equal to the posted list, resolving unresolved barcodes.</summary>
        public RowVersionResponse<List<DeliveryItem>> SyncDeliveryItems(Guid id, List<DeliveryItem> items)
        {
            DeliveryRecord r = RequireDelivery(id);
            CheckIDs(items, i => i.ID);
            foreach (DeliveryItem i in items.Where(i => !i.Resolved && !string.IsNullOrEmpty(i.Barcode)))
                ResolveBarcode(i, i.Barcode, x => x.Quantity, (x, q) => x.Quantity = q, (x, ok, error) => { x.Resolved = ok; x.ResolveError = error; });
            r.Items = items;
            r.Header.RowVersion = ++m_rowVersion;
            return new RowVersionResponse<List<DeliveryItem>> { RowVersion = m_rowVersion, Data = items };
        }

        public List<DeliveryPhoto> DeliveryPhotos(Guid id, bool includeBytes) => RequireDelivery(id).Photos.Select(p => new DeliveryPhoto
        {
            ID = p.ID, SortOrder = p.SortOrder, MimeType = p.MimeType, RowVersion = p.RowVersion, PhotoBytes = includeBytes ? p.PhotoBytes : null,
        }).ToList();

        /// <summary>Makes the stored photos equal to the posted list; a photo posted without bytes keeps the stored ones.</summary>
        public RowVersionResponse<List<DeliveryPhoto>> SyncDeliveryPhotos(Guid id, List<DeliveryPhoto> photos)
        {
            DeliveryRecord r = RequireDelivery(id);
            CheckIDs(photos, p => p.ID);
            long version = ++m_rowVersion;
            foreach (DeliveryPhoto p in photos)
            {
                p.PhotoBytes ??= r.Photos.FirstOrDefault(x => x.ID == p.ID)?.PhotoBytes;
                p.MimeType ??= "image/jpeg";
                p.RowVersion = version;
            }
            r.Photos = photos;
            r.Header.RowVersion = version;
            return new RowVersionResponse<List<DeliveryPhoto>>
            {
                RowVersion = version,
                Data = photos.Select(p => new DeliveryPhoto { ID = p.ID, SortOrder = p.SortOrder, MimeType = p.MimeType, RowVersion = version }).ToList(),
            };
        }

        #endregion

        #region Loadings

        LoadingRecord RequireLoading(Guid id) => m_loadings.TryGetValue(id, out LoadingRecord r) ? r : throw ApiException.NotFound($"Loading {id} was not found.");

        public List<Loading> OpenLoadings() => m_loadings.Values.Select(r => r.Header)
            .Where(l => l.Status != LoadingStatusEnum.Complete && l.Status != LoadingStatusEnum.Deleted).ToList();

        public Loading SaveLoading(Loading l)
        {
            if (l == null || l.ID == Guid.Empty)
                throw ApiException.Bad("A loading with an ID is required.");
            l.Name ??= "";
            if (m_loadings.TryGetValue(l.ID, out LoadingRecord r))
            {
                l.CreatedUtc = r.Header.CreatedUtc;
                l.UpdatedUtc = DateTime.UtcNow;
                r.Header = l;
            }
            else
            {
                if (l.CreatedUtc == default)
                    l.CreatedUtc = DateTime.UtcNow;
                m_loadings[l.ID] = new LoadingRecord { Header = l };
            }
            l.RowVersion = ++m_rowVersion;
            return l;
        }

        public void DeleteLoading(Guid id) => m_loadings.Remove(id);

        public List<LoadingItem> LoadingItems(Guid id) => RequireLoading(id).Items;

        public RowVersionResponse<List<LoadingItem>> SyncLoadingItems(Guid id, List<LoadingItem> items)
        {
            LoadingRecord r = RequireLoading(id);
            CheckIDs(items, i => i.ID);
            foreach (LoadingItem i in items.Where(i => !i.Resolved && !string.IsNullOrEmpty(i.Barcode)))
                ResolveBarcode(i, i.Barcode, x => x.Quantity, (x, q) => x.Quantity = q, (x, ok, error) => { x.Resolved = ok; x.ResolveError = error; });
            r.Items = items;
            r.Header.RowVersion = ++m_rowVersion;
            return new RowVersionResponse<List<LoadingItem>> { RowVersion = m_rowVersion, Data = items };
        }

        #endregion

        #region Production photos

        int ThumbnailSize => Seed.Config.GeneralConfig.ThumbnailImageSize > 0 ? Seed.Config.GeneralConfig.ThumbnailImageSize : 200;

        public List<ProductionPhoto> GetProductionPhotos(int? pwocID, int? processID, bool includeThumbs)
            => m_photos.Values.Where(p => (pwocID == null || p.ProductionWorkOrderContractID == pwocID) && (processID == null || p.ProductionProcessID == processID))
                .OrderBy(p => p.Timestamp).Select(p => includeThumbs ? Thumbnail(p) : Copy(p, null, p.MimeType, p.Width, p.Height)).ToList();

        public ProductionPhoto GetProductionPhoto(Guid id)
            => m_photos.TryGetValue(id, out ProductionPhoto p) ? p : throw ApiException.NotFound($"Production photo {id} was not found.");

        /// <summary>Upserts by ProductionPhotoID; a re-post without bytes keeps the stored image.</summary>
        public void SavePhoto(ProductionPhoto p)
        {
            if (p == null || p.ProductionPhotoID == Guid.Empty)
                throw ApiException.Bad("A production photo with an ID is required.");
            if (FindItem(p.ProductionWorkOrderContractID) == null)
                throw ApiException.NotFound($"Item C{p.ProductionWorkOrderContractID} was not found.");
            if (m_photos.TryGetValue(p.ProductionPhotoID, out ProductionPhoto old) && p.PhotoBytes == null)
                (p.PhotoBytes, p.MimeType, p.Width, p.Height) = (old.PhotoBytes, old.MimeType, old.Width, old.Height);
            if (p.PhotoBytes == null || p.PhotoBytes.Length == 0)
                throw ApiException.Bad("The photo has no image bytes.");
            using (SKCodec codec = SKCodec.Create(new MemoryStream(p.PhotoBytes)))
            {
                if (codec == null)
                    throw ApiException.Bad("The photo is not an image this server can read.");
                p.Width ??= codec.Info.Width;
                p.Height ??= codec.Info.Height;
                p.MimeType ??= codec.EncodedFormat == SKEncodedImageFormat.Png ? "image/png" : "image/jpeg";
            }
            m_photos[p.ProductionPhotoID] = p;
            m_thumbs.Remove(p.ProductionPhotoID);
        }

        static ProductionPhoto Copy(ProductionPhoto p, byte[] bytes, string mimeType, int? width, int? height) => new()
        {
            ProductionPhotoID = p.ProductionPhotoID, ProductionWorkOrderContractID = p.ProductionWorkOrderContractID,
            ProductionProcessID = p.ProductionProcessID, HeadingText = p.HeadingText, BodyText = p.BodyText, Timestamp = p.Timestamp,
            MimeType = mimeType, Width = width, Height = height, PhotoBytes = bytes,
        };

        /// <summary>The photo downscaled so its longer side is the configured thumbnail size, as JPEG.</summary>
        ProductionPhoto Thumbnail(ProductionPhoto p)
        {
            if (m_thumbs.TryGetValue(p.ProductionPhotoID, out ProductionPhoto t))
                return t;
            using SKBitmap full = SKBitmap.Decode(p.PhotoBytes);
            double scale = Math.Min(1.0, ThumbnailSize / (double)Math.Max(full.Width, full.Height));
            int w = Math.Max(1, (int)Math.Round(full.Width * scale)), h = Math.Max(1, (int)Math.Round(full.Height * scale));
            using SKBitmap small = full.Resize(new SKImageInfo(w, h), SKFilterQuality.Medium);
            using SKImage image = SKImage.FromBitmap(small);
            using SKData data = image.Encode(SKEncodedImageFormat.Jpeg, 85);
            return m_thumbs[p.ProductionPhotoID] = Copy(p, data.ToArray(), "image/jpeg", w, h);
        }

        #endregion
    }
}

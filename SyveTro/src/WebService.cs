/*
 * Wraps a JSON-over-HTTP API in typed calls for sessions, shifts and breaks, documents, jobs,
 * lookups, inventory transfers, work logs, deliveries, loadings, production photos and item
 * search. Each public method builds an endpoint path and an optional list of Param query values,
 * then hands them to one of the Process* helpers in the Request Processing region. Every helper
 * follows the same steps: build the Uri with GetUri, send through WebRequestor with the shared
 * client Guid, raise WebRequestLogged, call HandleErrors, and then return the parsed JSON, raw
 * bytes or nothing. The client Guid and FacilityID are set by SessionOpen, SessionCheck and
 * SessionClose. Every later request carries the Guid from the most recent SessionOpen, so a
 * session should be opened first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using SyveTro.Models;
using SyveTro.JsonModels;
using SyveTro.Enums;

namespace SyveTro
{
    /// <summary>
    /// Holds one client identity per instance, because m_gClientGuid and FacilityID are instance
    /// state shared by every call. Calls that overlap on the same instance all send whichever Guid
    /// is current when each request is built.
    /// </summary>
    public class WebService
    {
        /// <summary>
        /// GetUri reads this on every request, so a change affects the next call. It may end with
        /// "/" or "\", or with neither.
        /// </summary>
        public string BaseUri { get; set; }
        /// <summary>
        /// Stays -1 until SessionOpen or SessionCheck succeeds. It is updated from each of those
        /// responses and set back to -1 by a successful SessionClose.
        /// </summary>
        public int FacilityID { get; private set; } = -1;
        /// <summary>
        /// Passed to WebRequestor on every request. It is replaced with a new value at each
        /// SessionOpen and is Guid.Empty before the first open and after a close.
        /// </summary>
        private Guid m_gClientGuid;
        public Guid ClientGuid { get { return m_gClientGuid; } }

        public delegate void WebRequestLoggedEventHandler(object senter, WebRequestLoggedEventArgs e);
        /// <summary>
        /// Raised once for every request, with the method name, final Uri, request body bytes and
        /// response. It fires before HandleErrors, so failed requests are reported too, and any
        /// exception thrown by a handler stops the call before the error check.
        /// </summary>
        public event WebRequestLoggedEventHandler WebRequestLogged;

        /// <summary>
        /// One name/value pair for the query string. GetUri URL-encodes both parts and joins the
        /// pairs in array order, and repeated names stay as separate pairs.
        /// </summary>
        private class Param
        {
            public string Name;
            public string Value;

            public Param(string strName, string strValue)
            {
                Name = strName;
                Value = strValue;
            }

            /// <summary>
            /// The number is rendered with ToString, so 42 is sent as "42".
            /// </summary>
            public Param(string strName, int intValue) : this(strName, intValue.ToString())
            {
            }

            public Param(string strName, long lngValue) : this(strName, lngValue.ToString())
            {
            }

            /// <summary>
            /// Writes lower-case "true"/"false" rather than the "True"/"False" that bool.ToString
            /// gives.
            /// </summary>
            public Param(string strName, bool blnValue) : this(strName, blnValue ? "true" : "false")
            {
            }

            /// <summary>
            /// Forces the kind to Unspecified before round-trip ("O") formatting, so the text
            /// carries no "Z" or offset suffix whatever kind the caller passed in. Only the clock
            /// value is sent.
            /// </summary>
            public Param(string strName, DateTime dtValue) : this(strName, DateTime.SpecifyKind(dtValue, DateTimeKind.Unspecified).ToString("O"))
            {
            }
        }

        /// <summary>
        /// Shape of the JSON error body that HandleErrors tries to read from a failed response. The
        /// JSON key "Error" maps to ErrorText.
        /// </summary>
        private class ApiExceptionResult
        {
            public ApiExceptionErrorCode Code { get; set; }
            [JsonProperty("Error")]
            public string ErrorText { get; set; }
        }

        /// <summary>
        /// Envelope returned by the single-item save and sync endpoints. The callers copy Data back
        /// into the caller's objects and return RowVersion to the caller.
        /// </summary>
        private class RowVersionResponse<T> where T : class
        {
            public long RowVersion { get; set; }
            public T Data { get; set; }
        }

        /// <summary>
        /// Body of the login POST. GetLoggableRequest also builds a second instance of it, with the
        /// password replaced by asterisks, for logging.
        /// </summary>
        private class AuthenticationSessionRequest
        {
            public string Username { get; set; }
            public string Password { get; set; }

            public AuthenticationSessionRequest(string strUsername, string strPassword)
            {
                Username = strUsername;
                Password = strPassword;
            }
        }

        private class AuthenticationSessionResult
        {
            public int FacilityID { get; set; }
        }

        /// <summary>
        /// Body for JobsAddAssigned: the assigning employee, the target employee IDs and the jobs,
        /// all serialized together as one object.
        /// </summary>
        private class JobAssignRequest
        {
            public int AssignedBy { get; set; }
            public List<int> AssignedTo { get; set; }
            public List<Job> Jobs { get; set; }

            public JobAssignRequest(int intAssignedBy, List<int> lstAssignedTo, List<Job> lstJobs)
            {
                AssignedBy = intAssignedBy;
                AssignedTo = lstAssignedTo;
                Jobs = lstJobs;
            }
        }

        /// <summary>
        /// Only stores the base address. No request is made and no session exists until SessionOpen
        /// is called.
        /// </summary>
        public WebService(string strBaseUri)
        {
            BaseUri = strBaseUri;
        }


        /// <summary>
        /// A new client Guid is created before the login POST, so the login and every later request
        /// carry it. The FacilityID from the response is both stored and returned. If the server
        /// rejects the login, HandleErrors throws after the Guid has already been replaced, and
        /// FacilityID keeps its old value.
        /// </summary>
        public int SessionOpen(string strUsername, string strPassword)
        {
            m_gClientGuid = Guid.NewGuid();

            AuthenticationSessionRequest hrbRequest = new AuthenticationSessionRequest(strUsername, strPassword);
            AuthenticationSessionResult hrrResult = ProcessPost<AuthenticationSessionResult>("api/authentication", hrbRequest);
            this.FacilityID = hrrResult.FacilityID;
            return hrrResult.FacilityID;
        }

        /// <summary>
        /// Asynchronous form of SessionOpen with the same order of steps: new Guid, POST, then
        /// store FacilityID.
        /// </summary>
        public async Task<int> SessionOpenAsync(string strUsername, string strPassword)
        {
            m_gClientGuid = Guid.NewGuid();

            AuthenticationSessionRequest hrbRequest = new AuthenticationSessionRequest(strUsername, strPassword);
            AuthenticationSessionResult hrrResult = await ProcessPostAsync<AuthenticationSessionResult>("api/authentication", hrbRequest);
            this.FacilityID = hrrResult.FacilityID;
            return hrrResult.FacilityID;
        }

        /// <summary>
        /// Re-reads the session for the current Guid with a GET, and stores and returns the
        /// FacilityID. A rejection surfaces as one of the WebServiceException types thrown by
        /// HandleErrors.
        /// </summary>
        public int SessionCheck()
        {
            AuthenticationSessionResult hrrResult = ProcessGet<AuthenticationSessionResult>("api/authentication");
            this.FacilityID = hrrResult.FacilityID;
            return hrrResult.FacilityID;
        }

        public async Task<int> SessionCheckAsync()
        {
            AuthenticationSessionResult hrrResult = await ProcessGetAsync<AuthenticationSessionResult>("api/authentication");
            this.FacilityID = hrrResult.FacilityID;
            return hrrResult.FacilityID;
        }

        /// <summary>
        /// Sends DELETE for the current session, then clears the local state.
        /// </summary>
        public void SessionClose()
        {
            ProcessDelete("api/authentication");
            // Reached only when the DELETE succeeded, because HandleErrors throws first on
            // failure. A failed close therefore leaves the Guid and FacilityID unchanged.
            m_gClientGuid = Guid.Empty;
            this.FacilityID = -1;
        }

        /// <summary>
        /// Asynchronous form of SessionClose, which also clears state only after the DELETE
        /// succeeds.
        /// </summary>
        public async Task SessionCloseAsync()
        {
            await ProcessDeleteAsync("api/authentication");
            m_gClientGuid = Guid.Empty;
            this.FacilityID = -1;
        }


        public async Task<Config> GetConfig()
        {
            return await ProcessGetAsync<Config>("api/config");
        }

        /// <summary>
        /// The server returns a plain JSON array of strings, which is wrapped in a Capabilities
        /// object.
        /// </summary>
        public async Task<Capabilities> GetCapabilities()
        {
            List<string> lstCaps = await ProcessGetAsync<List<string>>("api/capabilities");
            return new Capabilities(lstCaps);
        }


        public async Task<Shift> GetShift(int intShiftID)
        {
            return await ProcessGetAsync<Shift>("api/timesheets/shift/" + intShiftID.ToString());
        }

        /// <summary>
        /// No body object is passed, so ProcessPostAsync&lt;T&gt; posts an empty string. EmployeeID
        /// and the restart flag go in the query, with the flag as "true"/"false".
        /// </summary>
        public async Task<Shift> StartShift(int intEmployeeID, bool blnRestartStopped)
        {
            return await ProcessPostAsync<Shift>("api/timesheets/shift/", null, new Param("EmployeeID", intEmployeeID), new Param("RestartStopped", blnRestartStopped));
        }

        /// <summary>
        /// Ending a shift is a DELETE with EmployeeID in the query, and the server's Shift reply is
        /// returned.
        /// </summary>
        public async Task<Shift> EndShift(int intEmployeeID)
        {
            return await ProcessDeleteAsync<Shift>("api/timesheets/shift/", new Param("EmployeeID", intEmployeeID));
        }


        public async Task<Break> GetBreak(int intBreakID)
        {
            return await ProcessGetAsync<Break>("api/timesheets/break/" + intBreakID.ToString());
        }

        /// <summary>
        /// Same pattern as StartShift but without a restart flag, so the query carries only
        /// EmployeeID.
        /// </summary>
        public async Task<Break> StartBreak(int intEmployeeID)
        {
            return await ProcessPostAsync<Break>("api/timesheets/break/", null, new Param("EmployeeID", intEmployeeID));
        }

        public async Task<Break> EndBreak(int intEmployeeID)
        {
            return await ProcessDeleteAsync<Break>("api/timesheets/break/", new Param("EmployeeID", intEmployeeID));
        }


        public async Task<DocumentDetails> DocumentGetDetailsAsync(int intDocumentID)
        {
            return await ProcessGetAsync<DocumentDetails>("api/document/" + intDocumentID.ToString() + "/details");
        }

        /// <summary>
        /// Returns the raw response bytes with no JSON parsing. This overload addresses the
        /// document by ID only.
        /// </summary>
        public async Task<byte[]> DocumentDownloadAsync(int intDocumentID)
        {
            return await ProcessGetRawAsync("api/document/" + intDocumentID.ToString());
        }

        /// <summary>
        /// Same as the single-ID overload, with the revision ID added as an extra path segment.
        /// </summary>
        public async Task<byte[]> DocumentDownloadAsync(int intDocumentID, int intDocumentRevisionID)
        {
            return await ProcessGetRawAsync("api/document/" + intDocumentID.ToString() + "/" + intDocumentRevisionID.ToString());
        }

        /// <summary>
        /// PUTs the raw file bytes as the body and passes the revision-code flag in the query as
        /// NewRevisionCode. The reply is parsed as JSON DocumentDetails.
        /// </summary>
        public async Task<DocumentDetails> DocumentUpdateAsync(int intDocumentID, int intDocumentRevisionID, bool blnUseNewDocumentRevisionCode, byte[] abytDocument)
        {
            return await ProcessPutRawAsync<DocumentDetails>("api/document/" + intDocumentID.ToString() + "/" + intDocumentRevisionID.ToString(), abytDocument, new Param("NewRevisionCode", blnUseNewDocumentRevisionCode));
        }

        /// <summary>
        /// Builds the query only from the filters that are set. Null nullable values and false Use*
        /// flags are left out entirely instead of being sent empty.
        /// </summary>
        public async Task<List<DocumentDetails>> DocumentSearchAsync(DocumentSearchParams dspSearchParams)
        {
            List<Param> apParams = new List<Param>();
            // The value comes from ContactID but is sent under the query name "ContractID".
            if (dspSearchParams.ContactID != null)
                apParams.Add(new Param("ContractID", dspSearchParams.ContactID.Value));
            if (dspSearchParams.PhaseID != null)
                apParams.Add(new Param("PhaseID", dspSearchParams.PhaseID.Value));
            if (dspSearchParams.DocumentKindID != null)
                apParams.Add(new Param("DocumentKindID", dspSearchParams.DocumentKindID.Value));
            // The Use* flags are sent only when true, as "true", and never as "false".
            if (dspSearchParams.UseDocumentTypeID)
                apParams.Add(new Param("UseDocumentTypeID", true));
            if (dspSearchParams.DocumentTypeID != null)
                apParams.Add(new Param("DocumentTypeID", dspSearchParams.DocumentTypeID.Value));
            if (dspSearchParams.UseDocumentStatusID)
                apParams.Add(new Param("UseDocumentStatusID", true));
            if (dspSearchParams.DocumentStatusID != null)
                apParams.Add(new Param("DocumentStatusID", dspSearchParams.DocumentStatusID.Value));
            if (dspSearchParams.Name != null)
                apParams.Add(new Param("Name", dspSearchParams.Name));
            // Always sent, even with no other filters, using the enum member's name from ToString.
            apParams.Add(new Param("NameSearchType", dspSearchParams.NameSearchType.ToString()));
            return await ProcessGetAsync<List<DocumentDetails>>("api/document/search", apParams.ToArray());
        }


        /// <summary>
        /// The job list is the JSON body and the employee goes in the query. No response body is
        /// read, so only an HTTP failure, through HandleErrors, signals a problem. JobsStop,
        /// JobsFinish and JobsCancel below differ only in the endpoint.
        /// </summary>
        public async Task JobsStart(int intEmployeeID, List<Job> lstJobs)
        {
            await ProcessPostAsync("api/job/start", lstJobs, new Param("EmployeeID", intEmployeeID));
        }

        public async Task JobsStop(int intEmployeeID, List<Job> lstJobs)
        {
            await ProcessPostAsync("api/job/stop", lstJobs, new Param("EmployeeID", intEmployeeID));
        }

        public async Task JobsFinish(int intEmployeeID, List<Job> lstJobs)
        {
            await ProcessPostAsync("api/job/finish", lstJobs, new Param("EmployeeID", intEmployeeID));
        }

        public async Task JobsCancel(int intEmployeeID, List<Job> lstJobs)
        {
            await ProcessPostAsync("api/job/cancel", lstJobs, new Param("EmployeeID", intEmployeeID));
        }

        /// <summary>
        /// JobsGetStarted, JobsGetStopped and JobsGetAssigned are GETs with EmployeeID in the query
        /// that return the parsed job list.
        /// </summary>
        public async Task<List<Job>> JobsGetStarted(int intEmployeeID)
        {
            return await ProcessGetAsync<List<Job>>("api/job/started", new Param("EmployeeID", intEmployeeID));
        }

        public async Task<List<Job>> JobsGetStopped(int intEmployeeID)
        {
            return await ProcessGetAsync<List<Job>>("api/job/stopped", new Param("EmployeeID", intEmployeeID));
        }

        public async Task<List<Job>> JobsGetAssigned(int intEmployeeID)
        {
            return await ProcessGetAsync<List<Job>>("api/job/assigned", new Param("EmployeeID", intEmployeeID));
        }

        /// <summary>
        /// The three arguments are wrapped in one JobAssignRequest body rather than being sent as
        /// query values.
        /// </summary>
        public async Task JobsAddAssigned(int intAssignedBy, List<int> lstAssignedTo, List<Job> lstJobs)
        {
            await ProcessPostAsync("api/job/assigned", new JobAssignRequest(intAssignedBy, lstAssignedTo, lstJobs));
        }

        /// <summary>
        /// Removal is a POST to a ".../delete" path, with the jobs in the body and the employee in
        /// the query.
        /// </summary>
        public async Task JobsRemoveAssigned(int intEmployeeID, List<Job> lstJobs)
        {
            await ProcessPostAsync("api/job/assigned/delete", lstJobs, new Param("EmployeeID", intEmployeeID));
        }

        /// <summary>
        /// The bare list of employee IDs is the whole JSON body.
        /// </summary>
        public async Task JobsRemoveAllAssigned(List<int> lstEmployeeIDs)
        {
            await ProcessPostAsync("api/job/assigned/delete/fromEmployees", lstEmployeeIDs);
        }

        public async Task<Job> JobsGetFromBarcode(int intProcessID, string strBarcode)
        {
            return await ProcessGetAsync<Job>("api/job/jobBarcode", new Param("ProcessID", intProcessID), new Param("Barcode", strBarcode));
        }

        /// <summary>
        /// The barcode is always sent. A null limit list adds nothing, and each ID in it adds its
        /// own "LimitProcessIDs[]" pair, so the list [3, 7] gives two pairs in that order.
        /// </summary>
        public async Task<WorkOrderJobsResult> JobsGetFromWorkOrderBarcode(string strBarcode, List<int> lstLimitProcessIDs)
        {
            List<Param> apParams = new List<Param>();
            apParams.Add(new Param("Barcode", strBarcode));
            if (lstLimitProcessIDs != null)
            {
                foreach (int intProcessID in lstLimitProcessIDs)
                    apParams.Add(new Param("LimitProcessIDs[]", intProcessID));
            }
            return await ProcessGetAsync<WorkOrderJobsResult>("api/job/workOrderBarcode", apParams.ToArray());
        }

        /// <summary>
        /// Every filter is optional. With no arguments the request is a plain GET on "api/job" with
        /// no query, and each non-null argument adds one pair.
        /// </summary>
        public async Task<List<Job>> JobsGetAvailable(int? intContractID = null, int? intProcessID = null, int? intMarkID = null, int? intMarkItemID = null, int? intContractItemID = null, int? intWorkOrderID = null, int? intCuttingPlanID = null, int? intBundleID = null, int? intItemReservationID = null, int? intProductionWorkOrderProcessID = null, int? intProductionWorkOrderContractID = null, int? intPhaseID = null, List<int> lstLimitProcessIDs = null)
        {
            List<Param> apParams = new List<Param>();
            if (intContractID != null)
                apParams.Add(new Param("ContractID", intContractID.Value));
            if (intProcessID != null)
                apParams.Add(new Param("ProcessID", intProcessID.Value));
            if (intMarkID != null)
                apParams.Add(new Param("MarkID", intMarkID.Value));
            if (intMarkItemID != null)
                apParams.Add(new Param("MarkItemID", intMarkItemID.Value));
            if (intContractItemID != null)
                apParams.Add(new Param("ContractItemID", intContractItemID.Value));
            if (intWorkOrderID != null)
                apParams.Add(new Param("WorkOrderID", intWorkOrderID.Value));
            if (intCuttingPlanID != null)
                apParams.Add(new Param("CuttingPlanID", intCuttingPlanID.Value));
            if (intBundleID != null)
                apParams.Add(new Param("BundleID", intBundleID.Value));
            if (intItemReservationID != null)
                apParams.Add(new Param("ItemReservationID", intItemReservationID.Value));
            if (intProductionWorkOrderProcessID != null)
                apParams.Add(new Param("ProductionWorkOrderProcessID", intProductionWorkOrderProcessID.Value));
            if (intProductionWorkOrderContractID != null)
                apParams.Add(new Param("ProductionWorkOrderContractID", intProductionWorkOrderContractID.Value));
            if (intPhaseID != null)
                apParams.Add(new Param("PhaseID", intPhaseID.Value));
            // Each limiting process ID becomes its own "LimitProcessIDs[]" pair, in the same way
            // as in JobsGetFromWorkOrderBarcode.
            if (lstLimitProcessIDs != null)
            {
                foreach (int intLimitProcessID in lstLimitProcessIDs)
                    apParams.Add(new Param("LimitProcessIDs[]", intLimitProcessID));
            }
            return await ProcessGetAsync<List<Job>>("api/job", apParams.ToArray());
        }

        /// <summary>
        /// Search filters are sent as a JSON body through POST rather than as query values.
        /// </summary>
        public async Task<List<Job>> JobsSearch(JobSearchParams jspParams)
        {
            return await ProcessPostAsync<List<Job>>("api/job/search", jspParams);
        }

        /// <summary>
        /// PUTs the whole job list as the body, and no response body is read.
        /// </summary>
        public async Task JobsUpdateNotes(List<Job> lstJobs)
        {
            await ProcessPutAsync("api/job", lstJobs);
        }


        /// <summary>
        /// The lookups below share one pattern: a parameterless overload lists everything, an int
        /// overload filters by ContractID in the query, and a single-item form puts the ID in the
        /// path.
        /// </summary>
        public async Task<List<Contract>> LookupContracts()
        {
            return await ProcessGetAsync<List<Contract>>("api/lookups/contracts");
        }

        public async Task<Contract> LookupContract(int intContractID)
        {
            return await ProcessGetAsync<Contract>("api/lookups/contracts/" + intContractID.ToString());
        }

        public async Task<List<Process>> LookupProcesses()
        {
            return await ProcessGetAsync<List<Process>>("api/lookups/processes");
        }

        public async Task<Process> LookupProcess(int intProcessID)
        {
            return await ProcessGetAsync<Process>("api/lookups/processes/" + intProcessID.ToString());
        }

        /// <summary>
        /// IncludeInactive is always sent, as "false" by default.
        /// </summary>
        public async Task<List<Employee>> LookupEmployees(bool blnIncludeInactive = false)
        {
            return await ProcessGetAsync<List<Employee>>("api/lookups/employees", new Param("IncludeInactive", blnIncludeInactive));
        }

        public async Task<Employee> LookupEmployee(int intEmployeeID)
        {
            return await ProcessGetAsync<Employee>("api/lookups/employees/" + intEmployeeID.ToString());
        }

        public async Task<List<CostCode>> LookupCostCodes()
        {
            return await ProcessGetAsync<List<CostCode>>("api/lookups/costcodes");
        }

        public async Task<CostCode> LookupCostCode(int intCostCodeID)
        {
            return await ProcessGetAsync<CostCode>("api/lookups/costcodes/" + intCostCodeID.ToString());
        }

        public async Task<List<Bundle>> LookupBundles()
        {
            return await ProcessGetAsync<List<Bundle>>("api/lookups/bundles");
        }

        public async Task<List<Bundle>> LookupBundles(int intContractID)
        {
            return await ProcessGetAsync<List<Bundle>>("api/lookups/bundles", new Param("ContractID", intContractID));
        }

        public async Task<Bundle> LookupBundle(int intBundleID)
        {
            return await ProcessGetAsync<Bundle>("api/lookups/bundles/" + intBundleID.ToString());
        }

        public async Task<List<CuttingPlan>> LookupCuttingPlans()
        {
            return await ProcessGetAsync<List<CuttingPlan>>("api/lookups/cuttingplans");
        }

        public async Task<List<CuttingPlan>> LookupCuttingPlans(int intContractID)
        {
            return await ProcessGetAsync<List<CuttingPlan>>("api/lookups/cuttingplans", new Param("ContractID", intContractID));
        }

        public async Task<CuttingPlan> LookupCuttingPlan(int intCuttingPlanID)
        {
            return await ProcessGetAsync<CuttingPlan>("api/lookups/cuttingplans/" + intCuttingPlanID.ToString());
        }

        public async Task<List<WorkOrder>> LookupWorkOrders()
        {
            return await ProcessGetAsync<List<WorkOrder>>("api/lookups/workorders");
        }

        public async Task<List<WorkOrder>> LookupWorkOrders(int intContractID)
        {
            return await ProcessGetAsync<List<WorkOrder>>("api/lookups/workorders", new Param("ContractID", intContractID));
        }

        public async Task<WorkOrder> LookupWorkOrder(int intWorkOrderID)
        {
            return await ProcessGetAsync<WorkOrder>("api/lookups/workorders/" + intWorkOrderID.ToString());
        }

        public async Task<List<Mark>> LookupMarks()
        {
            return await ProcessGetAsync<List<Mark>>("api/lookups/marks");
        }

        public async Task<List<Mark>> LookupMarks(int intContractID)
        {
            return await ProcessGetAsync<List<Mark>>("api/lookups/marks", new Param("ContractID", intContractID));
        }

        public async Task<Mark> LookupMark(int intMarkID)
        {
            return await ProcessGetAsync<Mark>("api/lookups/marks/" + intMarkID.ToString());
        }

        public async Task<List<MarkItem>> LookupMarkItems()
        {
            return await ProcessGetAsync<List<MarkItem>>("api/lookups/markitems");
        }

        public async Task<List<MarkItem>> LookupMarkItems(int intContractID)
        {
            return await ProcessGetAsync<List<MarkItem>>("api/lookups/markitems", new Param("ContractID", intContractID));
        }

        public async Task<MarkItem> LookupMarkItem(int intMarkItemID)
        {
            return await ProcessGetAsync<MarkItem>("api/lookups/markitems/" + intMarkItemID.ToString());
        }

        public async Task<List<ShippingAgent>> LookupShippingAgents()
        {
            return await ProcessGetAsync<List<ShippingAgent>>("api/lookups/shippingagents");
        }

        public async Task<ShippingAgent> LookupShippingAgent(int intShippingAgentID)
        {
            return await ProcessGetAsync<ShippingAgent>("api/lookups/shippingagents/" + intShippingAgentID.ToString());
        }

        public async Task<List<Facility>> LookupFacilities()
        {
            return await ProcessGetAsync<List<Facility>>("api/lookups/facilities");
        }

        public async Task<Facility> LookupFacility(int intFacilityID)
        {
            return await ProcessGetAsync<Facility>("api/lookups/facilities/" + intFacilityID.ToString());
        }

        /// <summary>
        /// Both filters are optional, and the location type enum is cast to int so that its numeric
        /// value is sent.
        /// </summary>
        public async Task<List<ItemLocation>> LookupItemLocations(int? intFacilityID = null, LocationTypeEnum? lteTypeID = null)
        {
            List<Param> apParams = new List<Param>();
            if (intFacilityID != null)
                apParams.Add(new Param("FacilityID", intFacilityID.Value));
            if (lteTypeID != null)
                apParams.Add(new Param("TypeID", (int)lteTypeID.Value));
            return await ProcessGetAsync<List<ItemLocation>>("api/lookups/itemlocations", apParams.ToArray());
        }

        public async Task<ItemLocation> LookupItemLocation(int intItemLocationID)
        {
            return await ProcessGetAsync<ItemLocation>("api/lookups/itemlocations/" + intItemLocationID.ToString());
        }

        public async Task<List<Trailer>> LookupTrailers()
        {
            return await ProcessGetAsync<List<Trailer>>("api/lookups/trailers");
        }

        public async Task<Trailer> LookupTrailer(int intTrailerID)
        {
            return await ProcessGetAsync<Trailer>("api/lookups/trailers/" + intTrailerID.ToString());
        }

        public async Task<List<Phase>> LookupPhases()
        {
            return await ProcessGetAsync<List<Phase>>("api/lookups/phases");
        }

        public async Task<List<Phase>> LookupPhases(int intContractID)
        {
            return await ProcessGetAsync<List<Phase>>("api/lookups/phases", new Param("ContractID", intContractID));
        }

        public async Task<Phase> LookupPhase(int intPhaseID)
        {
            return await ProcessGetAsync<Phase>("api/lookups/phases/" + intPhaseID.ToString());
        }

        public async Task<List<Lot>> LookupLots()
        {
            return await ProcessGetAsync<List<Lot>>("api/lookups/lots");
        }

        public async Task<List<Lot>> LookupLots(int intContractID)
        {
            return await ProcessGetAsync<List<Lot>>("api/lookups/lots", new Param("ContractID", intContractID));
        }

        public async Task<Lot> LookupLot(int intLotID)
        {
            return await ProcessGetAsync<Lot>("api/lookups/lots/" + intLotID.ToString());
        }

        public async Task<List<Address>> LookupAddresses(int? intItemLocationID = null, int? intItemLocationTypeID = null)
        {
            List<Param> apParams = new List<Param>();
            if (intItemLocationID != null)
                apParams.Add(new Param("ItemLocationID", intItemLocationID.Value));
            if (intItemLocationTypeID != null)
                apParams.Add(new Param("ItemLocationTypeID", intItemLocationTypeID.Value));
            return await ProcessGetAsync<List<Address>>("api/lookups/addresses", apParams.ToArray());
        }

        public async Task<Address> LookupAddress(int intAddressID)
        {
            return await ProcessGetAsync<Address>("api/lookups/addresses/" + intAddressID.ToString());
        }

        /// <summary>
        /// Default is sent only when the caller supplies true or false, and null leaves it out.
        /// </summary>
        public async Task<List<EmployeeHourlyRate>> LookupEmployeeRates(int? intEmployeeID = null, bool? blnDefault = null)
        {
            List<Param> apParams = new List<Param>();
            if (intEmployeeID != null)
                apParams.Add(new Param("EmployeeID", intEmployeeID.Value));
            if (blnDefault != null)
                apParams.Add(new Param("Default", blnDefault.Value));
            return await ProcessGetAsync<List<EmployeeHourlyRate>>("api/lookups/employeerates", apParams.ToArray());
        }

        public async Task<EmployeeHourlyRate> LookupEmployeeRate(int intRateID)
        {
            return await ProcessGetAsync<EmployeeHourlyRate>("api/lookups/employeerates/" + intRateID.ToString());
        }

        public async Task<List<ProductionPhotosHeading>> LookupProductionPhotosHeadings()
        {
            return await ProcessGetAsync<List<ProductionPhotosHeading>>("api/lookups/productionphotosheadings");
        }

        /// <summary>
        /// The Guid goes into the path in its default hyphenated form from ToString, as do the
        /// other Guid paths below.
        /// </summary>
        public async Task<ProductionPhotosHeading> LookupProductionPhotosHeading(Guid gID)
        {
            return await ProcessGetAsync<ProductionPhotosHeading>("api/lookups/productionphotosheadings/" + gID.ToString());
        }


        /// <summary>
        /// Any subset of filters can be given. A null barcode is left out, but an empty string is
        /// sent as "Barcode=".
        /// </summary>
        public async Task<List<ItemInventorySearchResultLine>> SearchAvailableInventoryTransferItems(int? intFacilityID = null, int? intContractID = null, int? intPhaseID = null, int? intLotID = null, int? intBundleID = null, int? intItemLocationID = null, string strBarcode = null)
        {
            List<Param> apParams = new List<Param>();
            if (intFacilityID != null)
                apParams.Add(new Param("FacilityID", intFacilityID.Value));
            if (intContractID != null)
                apParams.Add(new Param("ContractID", intContractID.Value));
            if (intPhaseID != null)
                apParams.Add(new Param("PhaseID", intPhaseID.Value));
            if (intLotID != null)
                apParams.Add(new Param("LotID", intLotID.Value));
            if (intBundleID != null)
                apParams.Add(new Param("BundleID", intBundleID.Value));
            if (intItemLocationID != null)
                apParams.Add(new Param("ItemLocationID", intItemLocationID.Value));
            if (strBarcode != null)
                apParams.Add(new Param("Barcode", strBarcode));
            return await ProcessGetAsync<List<ItemInventorySearchResultLine>>("api/iteminventorytransfer/search", apParams.ToArray());
        }

        public async Task<ItemInventoryTransfer> GetItemInventoryTransfer(int intTransactionID)
        {
            return await ProcessGetAsync<ItemInventoryTransfer>("api/iteminventorytransfer/" + intTransactionID.ToString());
        }

        /// <summary>
        /// A set TransactionID selects PUT for an existing transfer, and a null one selects POST
        /// for a new one. Either way the server's copy is returned.
        /// </summary>
        public async Task<ItemInventoryTransfer> SaveItemInventoryTransfer(ItemInventoryTransfer iitTransfer)
        {
            if (iitTransfer.TransactionID != null)
                return await ProcessPutAsync<ItemInventoryTransfer>("api/iteminventorytransfer", iitTransfer);
            else
                return await ProcessPostAsync<ItemInventoryTransfer>("api/iteminventorytransfer", iitTransfer);
        }


        /// <summary>
        /// Dates go through the DateTime Param constructor, so they are sent without kind or
        /// offset. Nullable values are checked with HasValue here, which matches the != null checks
        /// elsewhere.
        /// </summary>
        public async Task<List<WorkLog>> GetWorkLogs(DateTime? dtFrom = null, DateTime? dtTo = null, int? intEmployeeID = null, bool? blnFinished = null)
        {
            List<Param> apParams = new List<Param>();
            if (dtFrom.HasValue)
                apParams.Add(new Param("From", dtFrom.Value));
            if (dtTo.HasValue)
                apParams.Add(new Param("To", dtTo.Value));
            if (intEmployeeID.HasValue)
                apParams.Add(new Param("EmployeeID", intEmployeeID.Value));
            if (blnFinished.HasValue)
                apParams.Add(new Param("Finished", blnFinished.Value));
            return await ProcessGetAsync<List<WorkLog>>("api/timesheets/worklogs", apParams.ToArray());
        }

        public async Task<WorkLog> GetWorkLog(int intWorkLogID)
        {
            return await ProcessGetAsync<WorkLog>("api/timesheets/worklogs/" + intWorkLogID.ToString());
        }

        /// <summary>
        /// A non-null ID means update with PUT, and null means create with POST. The caller
        /// receives the returned WorkLog rather than an updated wlWorkLog.
        /// </summary>
        public async Task<WorkLog> SaveWorkLog(WorkLog wlWorkLog)
        {
            if (wlWorkLog.ID != null)
                return await ProcessPutAsync<WorkLog>("api/timesheets/worklogs", wlWorkLog);
            else
                return await ProcessPostAsync<WorkLog>("api/timesheets/worklogs", wlWorkLog);
        }

        public async Task DeleteWorkLog(int intWorkLogID)
        {
            await ProcessDeleteAsync("api/timesheets/worklogs/" + intWorkLogID.ToString());
        }

        /// <summary>
        /// Always asks for Completed=false, which is how this method is limited to open deliveries.
        /// </summary>
        public async Task<List<Delivery>> GetOpenDeliveries()
        {
            return await ProcessGetAsync<List<Delivery>>("api/deliveries", new Param("Completed", false));
        }

        public async Task<Delivery> GetDelivery(Guid gID)
        {
            return await ProcessGetAsync<Delivery>("api/deliveries/" + gID.ToString());
        }

        /// <summary>
        /// Always POSTs, whether the delivery is new or existing, then copies the server reply into
        /// the caller's object with UpdateFrom. Nothing is returned.
        /// </summary>
        public async Task SaveDelivery(Delivery dDelivery)
        {
            dDelivery.UpdateFrom(await ProcessPostAsync<Delivery>("api/deliveries", dDelivery));
        }

        public async Task DeleteDelivery(Guid gDeliveryID)
        {
            await ProcessDeleteAsync("api/deliveries/" + gDeliveryID.ToString());
        }

        public async Task<List<DeliveryItem>> GetDeliveryItems(Guid gID)
        {
            return await ProcessGetAsync<List<DeliveryItem>>("api/deliveries/" + gID.ToString() + "/items");
        }

        /// <summary>
        /// POSTs one item, then copies the returned Data into diItem. The RowVersion from the
        /// envelope is returned to the caller.
        /// </summary>
        public async Task<long> SaveDeliveryItem(Guid gDeliveryID, DeliveryItem diItem)
        {
            RowVersionResponse<DeliveryItem> hrdrResponse = await ProcessPostAsync<RowVersionResponse<DeliveryItem>>("api/deliveries/" + gDeliveryID.ToString() + "/items", diItem);
            diItem.UpdateFrom(hrdrResponse.Data);
            return hrdrResponse.RowVersion;
        }

        /// <summary>
        /// POSTs the whole list to ".../items/sync" and passes the sent list and the server's list
        /// to DeliveryItem.Sync. The envelope's RowVersion is returned.
        /// </summary>
        public async Task<long> SyncDeliveryItems(Guid gDeliveryID, List<DeliveryItem> lstItems)
        {
            RowVersionResponse<List<DeliveryItem>> hrdrResponse = await ProcessPostAsync<RowVersionResponse<List<DeliveryItem>>>("api/deliveries/" + gDeliveryID.ToString() + "/items/sync", lstItems);
            DeliveryItem.Sync(lstItems, hrdrResponse.Data);
            return hrdrResponse.RowVersion;
        }

        /// <summary>
        /// Uses the generic delete, so the response body is parsed as JSON and then discarded.
        /// </summary>
        public async Task DeleteDeliveryItem(Guid gDeliveryID, Guid gDeliveryItemID)
        {
            await ProcessDeleteAsync<DeliveryItem>("api/deliveries/" + gDeliveryID.ToString() + "/items/" + gDeliveryItemID.ToString());
        }

        /// <summary>
        /// IncludeBytes is always sent, as "false" by default.
        /// </summary>
        public async Task<List<DeliveryPhoto>> GetDeliveryPhotos(Guid gDeliveryID, bool blnIncludeBytes = false)
        {
            return await ProcessGetAsync<List<DeliveryPhoto>>("api/deliveries/" + gDeliveryID.ToString() + "/photos", new Param("IncludeBytes", blnIncludeBytes));
        }

        /// <summary>
        /// Same envelope handling as SaveDeliveryItem, applied to a photo.
        /// </summary>
        public async Task<long> SaveDeliveryPhoto(Guid gDeliveryID, DeliveryPhoto diPhoto)
        {
            RowVersionResponse<DeliveryPhoto> hrdrResponse = await ProcessPostAsync<RowVersionResponse<DeliveryPhoto>>("api/deliveries/" + gDeliveryID.ToString() + "/photos", diPhoto);
            diPhoto.UpdateFrom(hrdrResponse.Data);
            return hrdrResponse.RowVersion;
        }

        /// <summary>
        /// Same as SyncDeliveryItems, with the lists passed to DeliveryPhoto.Sync.
        /// </summary>
        public async Task<long> SyncDeliveryPhotos(Guid gDeliveryID, List<DeliveryPhoto> lstPhotos)
        {
            RowVersionResponse<List<DeliveryPhoto>> hrdrResponse = await ProcessPostAsync<RowVersionResponse<List<DeliveryPhoto>>>("api/deliveries/" + gDeliveryID.ToString() + "/photos/sync", lstPhotos);
            DeliveryPhoto.Sync(lstPhotos, hrdrResponse.Data);
            return hrdrResponse.RowVersion;
        }

        public async Task DeleteDeliveryPhoto(Guid gDeliveryID, Guid gDeliveryPhotoID)
        {
            await ProcessDeleteAsync<DeliveryPhoto>("api/deliveries/" + gDeliveryID.ToString() + "/photos/" + gDeliveryPhotoID.ToString());
        }

        /// <summary>
        /// Unlike GetOpenDeliveries, no query filter is sent; the endpoint is called bare.
        /// </summary>
        public async Task<List<Loading>> GetOpenLoadings()
        {
            return await ProcessGetAsync<List<Loading>>("api/loadings");
        }

        public async Task<Loading> GetLoading(Guid gID)
        {
            return await ProcessGetAsync<Loading>("api/loadings/" + gID.ToString());
        }

        /// <summary>
        /// Same POST-then-UpdateFrom flow as SaveDelivery.
        /// </summary>
        public async Task SaveLoading(Loading lLoading)
        {
            lLoading.UpdateFrom(await ProcessPostAsync<Loading>("api/loadings", lLoading));
        }

        public async Task DeleteLoading(Guid gID)
        {
            await ProcessDeleteAsync("api/loadings/" + gID.ToString());
        }

        public async Task<List<LoadingItem>> GetLoadingItems(Guid gID)
        {
            return await ProcessGetAsync<List<LoadingItem>>("api/loadings/" + gID.ToString() + "/items");
        }

        /// <summary>
        /// Same envelope handling as SaveDeliveryItem, applied to a loading item.
        /// </summary>
        public async Task<long> SaveLoadingItem(Guid gLoadingID, LoadingItem liItem)
        {
            RowVersionResponse<LoadingItem> hrdrResponse = await ProcessPostAsync<RowVersionResponse<LoadingItem>>("api/loadings/" + gLoadingID.ToString() + "/items", liItem);
            liItem.UpdateFrom(hrdrResponse.Data);
            return hrdrResponse.RowVersion;
        }

        /// <summary>
        /// Same as SyncDeliveryItems, with the lists passed to LoadingItem.Sync.
        /// </summary>
        public async Task<long> SyncLoadingItems(Guid gLoadingID, List<LoadingItem> lstItems)
        {
            RowVersionResponse<List<LoadingItem>> hrdrResponse = await ProcessPostAsync<RowVersionResponse<List<LoadingItem>>>("api/loadings/" + gLoadingID.ToString() + "/items/sync", lstItems);
            LoadingItem.Sync(lstItems, hrdrResponse.Data);
            return hrdrResponse.RowVersion;
        }

        /// <summary>
        /// Deletes the loading item. Any response body is parsed and then discarded.
        /// </summary>
        public async Task DeleteLoadingItem(Guid gLoadingID, Guid gLoadingItemID)
        {
            await ProcessDeleteAsync<DeliveryItem>("api/loadings/" + gLoadingID.ToString() + "/items/" + gLoadingItemID.ToString());
        }

        /// <summary>
        /// PwocID and ProcessID are optional, while IncludeThumbs is always sent.
        /// </summary>
        public async Task<List<ProductionPhoto>> GetProductionPhotos(int? intPwocID = null, int? intProcessID = null, bool blnIncludeThumbs = false)
        {
            List<Param> apParams = new List<Param>();
            if (intPwocID != null)
                apParams.Add(new Param("PwocID", intPwocID.Value));
            if (intProcessID != null)
                apParams.Add(new Param("ProcessID", intProcessID.Value));
            apParams.Add(new Param("IncludeThumbs", blnIncludeThumbs));
            return await ProcessGetAsync<List<ProductionPhoto>>("api/productionphotos", apParams.ToArray());
        }

        public async Task<ProductionPhoto> GetProductionPhoto(Guid gProductionPhotoID)
        {
            return await ProcessGetAsync<ProductionPhoto>("api/productionphotos/" + gProductionPhotoID.ToString());
        }

        /// <summary>
        /// POSTs the photo and reads no reply, so the caller's object is not updated from the
        /// server.
        /// </summary>
        public async Task SaveProductionPhoto(ProductionPhoto ppProductionPhoto)
        {
            await ProcessPostAsync("api/productionphotos", ppProductionPhoto);
        }

        public async Task DeleteProductionPhoto(Guid gProductionPhotoID)
        {
            await ProcessDeleteAsync("api/productionphotos/" + gProductionPhotoID.ToString());
        }

        /// <summary>
        /// Every filter is optional. Name is left out when it is null or empty, unlike the barcode
        /// in SearchAvailableInventoryTransferItems, where an empty string is still sent.
        /// </summary>
        public async Task<List<ItemSearchResult>> ItemSearchParams(int? intHasProcessID = null, int? intProcessID = null, int? intContractID = null, int? intWorkOrderID = null, int? intPhaseID = null, int? intLotID = null, int? intBundleID = null, int? intItemLocationID = null, string strName = null, int? intLimit = null)
        {
            List<Param> apParams = new List<Param>();
            if (intHasProcessID != null)
                apParams.Add(new Param("HasProcessID", intHasProcessID.Value));
            if (intProcessID != null)
                apParams.Add(new Param("ProcessID", intProcessID.Value));
            if (intContractID != null)
                apParams.Add(new Param("ContractID", intContractID.Value));
            if (intWorkOrderID != null)
                apParams.Add(new Param("WorkOrderID", intWorkOrderID.Value));
            if (intPhaseID != null)
                apParams.Add(new Param("PhaseID", intPhaseID.Value));
            if (intLotID != null)
                apParams.Add(new Param("LotID", intLotID.Value));
            if (intBundleID != null)
                apParams.Add(new Param("BundleID", intBundleID.Value));
            if (intItemLocationID != null)
                apParams.Add(new Param("ItemLocationID", intItemLocationID.Value));
            if (!String.IsNullOrEmpty(strName))
                apParams.Add(new Param("Name", strName));
            if (intLimit != null)
                apParams.Add(new Param("Limit", intLimit.Value));
            return await ProcessGetAsync<List<ItemSearchResult>>("api/itemsearch", apParams.ToArray());
        }

        /// <summary>
        /// The barcode is always sent, and Limit only when it is given. This uses the same endpoint
        /// as ItemSearchParams.
        /// </summary>
        public async Task<List<ItemSearchResult>> ItemSearchBarcode(string strBarcode, int? intLimit = null)
        {
            List<Param> apParams = new List<Param>();
            apParams.Add(new Param("Barcode", strBarcode));
            if (intLimit != null)
                apParams.Add(new Param("Limit", intLimit.Value));
            return await ProcessGetAsync<List<ItemSearchResult>>("api/itemsearch", apParams.ToArray());
        }


        #region Request Processing
        /// <summary>
        /// Synchronous GET pipeline: build the Uri, send with the client Guid, log, check for
        /// errors, then parse. Parsing comes last so that an error body is never parsed as
        /// Tresponse.
        /// </summary>
        private Tresponse ProcessGet<Tresponse>(string strEndpoint, params Param[] apParams)
        {
            Uri uriRequest = GetUri(strEndpoint, apParams);
            WebResponse wrResponse = WebRequestor.Get(uriRequest, m_gClientGuid);
            // Logging comes before HandleErrors so that listeners still see requests that end in
            // an exception.
            WebRequestLogged?.Invoke(this, new WebRequestLoggedEventArgs("GET", uriRequest, null, wrResponse));
            HandleErrors(wrResponse);
            return JsonConvert.DeserializeObject<Tresponse>(wrResponse.ResponseString);
        }

        /// <summary>
        /// Same steps as ProcessGet, with the request awaited. The log event fires after the await,
        /// on whatever context resumes.
        /// </summary>
        private async Task<Tresponse> ProcessGetAsync<Tresponse>(string strEndpoint, params Param[] apParams)
        {
            Uri uriRequest = GetUri(strEndpoint, apParams);
            WebResponse wrResponse = await WebRequestor.GetAsync(uriRequest, m_gClientGuid);
            WebRequestLogged?.Invoke(this, new WebRequestLoggedEventArgs("GET", uriRequest, null, wrResponse));
            HandleErrors(wrResponse);
            return JsonConvert.DeserializeObject<Tresponse>(wrResponse.ResponseString);
        }

        /// <summary>
        /// Same as ProcessGet but returns ResponseBytes unparsed, for binary content such as
        /// document files.
        /// </summary>
        private byte[] ProcessGetRaw(string strEndpoint, params Param[] apParams)
        {
            Uri uriRequest = GetUri(strEndpoint, apParams);
            WebResponse wrResponse = WebRequestor.Get(uriRequest, m_gClientGuid);
            WebRequestLogged?.Invoke(this, new WebRequestLoggedEventArgs("GET", uriRequest, null, wrResponse));
            HandleErrors(wrResponse);
            return wrResponse.ResponseBytes;
        }

        private async Task<byte[]> ProcessGetRawAsync(string strEndpoint, params Param[] apParams)
        {
            Uri uriRequest = GetUri(strEndpoint, apParams);
            WebResponse wrResponse = await WebRequestor.GetAsync(uriRequest, m_gClientGuid);
            WebRequestLogged?.Invoke(this, new WebRequestLoggedEventArgs("GET", uriRequest, null, wrResponse));
            HandleErrors(wrResponse);
            return wrResponse.ResponseBytes;
        }

        /// <summary>
        /// Serializes the request object to JSON, sends it with POST, and logs the same JSON as
        /// UTF-8 bytes. No password masking is applied here.
        /// </summary>
        private void ProcessPost(string strEndpoint, object objRequest, params Param[] apParams)
        {
            string strRequest = JsonConvert.SerializeObject(objRequest);
            Uri uriRequest = GetUri(strEndpoint, apParams);
            WebResponse wrResponse = WebRequestor.Post(uriRequest, m_gClientGuid, strRequest);
            WebRequestLogged?.Invoke(this, new WebRequestLoggedEventArgs("POST", uriRequest, System.Text.Encoding.UTF8.GetBytes(strRequest), wrResponse));
            HandleErrors(wrResponse);
        }

        private async Task ProcessPostAsync(string strEndpoint, object objRequest, params Param[] apParams)
        {
            string strRequest = JsonConvert.SerializeObject(objRequest);
            Uri uriRequest = GetUri(strEndpoint, apParams);
            WebResponse wrResponse = await WebRequestor.PostAsync(uriRequest, m_gClientGuid, strRequest);
            WebRequestLogged?.Invoke(this, new WebRequestLoggedEventArgs("POST", uriRequest, System.Text.Encoding.UTF8.GetBytes(strRequest), wrResponse));
            HandleErrors(wrResponse);
        }

        /// <summary>
        /// The string is sent as-is, with no serialization, and is logged as its UTF-8 bytes.
        /// </summary>
        private void ProcessPostRaw(string strEndpoint, string strRequest, params Param[] apParams)
        {
            Uri uriRequest = GetUri(strEndpoint, apParams);
            WebResponse wrResponse = WebRequestor.Post(uriRequest, m_gClientGuid, strRequest);
            WebRequestLogged?.Invoke(this, new WebRequestLoggedEventArgs("POST", uriRequest, System.Text.Encoding.UTF8.GetBytes(strRequest), wrResponse));
            HandleErrors(wrResponse);
        }

        private async Task ProcessPostRawAsync(string strEndpoint, string strRequest, params Param[] apParams)
        {
            Uri uriRequest = GetUri(strEndpoint, apParams);
            WebResponse wrResponse = await WebRequestor.PostAsync(uriRequest, m_gClientGuid, strRequest);
            WebRequestLogged?.Invoke(this, new WebRequestLoggedEventArgs("POST", uriRequest, System.Text.Encoding.UTF8.GetBytes(strRequest), wrResponse));
            HandleErrors(wrResponse);
        }

        /// <summary>
        /// Same as ProcessPost, but the logged body goes through GetLoggableRequest so that a login
        /// password does not appear in the event. The reply is parsed as Tresponse.
        /// </summary>
        private Tresponse ProcessPost<Tresponse>(string strEndpoint, object objRequest, params Param[] apParams)
        {
            string strRequest = JsonConvert.SerializeObject(objRequest);
            Uri uriRequest = GetUri(strEndpoint, apParams);
            WebResponse wrResponse = WebRequestor.Post(uriRequest, m_gClientGuid, strRequest);
            // Only the log copy is masked, and the request that was sent kept the real password.
            WebRequestLogged?.Invoke(this, new WebRequestLoggedEventArgs("POST", uriRequest, System.Text.Encoding.UTF8.GetBytes(GetLoggableRequest(objRequest, strRequest)), wrResponse));
            HandleErrors(wrResponse);
            return JsonConvert.DeserializeObject<Tresponse>(wrResponse.ResponseString);
        }

        private async Task<Tresponse> ProcessPostAsync<Tresponse>(string strEndpoint, object objRequest, params Param[] apParams)
        {
            // A null request object becomes an empty body, and that empty string is also what gets
            // logged.
            string strRequest = (objRequest != null ? JsonConvert.SerializeObject(objRequest) : String.Empty);
            Uri uriRequest = GetUri(strEndpoint, apParams);
            WebResponse wrResponse = await WebRequestor.PostAsync(uriRequest, m_gClientGuid, strRequest);
            WebRequestLogged?.Invoke(this, new WebRequestLoggedEventArgs("POST", uriRequest, System.Text.Encoding.UTF8.GetBytes(GetLoggableRequest(objRequest, strRequest)), wrResponse));
            HandleErrors(wrResponse);
            return JsonConvert.DeserializeObject<Tresponse>(wrResponse.ResponseString);
        }

        /// <summary>
        /// Posts raw bytes, logs the same bytes, and parses the reply as JSON.
        /// </summary>
        private Tresponse ProcessPostRaw<Tresponse>(string strEndpoint, byte[] abytRequest, params Param[] apParams)
        {
            Uri uriRequest = GetUri(strEndpoint, apParams);
            WebResponse wrResponse = WebRequestor.Post(uriRequest, m_gClientGuid, abytRequest);
            WebRequestLogged?.Invoke(this, new WebRequestLoggedEventArgs("POST", uriRequest, abytRequest, wrResponse));
            HandleErrors(wrResponse);
            return JsonConvert.DeserializeObject<Tresponse>(wrResponse.ResponseString);
        }

        private async Task<Tresponse> ProcessPostRawAsync<Tresponse>(string strEndpoint, byte[] abytRequest, params Param[] apParams)
        {
            Uri uriRequest = GetUri(strEndpoint, apParams);
            WebResponse wrResponse = await WebRequestor.PostAsync(uriRequest, m_gClientGuid, abytRequest);
            WebRequestLogged?.Invoke(this, new WebRequestLoggedEventArgs("POST", uriRequest, abytRequest, wrResponse));
            HandleErrors(wrResponse);
            return JsonConvert.DeserializeObject<Tresponse>(wrResponse.ResponseString);
        }

        /// <summary>
        /// PUT counterpart of ProcessPost: the body is serialized JSON, logged unmasked, and no
        /// reply is read.
        /// </summary>
        private void ProcessPut(string strEndpoint, object objRequest, params Param[] apParams)
        {
            string strRequest = JsonConvert.SerializeObject(objRequest);
            Uri uriRequest = GetUri(strEndpoint, apParams);
            WebResponse wrResponse = WebRequestor.Put(uriRequest, m_gClientGuid, strRequest);
            WebRequestLogged?.Invoke(this, new WebRequestLoggedEventArgs("PUT", uriRequest, System.Text.Encoding.UTF8.GetBytes(strRequest), wrResponse));
            HandleErrors(wrResponse);
        }

        private async Task ProcessPutAsync(string strEndpoint, object objRequest, params Param[] apParams)
        {
            string strRequest = JsonConvert.SerializeObject(objRequest);
            Uri uriRequest = GetUri(strEndpoint, apParams);
            WebResponse wrResponse = await WebRequestor.PutAsync(uriRequest, m_gClientGuid, strRequest);
            WebRequestLogged?.Invoke(this, new WebRequestLoggedEventArgs("PUT", uriRequest, System.Text.Encoding.UTF8.GetBytes(strRequest), wrResponse));
            HandleErrors(wrResponse);
        }

        /// <summary>
        /// PUTs the raw bytes and logs the same bytes, without reading the reply.
        /// </summary>
        private void ProcessPutRaw(string strEndpoint, byte[] abytRequest, params Param[] apParams)
        {
            Uri uriRequest = GetUri(strEndpoint, apParams);
            WebResponse wrResponse = WebRequestor.Put(uriRequest, m_gClientGuid, abytRequest);
            WebRequestLogged?.Invoke(this, new WebRequestLoggedEventArgs("PUT", uriRequest, abytRequest, wrResponse));
            HandleErrors(wrResponse);
        }

        private async Task ProcessPutRawAsync(string strEndpoint, byte[] abytRequest, params Param[] apParams)
        {
            Uri uriRequest = GetUri(strEndpoint, apParams);
            WebResponse wrResponse = await WebRequestor.PutAsync(uriRequest, m_gClientGuid, abytRequest);
            WebRequestLogged?.Invoke(this, new WebRequestLoggedEventArgs("PUT", uriRequest, abytRequest, wrResponse));
            HandleErrors(wrResponse);
        }

        /// <summary>
        /// Raw-byte PUT whose JSON reply is parsed. DocumentUpdateAsync uses the async form below.
        /// </summary>
        private Tresponse ProcessPutRaw<Tresponse>(string strEndpoint, byte[] abytRequest, params Param[] apParams)
        {
            Uri uriRequest = GetUri(strEndpoint, apParams);
            WebResponse wrResponse = WebRequestor.Put(uriRequest, m_gClientGuid, abytRequest);
            WebRequestLogged?.Invoke(this, new WebRequestLoggedEventArgs("PUT", uriRequest, abytRequest, wrResponse));
            HandleErrors(wrResponse);
            return JsonConvert.DeserializeObject<Tresponse>(wrResponse.ResponseString);
        }

        private async Task<Tresponse> ProcessPutRawAsync<Tresponse>(string strEndpoint, byte[] abytRequest, params Param[] apParams)
        {
            Uri uriRequest = GetUri(strEndpoint, apParams);
            WebResponse wrResponse = await WebRequestor.PutAsync(uriRequest, m_gClientGuid, abytRequest);
            WebRequestLogged?.Invoke(this, new WebRequestLoggedEventArgs("PUT", uriRequest, abytRequest, wrResponse));
            HandleErrors(wrResponse);
            return JsonConvert.DeserializeObject<Tresponse>(wrResponse.ResponseString);
        }

        /// <summary>
        /// PUT with a JSON body and a parsed JSON reply. The async form serves the save methods
        /// that take the PUT branch.
        /// </summary>
        private Tresponse ProcessPut<Tresponse>(string strEndpoint, object objRequest, params Param[] apParams)
        {
            string strRequest = JsonConvert.SerializeObject(objRequest);
            Uri uriRequest = GetUri(strEndpoint, apParams);
            WebResponse wrResponse = WebRequestor.Put(uriRequest, m_gClientGuid, strRequest);
            WebRequestLogged?.Invoke(this, new WebRequestLoggedEventArgs("PUT", uriRequest, System.Text.Encoding.UTF8.GetBytes(strRequest), wrResponse));
            HandleErrors(wrResponse);
            return JsonConvert.DeserializeObject<Tresponse>(wrResponse.ResponseString);
        }

        private async Task<Tresponse> ProcessPutAsync<Tresponse>(string strEndpoint, object objRequest, params Param[] apParams)
        {
            string strRequest = JsonConvert.SerializeObject(objRequest);
            Uri uriRequest = GetUri(strEndpoint, apParams);
            WebResponse wrResponse = await WebRequestor.PutAsync(uriRequest, m_gClientGuid, strRequest);
            WebRequestLogged?.Invoke(this, new WebRequestLoggedEventArgs("PUT", uriRequest, System.Text.Encoding.UTF8.GetBytes(strRequest), wrResponse));
            HandleErrors(wrResponse);
            return JsonConvert.DeserializeObject<Tresponse>(wrResponse.ResponseString);
        }

        /// <summary>
        /// DELETE sends no body, so the log entry carries null for it.
        /// </summary>
        private void ProcessDelete(string strEndpoint, params Param[] apParams)
        {
            Uri uriRequest = GetUri(strEndpoint, apParams);
            WebResponse wrResponse = WebRequestor.Delete(uriRequest, m_gClientGuid);
            WebRequestLogged?.Invoke(this, new WebRequestLoggedEventArgs("DELETE", uriRequest, null, wrResponse));
            HandleErrors(wrResponse);
        }

        private async Task ProcessDeleteAsync(string strEndpoint, params Param[] apParams)
        {
            Uri uriRequest = GetUri(strEndpoint, apParams);
            WebResponse wrResponse = await WebRequestor.DeleteAsync(uriRequest, m_gClientGuid);
            WebRequestLogged?.Invoke(this, new WebRequestLoggedEventArgs("DELETE", uriRequest, null, wrResponse));
            HandleErrors(wrResponse);
        }

        /// <summary>
        /// DELETE whose reply body is parsed as Tresponse. EndShift and EndBreak use the async form
        /// to get their returned records.
        /// </summary>
        private Tresponse ProcessDelete<Tresponse>(string strEndpoint, params Param[] apParams)
        {
            Uri uriRequest = GetUri(strEndpoint, apParams);
            WebResponse wrResponse = WebRequestor.Delete(uriRequest, m_gClientGuid);
            WebRequestLogged?.Invoke(this, new WebRequestLoggedEventArgs("DELETE", uriRequest, null, wrResponse));
            HandleErrors(wrResponse);
            return JsonConvert.DeserializeObject<Tresponse>(wrResponse.ResponseString);
        }

        private async Task<Tresponse> ProcessDeleteAsync<Tresponse>(string strEndpoint, params Param[] apParams)
        {
            Uri uriRequest = GetUri(strEndpoint, apParams);
            WebResponse wrResponse = await WebRequestor.DeleteAsync(uriRequest, m_gClientGuid);
            WebRequestLogged?.Invoke(this, new WebRequestLoggedEventArgs("DELETE", uriRequest, null, wrResponse));
            HandleErrors(wrResponse);
            return JsonConvert.DeserializeObject<Tresponse>(wrResponse.ResponseString);
        }

        /// <summary>
        /// Returns the text to log for a request body. For a login request it serializes a new copy
        /// with the password replaced by asterisks; any other object, including null, gets the
        /// original JSON string unchanged.
        /// </summary>
        private string GetLoggableRequest(object objRequest, string strRequest)
        {
            AuthenticationSessionRequest asrRequest = objRequest as AuthenticationSessionRequest;
            if (asrRequest != null)
                return JsonConvert.SerializeObject(new AuthenticationSessionRequest(asrRequest.Username, "********"));
            return strRequest;
        }

        /// <summary>
        /// Joins BaseUri and the endpoint, then adds the query pairs.
        /// </summary>
        private Uri GetUri(string strEndpoint, Param[] apParams)
        {
            UriBuilder uriBuilder;
            // Relative resolution against a base without a trailing slash replaces the base's last
            // path segment. Appending "/" keeps it: for a base path /app, the endpoint api/config
            // becomes /app/api/config instead of /api/config. A base ending in "\" is used
            // unchanged.
            if (BaseUri.EndsWith("/") || BaseUri.EndsWith("\\"))
                uriBuilder = new UriBuilder(new Uri(new Uri(BaseUri), strEndpoint));
            else
                uriBuilder = new UriBuilder(new Uri(new Uri(BaseUri + "/"), strEndpoint));
            // With no parameters the query is left as built, so no empty "?" is added.
            if (apParams != null && apParams.Length > 0)
                uriBuilder.Query = String.Join("&", apParams.Select(a => HttpUtility.UrlEncode(a.Name) + "=" + HttpUtility.UrlEncode(a.Value)));
            return uriBuilder.Uri;
        }

        /// <summary>
        /// Returns without doing anything on a success status. Otherwise it always throws: it tries
        /// to read an ApiExceptionResult from the body, then picks the exception type from the
        /// status code.
        /// </summary>
        private void HandleErrors(WebResponse wrResponse)
        {
            ApiExceptionResult hrerResult = null;

            if (!wrResponse.IsSuccessStatusCode)
            {
                // A body that is not valid JSON for ApiExceptionResult is ignored, and hrerResult
                // stays null so that the generic messages below are used.
                try
                {
                    hrerResult = JsonConvert.DeserializeObject<ApiExceptionResult>(wrResponse.ResponseString);
                }
                catch
                {
                }

                // When the server supplied an error body, its text and code are passed on.
                // Otherwise ApiExceptionErrorCode.Unknown is used with a message that names the
                // HTTP status.
                switch (wrResponse.StatusCode)
                {
                    // 401 becomes WebServiceExceptionUnauthorized, with a message suggesting the
                    // credentials be checked when there is no server text.
                    case HttpStatusCode.Unauthorized:
                        if (hrerResult != null)
                            throw new WebServiceExceptionUnauthorized("Server error: " + hrerResult.ErrorText, hrerResult.ErrorText, hrerResult.Code);
                        else
                            throw new WebServiceExceptionUnauthorized("Access to the server was denied; check your username and password (HTTP response: " + wrResponse.StatusCode.ToString() + ").", ApiExceptionErrorCode.Unknown);

                    // 404 becomes WebServiceExceptionNotFound, with a message pointing at the
                    // configured address when there is no server text.
                    case HttpStatusCode.NotFound:
                        if (hrerResult != null)
                            throw new WebServiceExceptionNotFound("Server error: " + hrerResult.ErrorText, hrerResult.ErrorText, hrerResult.Code);
                        else
                            throw new WebServiceExceptionNotFound("Server was not found at the configured address; check your sync URL (HTTP response: " + wrResponse.StatusCode.ToString() + ").", ApiExceptionErrorCode.Unknown);

                    // Every other failing status, such as 500, becomes a plain
                    // WebServiceException.
                    default:
                        if (hrerResult != null)
                            throw new WebServiceException("Server error: " + hrerResult.ErrorText, hrerResult.ErrorText, hrerResult.Code);
                        else
                            throw new WebServiceException("Unknown error (HTTP response: " + wrResponse.StatusCode.ToString() + ").", ApiExceptionErrorCode.Unknown);
                }
            }
        }
        #endregion
    }
}

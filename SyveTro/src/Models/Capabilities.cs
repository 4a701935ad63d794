/*
 * Turns a list of capability names into read-only feature flags. Each flag is set once in the
 * constructor by an exact, case-sensitive match against the list.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyveTro.Models {
  public class Capabilities {

    public bool DocumentViewer { get; }
    public bool JobAssistant { get; }
    public bool Timesheets { get; }
    public bool Deliveries { get; }
    public bool ProductionPhotos { get; }
    public bool Loadings { get; }
    public bool Addresses { get; }

    /// <summary>
    /// An empty list leaves every flag false, and a name that appears twice changes nothing.
    /// </summary>
    internal Capabilities( List<string> lstCapabilities ) {
      this.DocumentViewer = lstCapabilities.Contains("DocumentViewer");
      this.JobAssistant   = lstCapabilities.Contains("JobAssistant");
      this.Timesheets     = lstCapabilities.Contains("Timesheets");
      this.Deliveries = lstCapabilities.Contains("Deliveries");
      this.ProductionPhotos = lstCapabilities.Contains("ProductionPhotos");
			// The Loadings flag is set from the name "Loading", without a trailing s.
			this.Loadings = lstCapabilities.Contains("Loading");
      this.Addresses = lstCapabilities.Contains("Addresses");
    }
  }
}

/*
 * Describes one revision of a document: its contract and optional phase with their names, plus its
 * file name, version and file size. The type, status and phase IDs may be null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace SyveTro.Models {
  public class DocumentDetails {
    public int DocumentID { get;set; }
    public int DocumentRevisionID { get; set; }
    public int? DocumentTypeID { get; set; }
    public int? DocumentStatusID { get; set; }
    public int ContractID { get; set; }
    public int? PhaseID { get; set; }
    public string ContractName { get; set; }
    public string PhaseName { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string FileName { get; set; }
    public int Version { get; set; }
    public int FileSize { get; set; }

  }
}

/*
 * Document search filter: every ID may be left null, and the type and status IDs each sit beside a
 * Use flag, with NameSearchType saying how Name is matched.
 */
using SyveTro.Enums;

namespace SyveTro.JsonModels
{
	public class DocumentSearchParams
	{
		public int? ContactID { get; set; }
		public int? PhaseID { get; set; }

		public int? DocumentKindID { get; set; }

		public bool UseDocumentTypeID { get; set; }
		public int? DocumentTypeID { get; set; }

		public bool UseDocumentStatusID { get; set; }
		public int? DocumentStatusID { get; set; }

		public string Name { get; set; }
		public NameSearchTypeEnum NameSearchType { get; set; }
	}
}

/*
 * Job search criteria made of SearchMode plus six string lists; each list is get-only and starts
 * empty, so callers fill it with Add rather than replacing it.
 */
using System.Collections.Generic;
using SyveTro.Enums;

namespace SyveTro.JsonModels
{
	public class JobSearchParams
	{
		public JobSearchMode SearchMode { get; set; }
		public List<string> Marks { get; } = new List<string>();
		public List<string> MarkItems { get; } = new List<string>();
		public List<string> Contracts { get; } = new List<string>();
		public List<string> WorkOrders { get; } = new List<string>();
		public List<string> CuttingPlans { get; } = new List<string>();
		public List<string> Bundles { get; } = new List<string>();
	}
}

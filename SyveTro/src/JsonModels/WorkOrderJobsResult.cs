/*
 * Pairs a list of jobs with the item usage mode for them.
 */
using System.Collections.Generic;
using SyveTro.Enums;
using SyveTro.Models;

namespace SyveTro.JsonModels
{
	public class WorkOrderJobsResult
	{
		public ItemUsageEnum Usage { get; set; }
		public List<Job> Jobs { get; set; }
	}
}

/*
 * Carries a set of advanced search choices as eight read-only references to database models, fixed
 * at construction.
 */
using lansavik.WorkshopAssistant.Database.Models;

namespace lansavik.WorkshopAssistant.Models
{
    public class AdvancedSearchParams
    {
        public Contract Contract { get; }
        public Process Process { get; }
        public Mark Mark { get; }
        public MarkItem MarkItem { get; }
        public WorkOrder WorkOrder { get; }
        public CuttingPlan CuttingPlan { get; }
        public Bundle Bundle { get; }
        public Phase Phase { get; }

        /// <summary>
        /// Stores each argument as given, with no null checks, so any criterion passed as null
        /// reaches callers as null.
        /// </summary>
        public AdvancedSearchParams(
            Contract cContract,
            Process pProcess,
            Mark mMark,
            MarkItem mmMarkItem,
            WorkOrder woWorkOrder,
            CuttingPlan cpCuttingPlan,
            Bundle bBundle,
            Phase pPhase)
        {
            Contract = cContract;
            Process = pProcess;
            Mark = mMark;
            MarkItem = mmMarkItem;
            WorkOrder = woWorkOrder;
            CuttingPlan = cpCuttingPlan;
            Bundle = bBundle;
            Phase = pPhase;
        }
    }
}

/*
 * Keeps a local, persisted copy of each employee with job counts, shift flags and a seven-day
 * window of recorded hours, and works out from those hours whether today's total falls short of
 * the daily target. SyncFromWebService reconciles the stored set against a list from the web
 * service: it updates rows with matching IDs, adds new ones, deletes those the service no longer
 * returns and then saves. Setters raise notifications for the read-only values that depend on
 * them. Each hours setter, like every constructor, recomputes TargetNotMet through
 * UpdateTargetMetStatus. All and None are shared sentinel instances with ID -1, named [All] and
 * [None].
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace lansavik.WorkshopAssistant.Database.Models
{
    /// <summary>
    /// Rows map to the employee table through the SQLite attributes; properties marked Ignore are
    /// computed and not stored as columns.
    /// </summary>
    public class Employee : Row
    {
        #region Members

        private int m_intID;
        private string m_strCode;
        private string m_strName;
        private int m_intCostCodeID;
        private int m_intActiveJobCount;
        private int m_intAssignedJobCount;
        private int m_intStoppedJobCount;
        private bool m_blnIsSupervisor;
        private bool m_blnHasOpenWorkLog;
        /// <summary>
        /// Start date of the seven-day hours window. Only its date part is used, and
        /// CurrentHoursDay0 holds the hours for that day.
        /// </summary>
        private DateTime m_dtFirstDay;
        /// <summary>
        /// Daily hours target; TargetNotMet compares today's hours against this value less a
        /// quarter hour.
        /// </summary>
        private decimal m_decExpectedHoursPerDay;
        /// <summary>
        /// CurrentHoursDay0 to Day6 hold the hours for FirstDay plus 0 to 6 days; GetHoursForDay
        /// picks one of them by offset.
        /// </summary>
        private decimal m_decCurrentHoursDay0;
        private decimal m_decCurrentHoursDay1;
        private decimal m_decCurrentHoursDay2;
        private decimal m_decCurrentHoursDay3;
        private decimal m_decCurrentHoursDay4;
        private decimal m_decCurrentHoursDay5;
        private decimal m_decCurrentHoursDay6;
        private bool m_blnIsOnShift;
        private bool m_blnIsOnBreak;
        /// <summary>
        /// Cached result of UpdateTargetMetStatus. It is not stored in the table and is written
        /// only through the private TargetNotMet setter.
        /// </summary>
        private bool m_blnTargetNotMet;

        #endregion Members

        #region Properties

        [SQLite.PrimaryKey]
        [SQLite.NotNull]
        public int ID
        {
            get
            {
                return this.m_intID;
            }
            set
            {
                this.SetValue(ref this.m_intID, value, nameof(this.ID), true);
            }
        }

        [SQLite.NotNull]
        public string Code
        {
            get
            {
                return this.m_strCode;
            }
            set
            {
                this.SetValue(ref this.m_strCode, value, nameof(this.Code), true);
            }
        }

        [SQLite.NotNull]
        public string Name
        {
            get
            {
                return this.m_strName;
            }
            set
            {
                this.SetValue(ref this.m_strName, value, nameof(this.Name), true);
            }
        }

        [SQLite.NotNull]
        public int CostCodeID
        {
            get
            {
                return this.m_intCostCodeID;
            }
            set
            {
                this.SetValue(ref this.m_intCostCodeID, value, nameof(this.CostCodeID), true);
            }
        }

        [SQLite.NotNull]
        public int ActiveJobCount
        {
            get
            {
                return this.m_intActiveJobCount;
            }
            set
            {
                // HasActiveJobs is derived from this count, so its notification is raised only
                // when SetValue returns true for a changed count.
                if (this.SetValue(ref this.m_intActiveJobCount, value, nameof(this.ActiveJobCount), true))
                {
                    this.NotifyPropertyChanged(nameof(this.HasActiveJobs));
                }
            }
        }

        [SQLite.NotNull]
        public int AssignedJobCount
        {
            get
            {
                return this.m_intAssignedJobCount;
            }
            set
            {
                // HasAssignedJobs is derived from this count and is notified under the same rule.
                if (this.SetValue(ref this.m_intAssignedJobCount, value, nameof(this.AssignedJobCount), true))
                {
                    this.NotifyPropertyChanged(nameof(this.HasAssignedJobs));
                }
            }
        }

        [SQLite.NotNull]
        public int StoppedJobCount
        {
            get
            {
                return this.m_intStoppedJobCount;
            }
            set
            {
                // HasStoppedJobs is derived from this count and is notified under the same rule.
                if (this.SetValue(ref this.m_intStoppedJobCount, value, nameof(this.StoppedJobCount), true))
                {
                    this.NotifyPropertyChanged(nameof(this.HasStoppedJobs));
                }
            }
        }

        [SQLite.NotNull]
        public bool IsSupervisor
        {
            get
            {
                return this.m_blnIsSupervisor;
            }
            set
            {
                this.SetValue(ref this.m_blnIsSupervisor, value, nameof(this.IsSupervisor), true);
            }
        }

        [SQLite.NotNull]
        public bool HasOpenWorkLog
        {
            get
            {
                return this.m_blnHasOpenWorkLog;
            }
            set
            {
                this.SetValue(ref this.m_blnHasOpenWorkLog, value, nameof(this.HasOpenWorkLog), true);
            }
        }

        [SQLite.NotNull]
        public DateTime FirstDay
        {
            get
            {
                return this.m_dtFirstDay;
            }
            set
            {
                this.SetValue(ref this.m_dtFirstDay, value, nameof(this.FirstDay), true);
            }
        }

        [SQLite.NotNull]
        public decimal ExpectedHoursPerDay
        {
            get
            {
                return this.m_decExpectedHoursPerDay;
            }
            set
            {
                // ExpectedHoursPerDayTimeSpan depends on this value and gets its own notification.
                // TargetNotMet is not recomputed here; it changes only when an hours value changes
                // or an instance is constructed.
                if (this.SetValue(ref this.m_decExpectedHoursPerDay, value, nameof(this.ExpectedHoursPerDay), true))
                {
                    this.NotifyPropertyChanged(nameof(this.ExpectedHoursPerDayTimeSpan));
                }
            }
        }

        [SQLite.NotNull]
        public decimal CurrentHoursDay0
        {
            get
            {
                return this.m_decCurrentHoursDay0;
            }
            set
            {
                // Any change to a day's hours recomputes TargetNotMet, since today's slot may be
                // the one that changed. The other six hours setters follow the same pattern.
                if (this.SetValue(ref this.m_decCurrentHoursDay0, value, nameof(this.CurrentHoursDay0), true))
                {
                    this.UpdateTargetMetStatus();
                }
            }
        }

        [SQLite.NotNull]
        public decimal CurrentHoursDay1
        {
            get
            {
                return this.m_decCurrentHoursDay1;
            }
            set
            {
                if (this.SetValue(ref this.m_decCurrentHoursDay1, value, nameof(this.CurrentHoursDay1), true))
                {
                    this.UpdateTargetMetStatus();
                }
            }
        }

        [SQLite.NotNull]
        public decimal CurrentHoursDay2
        {
            get
            {
                return this.m_decCurrentHoursDay2;
            }
            set
            {
                if (this.SetValue(ref this.m_decCurrentHoursDay2, value, nameof(this.CurrentHoursDay2), true))
                {
                    this.UpdateTargetMetStatus();
                }
            }
        }

        [SQLite.NotNull]
        public decimal CurrentHoursDay3
        {
            get
            {
                return this.m_decCurrentHoursDay3;
            }
            set
            {
                if (this.SetValue(ref this.m_decCurrentHoursDay3, value, nameof(this.CurrentHoursDay3), true))
                {
                    this.UpdateTargetMetStatus();
                }
            }
        }

        [SQLite.NotNull]
        public decimal CurrentHoursDay4
        {
            get
            {
                return this.m_decCurrentHoursDay4;
            }
            set
            {
                if (this.SetValue(ref this.m_decCurrentHoursDay4, value, nameof(this.CurrentHoursDay4), true))
                {
                    this.UpdateTargetMetStatus();
                }
            }
        }

        [SQLite.NotNull]
        public decimal CurrentHoursDay5
        {
            get
            {
                return this.m_decCurrentHoursDay5;
            }
            set
            {
                if (this.SetValue(ref this.m_decCurrentHoursDay5, value, nameof(this.CurrentHoursDay5), true))
                {
                    this.UpdateTargetMetStatus();
                }
            }
        }

        [SQLite.NotNull]
        public decimal CurrentHoursDay6
        {
            get
            {
                return this.m_decCurrentHoursDay6;
            }
            set
            {
                if (this.SetValue(ref this.m_decCurrentHoursDay6, value, nameof(this.CurrentHoursDay6), true))
                {
                    this.UpdateTargetMetStatus();
                }
            }
        }

        [SQLite.NotNull]
        public bool IsOnShift
        {
            get
            {
                return this.m_blnIsOnShift;
            }
            set
            {
                this.SetValue(ref this.m_blnIsOnShift, value, nameof(this.IsOnShift), true);
            }
        }

        [SQLite.NotNull]
        public bool IsOnBreak
        {
            get
            {
                return this.m_blnIsOnBreak;
            }
            set
            {
                this.SetValue(ref this.m_blnIsOnBreak, value, nameof(this.IsOnBreak), true);
            }
        }

        [SQLite.Ignore]
        public bool HasActiveJobs
        {
            get
            {
                // Computed from the count. Zero or negative counts give false.
                return this.m_intActiveJobCount > 0;
            }
        }

        [SQLite.Ignore]
        public bool HasAssignedJobs
        {
            get
            {
                return this.m_intAssignedJobCount > 0;
            }
        }

        [SQLite.Ignore]
        public bool HasStoppedJobs
        {
            get
            {
                return this.m_intStoppedJobCount > 0;
            }
        }

        [SQLite.Ignore]
        public bool TargetNotMet
        {
            get
            {
                return this.m_blnTargetNotMet;
            }
            // Private so that only UpdateTargetMetStatus decides the value.
            private set
            {
                this.SetValue(ref this.m_blnTargetNotMet, value, nameof(this.TargetNotMet), false);
            }
        }

        [SQLite.Ignore]
        public TimeSpan ExpectedHoursPerDayTimeSpan
        {
            get
            {
                // Decimal hours become a TimeSpan through double; for example, 7.5 gives 7 hours
                // 30 minutes.
                return TimeSpan.FromHours((double)this.m_decExpectedHoursPerDay);
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// With FirstDay left at its default, today lies far outside the 0 to 6 offset range, so
        /// hours read as 0 and TargetNotMet starts false.
        /// </summary>
        public Employee()
            : base()
        {
            this.UpdateTargetMetStatus();
        }

        /// <summary>
        /// Leaves FirstDay, the hours slots and the shift flags at their defaults, so TargetNotMet
        /// comes out false. Fields are assigned directly, so no notifications are raised.
        /// </summary>
        public Employee(int intID, string strCode, string strName, int intCostCodeID, int intActiveJobCount, int intAssignedJobCount, int intStoppedJobCount, bool blnIsSupervisor, bool blnHasOpenWorkLogs)
            : base()
        {
            this.m_intID = intID;
            this.m_strCode = strCode;
            this.m_strName = strName;
            this.m_intCostCodeID = intCostCodeID;
            this.m_intActiveJobCount = intActiveJobCount;
            this.m_intAssignedJobCount = intAssignedJobCount;
            this.m_intStoppedJobCount = intStoppedJobCount;
            this.m_blnIsSupervisor = blnIsSupervisor;
            this.m_blnHasOpenWorkLog = blnHasOpenWorkLogs;
            this.UpdateTargetMetStatus();
        }

        /// <summary>
        /// Copies every stored field from the service model straight into the fields, bypassing
        /// setters and notifications. It computes TargetNotMet only once all of its inputs are in
        /// place.
        /// </summary>
        public Employee(SyveTro.Models.Employee eEmployee)
            : base()
        {
            this.m_intID = eEmployee.ID;
            this.m_strCode = eEmployee.Code;
            this.m_strName = eEmployee.Name;
            this.m_intCostCodeID = eEmployee.CostCodeID;
            this.m_intActiveJobCount = eEmployee.ActiveJobCount;
            this.m_intAssignedJobCount = eEmployee.AssignedJobCount;
            this.m_intStoppedJobCount = eEmployee.StoppedJobCount;
            this.m_blnIsSupervisor = eEmployee.IsSupervisor;
            this.m_blnHasOpenWorkLog = eEmployee.HasOpenWorkLog;
            this.m_dtFirstDay = eEmployee.FirstDay;
            this.m_decExpectedHoursPerDay = eEmployee.ExpectedHoursPerDay;
            this.m_decCurrentHoursDay0 = eEmployee.CurrentHoursDay0;
            this.m_decCurrentHoursDay1 = eEmployee.CurrentHoursDay1;
            this.m_decCurrentHoursDay2 = eEmployee.CurrentHoursDay2;
            this.m_decCurrentHoursDay3 = eEmployee.CurrentHoursDay3;
            this.m_decCurrentHoursDay4 = eEmployee.CurrentHoursDay4;
            this.m_decCurrentHoursDay5 = eEmployee.CurrentHoursDay5;
            this.m_decCurrentHoursDay6 = eEmployee.CurrentHoursDay6;
            this.m_blnIsOnShift = eEmployee.IsOnShift;
            this.m_blnIsOnBreak = eEmployee.IsOnBreak;
            this.UpdateTargetMetStatus();
        }

        #endregion Constructors

        #region Staff

        /// <summary>
        /// Maps a calendar day to one of the seven hour slots by its whole-day offset from
        /// FirstDay, ignoring the time of day on both sides. Example: FirstDay on the 10th and
        /// dtDay on the 12th at 15:00 gives offset 2 and returns CurrentHoursDay2. Days before
        /// FirstDay (negative offsets) or 7 or more days after it return 0.
        /// </summary>
        public decimal GetHoursForDay(DateTime dtDay)
        {
            // Both dates are truncated to midnight, so TotalDays is already whole and Floor only
            // feeds the int cast.
            switch((int)Math.Floor((dtDay.Date - this.m_dtFirstDay.Date).TotalDays))
            {
                case 0:
                    return this.m_decCurrentHoursDay0;
                case 1:
                    return this.m_decCurrentHoursDay1;
                case 2:
                    return this.m_decCurrentHoursDay2;
                case 3:
                    return this.m_decCurrentHoursDay3;
                case 4:
                    return this.m_decCurrentHoursDay4;
                case 5:
                    return this.m_decCurrentHoursDay5;
                case 6:
                    return this.m_decCurrentHoursDay6;
                default:
                    return 0M;
            }
        }

        private void UpdateTargetMetStatus()
        {
            // Reads the local current date at the moment of the call, so the stored flag reflects
            // the day of the last recalculation.
            decimal decHoursToday = this.GetHoursForDay(DateTime.Now);

            // True only when some hours are recorded today but the total is more than a quarter
            // hour short of the target. With 8 expected: 7.5 gives true because 7.5 < 7.75, 7.8
            // gives false, and 0 gives false because of the first test.
            this.TargetNotMet = decHoursToday > 0M && decHoursToday < this.m_decExpectedHoursPerDay - 0.25M;
        }

        /// <summary>
        /// Works in three passes: it indexes both sides by ID, updates or adds each incoming
        /// employee, then marks local rows whose ID is absent from the incoming list, deletes them
        /// and saves. An empty source list therefore deletes every local employee. Duplicate IDs on
        /// either side make Dictionary.Add throw an ArgumentException before any row is changed.
        /// </summary>
        public static void SyncFromWebService(List<SyveTro.Models.Employee> lstSource)
        {
            Dictionary<int, Employee> dicFound = new Dictionary<int, Employee>();
            Dictionary<int, SyveTro.Models.Employee> dicIncoming = new Dictionary<int, SyveTro.Models.Employee>();
            List<Employee> lstRemove = new List<Employee>();
            Employee emnThis;

            foreach (Employee emnLocal in Database.Employees)
            {
                dicFound.Add(emnLocal.ID, emnLocal);
            }

            foreach (SyveTro.Models.Employee eThis in lstSource)
            {
                dicIncoming.Add(eThis.ID, eThis);
            }

            // Updates go through the setters so that notifications and recalculations fire for
            // values that actually changed.
            foreach (SyveTro.Models.Employee eThis in lstSource)
            {
                if (dicFound.ContainsKey(eThis.ID))
                {
                    emnThis = dicFound[eThis.ID];

                    emnThis.Code = eThis.Code;
                    emnThis.Name = eThis.Name;
                    emnThis.CostCodeID = eThis.CostCodeID;
                    emnThis.ActiveJobCount = eThis.ActiveJobCount;
                    emnThis.AssignedJobCount = eThis.AssignedJobCount;
                    emnThis.StoppedJobCount = eThis.StoppedJobCount;
                    emnThis.IsSupervisor = eThis.IsSupervisor;
                    emnThis.HasOpenWorkLog = eThis.HasOpenWorkLog;
                    emnThis.IsOnShift = eThis.IsOnShift;
                    emnThis.IsOnBreak = eThis.IsOnBreak;
                    // FirstDay and ExpectedHoursPerDay are assigned before the hour slots, so a
                    // recalculation triggered by a changed hours value already sees the new window
                    // and target.
                    emnThis.FirstDay = eThis.FirstDay;
                    emnThis.ExpectedHoursPerDay = eThis.ExpectedHoursPerDay;
                    emnThis.CurrentHoursDay0 = eThis.CurrentHoursDay0;
                    emnThis.CurrentHoursDay1 = eThis.CurrentHoursDay1;
                    emnThis.CurrentHoursDay2 = eThis.CurrentHoursDay2;
                    emnThis.CurrentHoursDay3 = eThis.CurrentHoursDay3;
                    emnThis.CurrentHoursDay4 = eThis.CurrentHoursDay4;
                    emnThis.CurrentHoursDay5 = eThis.CurrentHoursDay5;
                    emnThis.CurrentHoursDay6 = eThis.CurrentHoursDay6;
                }
                else
                {
                    // New rows are built through the copying constructor, which also computes
                    // their TargetNotMet.
                    emnThis = new Employee(eThis);
                    Database.Employees.Add(emnThis);
                    dicFound.Add(emnThis.ID, emnThis);
                }
            }

            // Runs after the additions, so newly added rows are checked too; they are in
            // dicIncoming and are kept.
            foreach (Employee emnLocal in Database.Employees)
            {
                if (!dicIncoming.ContainsKey(emnLocal.ID))
                {
                    // Rows are collected here and removed after the loop, so the collection is not
                    // changed while it is being enumerated.
                    lstRemove.Add(emnLocal);
                }
            }

            Database.Employees.RemoveAll(lstRemove);
            Database.Employees.Save();
        }

        public static Employee GetByID(int intEmployeeID)
        {
            // Linear scan of the stored employees; returns null when no ID matches.
            return Database.Employees.Cast<Employee>().Where(eEmployee => eEmployee.ID == intEmployeeID).FirstOrDefault();
        }

        /// <summary>
        /// One shared [All] instance, created once. It has ID -1 like None, so tell the two apart
        /// by reference or type rather than by ID.
        /// </summary>
        public static EmployeeAll All { get; } = new EmployeeAll();

        /// <summary>
        /// Sentinel subclass. The nine-argument constructor gives it ID and CostCodeID -1, an empty
        /// Code and zero job counts.
        /// </summary>
        public class EmployeeAll : Employee
        {
            public EmployeeAll()
                : base(-1, String.Empty, "[All]", -1, 0, 0, 0, false, false)
            {
            } // Constructor
        } // Class Employee.EmployeeAll

        /// <summary>
        /// One shared [None] instance, built the same way as All.
        /// </summary>
        public static EmployeeNone None { get; } = new EmployeeNone();

        public class EmployeeNone : Employee
        {
            public EmployeeNone()
                : base(-1, String.Empty, "[None]", -1, 0, 0, 0, false, false)
            {
            } // Constructor
        } // Class Employee.EmployeeNone

        #endregion Staff
    }
}

/*
 * Provides row objects for a list of work logs grouped by date: a header row carrying a date and a
 * total time, and a body row that wraps one WorkLog. The shared base class holds the
 * PropertyChanged event and a SetValue helper that raises it only on real changes. A body row
 * subscribes to its WorkLog's notifications and re-raises those for its own pass-through
 * properties. It also raises HoursDisplay whenever the duration may have changed.
 */
using System;
using System.Timers;
using System.ComponentModel;
using SyveTro.Enums;

namespace lansavik.WorkshopAssistant.Database.Models
{
    public class GroupedWorkLog : INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string strPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strPropertyName));
        }

        /// <summary>
        /// Compares with object.Equals, so two nulls count as equal and boxed value types compare
        /// by value. Returns true only when the stored value was replaced and the event was raised.
        /// </summary>
        protected bool SetValue<T>(ref T tStore, T tNewVal, string strPropertyName)
        {
            if (!object.Equals(tStore, tNewVal))
            {
                tStore = tNewVal;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strPropertyName));

                return true;
            }

            return false;
        }

        #endregion Events

        #region Constructors

        public GroupedWorkLog()
        {
        }

        #endregion Constructors

    } // Class GroupedWorkLog

    public class GroupedWorkLogBody : GroupedWorkLog
    {
        #region Properties

        /// <summary>
        /// Set once in the constructor; every other property reads through it.
        /// </summary>
        public WorkLog WorkLog { get; }

        public DateTime StartDateTime
        {
            get
            {
                return this.WorkLog.StartDateTime;
            }
        }

        public int RateID
        {
            get
            {
                return this.WorkLog.RateID;
            }
        }

        public int ContractID
        {
            get
            {
                return this.WorkLog.ContractID;
            }
        }

        public int ProcessID
        {
            get
            {
                return this.WorkLog.ProcessID;
            }
        }

        public TimeSpan Hours
        {
            get
            {
                return this.WorkLog.Hours;
            }
        }

        /// <summary>
        /// Computed from the start and finish times rather than from Hours. Two hours five minutes
        /// gives "2:05", and one day two hours five minutes gives "1:02:05", so the day part
        /// appears only for spans of a day or more. A log with no finish time shows "-:--".
        /// </summary>
        public string HoursDisplay
        {
            get
            {
                TimeSpan tsHours;

                if (this.WorkLog.FinishDateTime.HasValue)
                {
                    tsHours = (TimeSpan)(this.WorkLog.FinishDateTime - this.WorkLog.StartDateTime);

                    if (tsHours.Days > 0)
                    {
                        return tsHours.ToString(@"d\:hh\:mm");
                    }
                    else
                    {
                        return tsHours.ToString(@"h\:mm");
                    }
                }
                else
                {
                    return "-:--";
                }
            }
        }

        #endregion Properties

        #region Constructors

        public GroupedWorkLogBody(WorkLog wlWorkLog)
            : base()
        {
            this.WorkLog = wlWorkLog;
            // From here on the wrapped log's property changes are relayed as this row's own
            // notifications.
            this.WorkLog.PropertyChanged += OnTimesheetPropertyChanged;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Matching works only because this class's property names equal those of WorkLog, since
        /// nameof yields plain names; renaming one here silently stops its relay. Any other
        /// property name is ignored.
        /// </summary>
        private void OnTimesheetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(this.StartDateTime):
                    this.NotifyPropertyChanged(nameof(this.StartDateTime));

                    // A new start time changes the duration only once a finish time exists; an
                    // open log still shows "-:--".
                    if (this.WorkLog.FinishDateTime.HasValue)
                    {
                        this.NotifyPropertyChanged(nameof(this.Hours));
                        this.NotifyPropertyChanged(nameof(this.HoursDisplay));
                    }
                    break;
                // This class has no FinishDateTime property, so the name is taken from WorkLog. A
                // finish change alters both Hours and HoursDisplay.
                case nameof(this.WorkLog.FinishDateTime):
                    this.NotifyPropertyChanged(nameof(this.Hours));
                    this.NotifyPropertyChanged(nameof(this.HoursDisplay));
                    break;
                case nameof(this.Hours):
                    this.NotifyPropertyChanged(nameof(this.Hours));
                    this.NotifyPropertyChanged(nameof(this.HoursDisplay));
                    break;
                case nameof(this.RateID):
                case nameof(this.ContractID):
                case nameof(this.ProcessID):
                    this.NotifyPropertyChanged(e.PropertyName);
                    break;
            }
        }

        #endregion Methods

    } // Class GroupedWorkLogBody

    public class GroupedWorkLogHeader : GroupedWorkLog
    {
        #region Members

        private DateTime m_dtDate;
        private TimeSpan m_tsTotalTime;

        #endregion Members

        #region Properties

        public DateTime Date
        {
            get
            {
                return this.m_dtDate;
            }
            set
            {
                this.SetValue(ref this.m_dtDate, value, nameof(this.Date));
            }
        }

        /// <summary>
        /// Set from outside; nothing in this class sums the body rows.
        /// </summary>
        public TimeSpan TotalTime
        {
            get
            {
                return this.m_tsTotalTime;
            }
            set
            {
                this.SetValue(ref this.m_tsTotalTime, value, nameof(this.TotalTime));
            }
        }

        #endregion Properties

        #region Constructors

        public GroupedWorkLogHeader(DateTime dtDate)
            : base()
        {
            // Assigned to the field directly, so no notification is raised during construction.
            this.m_dtDate = dtDate;
        }

        #endregion Constructors

    } // Class GroupedWorkLogHeader

} // Namespace lansavik.WorkshopAssistant.Database.Models

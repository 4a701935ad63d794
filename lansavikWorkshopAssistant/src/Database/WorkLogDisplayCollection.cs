/*
 * Keeps work logs as a flat, display-ready list sorted by start time, with a GroupedWorkLogHeader
 * before each day's GroupedWorkLogBody rows and the header's TotalTime holding the sum of those
 * bodies' Hours. AddWorkLog and RemoveWorkLog keep this layout by inserting or removing single
 * rows, and every added log is subscribed to, so changing its StartDateTime or Hours regroups or
 * re-totals the list. The code relies on that layout already holding: days ascending, each header
 * followed only by bodies of that day in time order.
 */
using lansavik.WorkshopAssistant.Database.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace lansavik.WorkshopAssistant.Database
{
    public class WorkLogDisplayCollection : System.Collections.ObjectModel.ObservableCollection<GroupedWorkLog>
    {
        /// <summary>
        /// Finds the insertion point in one pass; wlhCurrent tracks the last header dated on or
        /// before the log's day. Example: for [Mon, 09:00, Wed, 08:00], adding Tue 10:00 passes
        /// Mon, stops at Wed and, as Mon is earlier than Tue, inserts a Tue header at index 2 and
        /// the body at 3. Each branch subscribes to the log before returning.
        /// </summary>
        public GroupedWorkLogBody AddWorkLog(WorkLog wlWorkLog)
        {
            GroupedWorkLog wlItm;
            GroupedWorkLogHeader wlhCurrent = null;
            GroupedWorkLogBody wlbNew = new GroupedWorkLogBody(wlWorkLog);

            for (int i = 0; i < Count; i++)
            {
                wlItm = this[i];
                if (wlItm is GroupedWorkLogHeader wlhHeader)
                {
                    // A header of a later day ends the scan: the log belongs somewhere before it.
                    if (wlhHeader.Date > wlWorkLog.StartDateTime.Date)
                    {
                        // Need to insert the date header at the previous spot in memory...
                        if (i == 0)
                        {
                            // The list starts with a later day, so the log needs its own header at
                            // the very front.
                            Insert(i, new GroupedWorkLogHeader(wlWorkLog.StartDateTime.Date) { TotalTime = wlbNew.Hours });
                            Insert(i + 1, wlbNew);
                            wlWorkLog.PropertyChanged += OnWorkLogChanged;
                            return wlbNew;
                        }
                        else if (wlhCurrent.Date < wlWorkLog.StartDateTime.Date)
                        {
                            // The last header passed is an earlier day, so the log's day has no
                            // header yet.
                            Insert(i, new GroupedWorkLogHeader(wlWorkLog.StartDateTime.Date) { TotalTime = wlbNew.Hours });
                            Insert(i + 1, wlbNew);
                            wlWorkLog.PropertyChanged += OnWorkLogChanged;
                            return wlbNew;
                        }
                        else
                        {
                            // The last header passed is the log's own day; the body goes at the
                            // end of that day and its hours join the total.
                            Insert(i, wlbNew);
                            wlWorkLog.PropertyChanged += OnWorkLogChanged;
                            wlhCurrent.TotalTime += wlbNew.Hours;
                            return wlbNew;
                        }
                    }
                    else
                    {
                        wlhCurrent = wlhHeader;
                        continue;
                    }
                }
                else if (wlItm is GroupedWorkLogBody wlbBody && wlbBody.StartDateTime > wlWorkLog.StartDateTime)
                {
                    // Later days end the scan before their bodies are reached, so with the list in
                    // order this body is in the log's own day and the log goes before it.
                    Insert(i, wlbNew);
                    wlWorkLog.PropertyChanged += OnWorkLogChanged;
                    wlhCurrent.TotalTime += wlbNew.Hours;
                    return wlbNew;
                }
            }
            // Nothing later was found, so the log goes at the end, under a new header unless the
            // last header is its own day.
            if (wlhCurrent == null || wlhCurrent.Date < wlWorkLog.StartDateTime.Date)
            {
                wlhCurrent = new GroupedWorkLogHeader(wlWorkLog.StartDateTime.Date);
                Add(wlhCurrent);
            }
            Add(wlbNew);
            wlWorkLog.PropertyChanged += OnWorkLogChanged;
            wlhCurrent.TotalTime += wlbNew.Hours;
            return wlbNew;
        }

        /// <summary>
        /// Matches the body by WorkLog.ID, so the passed instance need not be the one added. While
        /// scanning it sums the Hours of the other bodies of the current day, resets at each header
        /// up to the log's day and stops at the first later day. A found body is removed and its
        /// header either removed when no other body remains or set to the remaining total, e.g. a
        /// day of 2h (removed) and 3h is left at 3h. An unmatched log changes nothing.
        /// </summary>
        public void RemoveWorkLog(WorkLog wlWorkLog)
        {
            GroupedWorkLog wlItm;
            GroupedWorkLogHeader wlhCurrent = null;
            GroupedWorkLogBody wlbBody;
            GroupedWorkLogHeader wlhHeaderToRemove = null;
            GroupedWorkLogBody wlbToRemove = null;
            bool blnRemain = false;
            TimeSpan tsTotal = TimeSpan.Zero;
            for (int i = 0; i < Count; i++)
            {
                wlItm = this[i];
                if (wlItm is GroupedWorkLogHeader wlhTest)
                {
                    wlhCurrent = wlhTest;
                    if (wlhCurrent.Date > wlWorkLog.StartDateTime.Date)
                    {
                        // Since the ordering is by ascending date, we have passed the point at which the work log would exist
                        break;
                    }
                    else
                    {
                        // A new day starts, so counts from the previous day no longer apply.
                        blnRemain = false;
                        tsTotal = TimeSpan.Zero;
                    }
                }
                else if (wlItm is GroupedWorkLogBody wlbCurrent)
                {
                    wlbBody = wlbCurrent;
                    if (object.Equals(wlbBody.WorkLog.ID, wlWorkLog.ID))
                    {
                        wlhHeaderToRemove = wlhCurrent;
                        wlbToRemove = wlbBody;
                    }
                    else
                    {
                        blnRemain = true;
                        tsTotal += wlbBody.Hours;
                    }
                }
            }
            if (wlhHeaderToRemove != null && wlbToRemove != null)
            {
                // Remove our listener
                wlWorkLog.PropertyChanged -= OnWorkLogChanged;
                Remove(wlbToRemove);
                if (!blnRemain)
                {
                    Remove(wlhHeaderToRemove);
                }
                else
                {
                    wlhHeaderToRemove.TotalTime = tsTotal;
                }
            }
        }

        /// <summary>
        /// Recomputes every header's TotalTime in one pass and removes headers that have no bodies.
        /// A header's total is only known once the next header or the end of the list is reached.
        /// Removal waits until after the loop so the indices used by the scan stay valid.
        /// </summary>
        private void UpdateTimesheetHeaders()
        {
            GroupedWorkLog wlItm;
            GroupedWorkLogHeader wlhCurrent = null;
            GroupedWorkLogBody wlbBody;
            TimeSpan tsTotal = TimeSpan.Zero;
            int intRecordCount = 0;
            List<GroupedWorkLog> lstToRemove = new List<GroupedWorkLog>();

            for (int i = 0; i < Count; i++)
            {
                wlItm = this[i];
                if (wlItm is GroupedWorkLogHeader)
                {
                    if (wlhCurrent != null)
                    {
                        if (intRecordCount == 0)
                        {
                            lstToRemove.Add(wlhCurrent);
                        }
                        else
                        {
                            wlhCurrent.TotalTime = tsTotal;
                        }
                    }
                    wlhCurrent = (GroupedWorkLogHeader)wlItm;
                    tsTotal = TimeSpan.Zero;
                    intRecordCount = 0;
                }
                else if (wlItm is GroupedWorkLogBody wlbTest)
                {
                    wlbBody = wlbTest;
                    tsTotal += wlbBody.Hours;
                    intRecordCount += 1;
                }
            }
            // The last header has no following header to close its total.
            if (wlhCurrent != null)
            {
                if (intRecordCount == 0)
                {
                    lstToRemove.Add(wlhCurrent);
                }
                else
                {
                    wlhCurrent.TotalTime = tsTotal;
                }
            }

            foreach (GroupedWorkLog wlToRemove in lstToRemove)
            {
                Remove(wlToRemove);
            }
        }

        /// <summary>
        /// A start time change moves the log's row to its new day position, creating a header when
        /// the day has none and removing the old header when it empties. Day totals are then
        /// recomputed.
        /// </summary>
        private void OnWorkLogChanged(object sender, PropertyChangedEventArgs e)
        {
            // The first pass finds the changed body by reference, its index intCurrent and the
            // header it currently sits under, wlhHeader.
            WorkLog wlChanged = sender as WorkLog;
            GroupedWorkLog wlItm = null;
            if (wlChanged != null && e.PropertyName == nameof(WorkLog.StartDateTime))
            {
                // Invoked if the start date and time was changed.
                GroupedWorkLogHeader wlhCurrent = null, wlhHeader = null;
                GroupedWorkLogBody wlbArriving = null;
                int intCurrent = -1;
                for (int i = 0; i < Count; i++)
                {
                    wlItm = this[i];
                    if (wlItm is GroupedWorkLogHeader wlhTest)
                    {
                        wlhCurrent = wlhTest;
                        continue;
                    }
                    if (wlItm is GroupedWorkLogBody wlbTest && ReferenceEquals(wlbTest.WorkLog, sender))
                    {
                        // Here is the spot that might be changing...
                        wlhHeader = wlhCurrent;
                        wlbArriving = wlbTest;
                        intCurrent = i;
                        break;
                    }
                }
                if (wlbArriving != null)
                {
                    GroupedWorkLogHeader wlhToUpdate = null;
                    // The second pass finds intNew, the index the body should sit before: the
                    // first header of a later day, the first other body with a later start, or
                    // Count. wlhToUpdate is the existing header of the new day that the body will
                    // end up under, or null when that day has none.
                    int intNew = Count;
                    GroupedWorkLogHeader wlhPrevious = null, wlhOld = null;
                    for (int i = 0; i < Count; i++)
                    {
                        wlItm = this[i];
                        if (wlItm is GroupedWorkLogHeader wlhTest)
                        {
                            wlhOld = wlhPrevious;
                            wlhPrevious = wlhTest;
                            if (wlhTest.Date <= wlChanged.StartDateTime.Date)
                            {
                                continue;
                            }
                            else
                            {
                                // wlhOld is the header just before this later-day header, so the
                                // last day at or before the new date.
                                if (wlhOld != null && wlhOld.Date == wlChanged.StartDateTime.Date)
                                {
                                    wlhToUpdate = wlhOld;
                                }
                                else
                                {
                                    wlhToUpdate = null;
                                }
                                intNew = i;
                                break;
                            }
                        }
                        else if (wlItm is GroupedWorkLogBody wlbCheck)
                        {
                            if (!ReferenceEquals(wlbCheck, wlbArriving) && wlbCheck.WorkLog.StartDateTime > wlChanged.StartDateTime)
                            {
                                if (wlhPrevious != null && wlhPrevious.Date == wlChanged.StartDateTime.Date)
                                {
                                    wlhToUpdate = wlhPrevious;
                                }
                                else
                                {
                                    wlhToUpdate = null;
                                }
                                intNew = i;
                                break;
                            }
                        }
                    }
                    // Reached the end of the list: the last header serves if it is the new day.
                    if (intNew == Count && wlhPrevious != null && wlhPrevious.Date == wlChanged.StartDateTime.Date)
                    {
                        wlhToUpdate = wlhPrevious;
                    }
                    // Move removes then inserts, so when moving forward the target drops by one.
                    // Example: [Mon, A 09:00, B 11:00, Tue, C 08:00] with A changed to Tue 10:00
                    // gives intCurrent 1, intNew 5 and wlhToUpdate Tue, so A moves to index 4,
                    // after C. A new header inserted at the same index lands just before the moved
                    // body.
                    if (wlhToUpdate == null)
                    {
                        // We need to insert or add a new date header
                        if (intNew > intCurrent)
                        {
                            // Insert it on the line prior to where it would exist, when all items are moved into place
                            Move(intCurrent, intNew - 1);
                            // This starting total is replaced when UpdateTimesheetHeaders runs
                            // below.
                            Insert(intNew - 1, new GroupedWorkLogHeader(wlChanged.StartDateTime.Date) { TotalTime = wlChanged.Hours });
                        }
                        else if (intNew < intCurrent)
                        {
                            // Insert it on the current line, when all items are moved into place.
                            Move(intCurrent, intNew);
                            Insert(intNew, new GroupedWorkLogHeader(wlChanged.StartDateTime.Date) { TotalTime = wlChanged.Hours });
                        }
                    }
                    else
                    {
                        if (intNew > intCurrent)
                        {
                            // Insert it on the line prior to where it would exist, when all items are moved into place
                            Move(intCurrent, intNew - 1);
                        }
                        else if (intNew < intCurrent)
                        {
                            // Insert it on the current line, when all items are moved into place.
                            Move(intCurrent, intNew);
                        }
                    }
                    // Counts the bodies still between the old header and the next header.
                    int intCheck = 0;
                    bool blnFound = false;

                    for (int i = 0; i < Count; i++)
                    {
                        wlItm = this[i];
                        if (wlItm is GroupedWorkLogHeader wlhTest)
                        {
                            if (ReferenceEquals(wlhTest, wlhHeader))
                            {
                                blnFound = true;
                                continue;
                            }
                            else if (blnFound)
                            {
                                break;
                            }
                        }
                        else if (wlItm is GroupedWorkLogBody && blnFound)
                        {
                            intCheck += 1;
                        }
                    }
                    // The old day has no bodies left, so its header goes.
                    if (intCheck == 0)
                    {
                        // Our header must be removed
                        Remove(wlhHeader);
                    }
                    // Totals of both the old and the new day change, so all headers are
                    // recomputed.
                    UpdateTimesheetHeaders();
                }
            }
            else if (wlChanged != null && e.PropertyName == nameof(WorkLog.Hours))
            {
                // Invoked for the hours of a work log.
                UpdateTimesheetHeaders();
            }
        }
    }
}

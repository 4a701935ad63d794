using lansavik.WorkshopAssistant.Database.Models;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Controls
{
    /// <summary>
    /// A control which allows the user to select items from a list
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemSelector2 : ContentView
    {
        #region Class Properties & Constants
        //========================================================
        // This constant value serves the purpose of helping to
        // eliminate accidental double taps.
        //========================================================
        private const double SELECTION_GUARD_TIME = 0.1; // Units in seconds

        private ObservableCollection<Job>? m_ocItemsSource;
        private ObservableCollection<Job>? m_ocSelectedItems;
        private int m_intCurrentPage;
        private int m_intNumPages;

        //=========================
        // Property implementations
        //=========================
        private static void OnItemsSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // To avoid exceptions, test the types
            if (bindable is ItemSelector2 iControl)
            {
                // Test the type too. Yes, this is the the C#8 way. 
                if (newValue is ObservableCollection<Job> ocData)
                {
                    // Values that are not ObservableCollection<Job>, including null, are ignored
                    // and the previous collection stays hooked.
                    iControl.SetItemsSourceCollection(ocData);
                }
            }
        }

        private static void OnSelectedItemsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // To avoid exceptions, test the types
            if (bindable is ItemSelector2 iControl)
            {
                // Test the type too. Yes, this is the the C#8 way. 
                if (newValue is ObservableCollection<Job> ocData)
                {
                    iControl.SetSelectedItemsCollection(ocData);
                }
            }
        }

        private static void OnItemsPerPagePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // To avoid exceptions, test the types
            if (bindable is ItemSelector2 iControl)
            {
                // Test the type too. Yes, this is the the C#8 way. 
                if (newValue is int intData)
                {
                    // The new size takes effect at once by repaging the existing left items,
                    // without reloading from the source.
                    iControl.m_intItemsPerPage = intData;
                    iControl.RedistributeItems();
                }
            }
        }

        private static void OnMultiSelectPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // To avoid exceptions, test the types
            if (bindable is ItemSelector2 iControl)
            {
                // Test the type too. Yes, this is the the C#8 way. 
                if (newValue is bool blnData)
                {
                    iControl.UpdateMultiSelect(blnData);
                }
            }
        }

        private static void OnCurrentProcessChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // To avoid exceptions, test the types
            if (bindable is ItemSelector2 iControl)
            {
                // Test the type too. Yes, this is the the C#8 way. 
                if (newValue is Process pData)
                {
                    iControl.UpdateCurrentProcess(pData);
                }
            }
        }

        //=========================
        // Properties
        //=========================
        public ObservableCollection<Job> ItemsSource
        {
            get { return (ObservableCollection<Job>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        public ObservableCollection<Job> SelectedItems
        {
            get { return (ObservableCollection<Job>)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        public int ItemsPerPage
        {
            get { return (int)GetValue(ItemsPerPageProperty); }
            set { SetValue(ItemsPerPageProperty, value); }
        }

        public bool MultiSelect
        {
            get { return (bool)GetValue(MultiSelectProperty); }
            set { SetValue(MultiSelectProperty, value); }
        }

        public bool HasSelectedItems
        {
            get { return (bool)GetValue(HasSelectedItemsProperty); }
            private set { SetValue(HasSelectedItemsProperty, value); }
        }

        public Process? CurrentProcess
        {
            get { return (Process?)GetValue(CurrentProcessProperty); }
            set { SetValue(CurrentProcessProperty, value); }
        }

        public JobGrouped? LeftSelectedJobGroup
        {
            get { return (JobGrouped?)GetValue(LeftSelectedJobGroupProperty); }
            set { SetValue(LeftSelectedJobGroupProperty, value); }
        }

        // Internal properties
        private int CurrentPage
        {
            get { return m_intCurrentPage; }
            set 
            {
                // object.Equals boxes both ints and compares their values. The label, list and
                // buttons are only refreshed when the page actually changes.
                if(!object.Equals(m_intCurrentPage, value))
                {
                    m_intCurrentPage = value;

                    // The non-short-circuit & is harmless here because both sides are plain
                    // comparisons. The page suffix is shown only when there is more than one page.
                    if((m_intCurrentPage >= 1) & (m_intNumPages > 1))
                    {
                        lblLeftItemsTitle.Text = "Items (Page " + m_intCurrentPage.ToString() + "/" + m_intNumPages.ToString() + ")";
                    }
                    else
                    {
                        lblLeftItemsTitle.Text = "Items";
                    }

                    // Page numbers are 1-based while m_ocPages is 0-based. Any page outside the
                    // range, including 0, unbinds the list.
                    if((m_intCurrentPage >= 1) && (m_intCurrentPage <= m_ocPages.Count))
                    {
                        lvLeftItems.ItemsSource = m_ocPages[m_intCurrentPage - 1];
                    }
                    else
                    {
                        lvLeftItems.ItemsSource = null;
                    }

                    // This reads NumPages, so while LoadItems resets NumPages before CurrentPage,
                    // the button states briefly reflect the old page.
                    butPageBackward.IsEnabled = CurrentPage > 1;
                    butPageForward.IsEnabled = CurrentPage < NumPages;
                }
                
            }
        }
        private int NumPages
        {
            get { return m_intNumPages; }
            set 
            { 
                // RedistributeItems sets NumPages before CurrentPage. If only the count changes,
                // this setter alone updates the title and buttons.
                if(!object.Equals(m_intNumPages, value))
                {
                    m_intNumPages = value;

                    // This repeats the title logic from CurrentPage, because either value changing
                    // alters the "Page x/y" text.
                    if ((m_intCurrentPage >= 1) & (m_intNumPages > 1))
                    {
                        lblLeftItemsTitle.Text = "Items (Page " + m_intCurrentPage.ToString() + "/" + m_intNumPages.ToString() + ")";
                    }
                    else
                    {
                        lblLeftItemsTitle.Text = "Items";
                    }

                    butPageBackward.IsEnabled = CurrentPage > 1;
                    butPageForward.IsEnabled = CurrentPage < NumPages;
                }
            }
        }

        /// <summary>
        /// Starts at construction time, so a tap within 0.1 seconds of the control being created is
        /// ignored.
        /// </summary>
        private DateTime m_dtLastItemTapTimeUtc = DateTime.UtcNow;  // the last time that an item was tapped, in u/c time
        private ObservableCollection<JobGrouped> m_ocLeftItems = new ObservableCollection<JobGrouped>();
        private ObservableCollection<JobGrouped> m_ocRightItems = new ObservableCollection<JobGrouped>();
        private ObservableCollection<ObservableCollection<JobGrouped>> m_ocPages = new ObservableCollection<ObservableCollection<JobGrouped>>();

        private int m_intItemsPerPage = 100;
        #endregion

        #region Class Interface (Methods & Functions)
        //========================================================
        // The default constructor
        //========================================================
        public ItemSelector2()
        {
            InitializeComponent();

            // Setting the property triggers UpdateMultiSelect, which sets the button captions.
            // This needs the controls created by InitializeComponent first.
            MultiSelect = Settings.JobAssistant_MultiSelectMode;
            // The right list binds to one collection for the control's lifetime. Groups are added
            // to and removed from it but it is never replaced.
            lvRightItems.ItemsSource = m_ocRightItems;

        }

        //========================================================
        // Called when the item source collection changes
        //========================================================
        private void m_ocItemsSource_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ReloadItems();
        }

        //========================================
        // Called when the selected items collect
        //========================================
        private void m_ocSelectedItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            JobGrouped? jgLeft, jgRight;

            switch (e.Action)
            {
                // On Reset, every right group is merged back into its matching left group before
                // the right side is cleared. Right groups with no left match are dropped.
                case NotifyCollectionChangedAction.Reset:
                    foreach (JobGrouped jRight in m_ocRightItems)
                    {
                        jgLeft = GetMatchingItemOnLeft(jRight);
                        if (jgLeft != null)
                        {
                            jgLeft.Add(jRight);
                        }
                    }
                    m_ocRightItems.Clear();
                    HasSelectedItems = false;
                    break;

                // Each added job is taken off its left group and merged into a matching right
                // group. If none matches, a new right group is created carrying the current
                // MultiSelect and process name.
                case NotifyCollectionChangedAction.Add:
                    // Process any new items being added to the collection.
                    foreach (Job jAdd in e.NewItems)
                    {
                        jgLeft = GetMatchingItemOnLeft(jAdd);
                        if(jgLeft != null)
                        {
                            jgLeft.Remove(jAdd);
                        }

                        jgRight = GetMatchingItemOnRight(jAdd);
                        if (jgRight != null)
                        {
                            jgRight.Add(jAdd);
                        }
                        else
                        {
                            // An empty process name is used when no process is set, the same as in
                            // LoadItems.
                            m_ocRightItems.Add(JobGrouped.FromJob(jAdd, MultiSelect, CurrentProcess != null ? CurrentProcess.Name : string.Empty));
                        }
                    }

                    //Update the control state.
                    HasSelectedItems = m_ocSelectedItems.Count > 0;
                    break;

                // Mirrors Add: the job goes back to its left group and the right group is dropped
                // once its quantity reaches 0 or less.
                case NotifyCollectionChangedAction.Remove:
                    // Process any new items being removed to the collection.
                    foreach (Job jDel in e.OldItems)
                    {
                        jgLeft = GetMatchingItemOnLeft(jDel);
                        if (jgLeft != null)
                        {
                            jgLeft.Add(jDel);
                        }

                        jgRight = GetMatchingItemOnRight(jDel);
                        if (jgRight != null)
                        {
                            jgRight.Remove(jDel);
                            // Cleanup code, remove empty entries.
                            if (jgRight.Quantity <= 0)
                            {
                                m_ocRightItems.Remove(jgRight);
                            }
                        }
                    }

                    //Update the control state.
                    HasSelectedItems = m_ocSelectedItems.Count > 0;
                    break;
            }
        }

        //===========================================================
        // Called when the right Clicked event is triggered on th page backwards button.
        //===========================================================
        private void butPageBackward_Clicked(object? sender, EventArgs e)
        {
            CurrentPage--;
        }

        //===========================================================
        // Called when the right Clicked event is triggered on th page forward button.
        //===========================================================
        private void butPageForward_Clicked(object? sender, EventArgs e)
        {
            CurrentPage++;
        }

        //===========================================================
        // Called when the right tool tip click event is triggered on the MultiSelect button.
        //===========================================================
        private void MenuItemToggleSelect_Clicked(object? sender, EventArgs e)
        {
            MultiSelect = !MultiSelect;
        }

        //===========================================================
        // Called when the left side item is tapped.
        //===========================================================
        private void lvLeftItems_ItemTapped(object? sender, ItemTappedEventArgs e)
        {
            if (TestSelectionGuardTime())
            {
                //==========================================
                // Take into consideration the multiselect
                // setting.
                //==========================================
                if (e.Item is JobGrouped jgToggle)
                {
                    if (MultiSelect)
                    {
                        jgToggle.Selected = !jgToggle.Selected;
                    }
                    else
                    {
                        // Simulate a manual set, by clearing all other items
                        // selection states on the page.
                        foreach (JobGrouped tmpJg in m_ocLeftItems)
                        {
                            tmpJg.Selected = tmpJg == jgToggle;
                        }
                    }

                    // Now Update the button states
                    UpdateButtonStates();

                    //==================
                    // Updated C#8 code
                    //==================
                    JobGrouped? pFoundItem = null;
                    // LeftSelectedJobGroup is set only when exactly one group is selected across
                    // all left items. Otherwise it is null.
                    int intNumFound = 0;
                    foreach (JobGrouped jGroup in m_ocLeftItems)
                    {
                        if (jGroup.Selected)
                        {
                            pFoundItem = jGroup;
                            intNumFound++;
                        }
                    }

                    // Hold off setting if there is more than one
                    if (intNumFound == 1)
                    {
                        LeftSelectedJobGroup = pFoundItem;
                    }
                    else
                    {
                        // Set this to null as there may be multiple things selected.
                        LeftSelectedJobGroup = null;
                    }
                }
            }
        }

        //===========================================================
        // Called when the add single button is clicked
        //===========================================================
        private void butLeftAddSingle_Clicked(object? sender, EventArgs e)
        {
            // Loop through and add the amount.
            foreach(JobGrouped jgLeft in GetLeftSelectedOnPage())
            {
                // One unit is taken from each selected group, and each extracted job raises an Add
                // event that updates both sides.
                IEnumerable<Job> lstExtract = jgLeft.ExtractItemList(1);
                foreach (Job jJob in lstExtract)
                {
                    m_ocSelectedItems.Add(jJob);
                }
            }

            // Update the button states
            UpdateButtonStates();
        }

        //===========================================================
        // Called when the add many button is clicked
        //===========================================================
        private async void butLeftAddMultiple_Clicked(object? sender, EventArgs e)
        {
            List<JobGrouped> lstSelected = GetLeftSelectedOnPage();

            if (MultiSelect)
            {
                // Loop through and add the amount.
                foreach (JobGrouped jgLeft in lstSelected)
                {
                    // In multi-select mode "Add All" moves each selected group's full quantity.
                    AddToSelected(jgLeft, jgLeft.Quantity);
                }
            }
            else
            {
                // In single-select mode only the first group gets a quantity prompt. A null result
                // means the entry was cancelled and nothing moves.
                if ((lstSelected.Count > 0) && (lstSelected[0].Quantity > 0))
                {
                    int? intQuantity = await EnterQuantity.Invoke(lstSelected[0].Quantity, null);
                    if (intQuantity != null)
                    {
                        AddToSelected(lstSelected[0], intQuantity.Value);
                    }
                }
            }

            // Update the button states
            UpdateButtonStates();
        }

        //===========================================================
        // Called when the right side item is tapped.
        //===========================================================
        private void lvRightItems_ItemTapped(object? sender, ItemTappedEventArgs e)
        {
            // The guard runs before the type check, so a tap on a non-group item still counts as
            // the last tap time.
            if (TestSelectionGuardTime() && e.Item is JobGrouped jgToggle)
            {
                //==========================================
                // Take into consideration the multiselect
                // setting.
                //==========================================
                if (MultiSelect)
                {
                    jgToggle.Selected = !jgToggle.Selected;
                }
                else
                {
                    // Simulate a manual set, by clearing all other items
                    // selection states on the page.
                    foreach (JobGrouped tmpJg in m_ocRightItems)
                    {
                        tmpJg.Selected = tmpJg == jgToggle;
                    }
                }

                // Now Update the button states
                UpdateButtonStates();
            }
        }

        //===========================================================
        // Called when the right hand side remove single button is clicked
        //===========================================================
        private void butRightRemoveSingle_Clicked(object? sender, EventArgs e)
        {
            List<JobGrouped> lstRemove = new List<JobGrouped>();
            foreach(JobGrouped jgRight in GetRightSelectedOnPage())
            {
                RemoveFromSelection(jgRight, 1);
                // The empty right group is removed here as well as in the Remove handler, since a
                // partial split raises no event.
                if (jgRight.Quantity<= 0)
                {
                    // Should one wish to remove
                    // the edge case for quantity "0" items
                    lstRemove.Add(jgRight);
                }
            }

            // Removal happens after the loop so m_ocRightItems is not modified while
            // GetRightSelectedOnPage's result is being walked.
            foreach (JobGrouped jg in lstRemove)
            {
                m_ocRightItems.Remove(jg);
            }

            // Update the button states
            UpdateButtonStates();
        }

        //===========================================================
        // Called when the right hand side remove multiple button is clicked
        //===========================================================
        private async void butRightRemoveMultiple_Clicked(object? sender, EventArgs e)
        {
            List<JobGrouped> lstSelected = GetRightSelectedOnPage();
            List<JobGrouped> lstRemove = new List<JobGrouped> { };

            if (MultiSelect)
            {
                foreach (JobGrouped jgRight in lstSelected)
                {
                    RemoveFromSelection(jgRight, jgRight.Quantity);
                    if (jgRight.Quantity <= 0)
                    {
                        // Should one wish to remove
                        // the edge case for quantity "0" items
                        lstRemove.Add(jgRight);
                    }
                }
            }
            else
            {
                if ((lstSelected.Count > 0) && (lstSelected[0].Quantity > 0))
                {
                    // Single-select prompts for a quantity limited by the first selected group's
                    // quantity.
                    int? intQuantity = await EnterQuantity.Invoke(lstSelected[0].Quantity, null);
                    if (intQuantity != null)
                    {
                        RemoveFromSelection(lstSelected[0], intQuantity.Value);
                        if (lstSelected[0].Quantity <= 0)
                        {
                            // Should one wish to remove
                            // the edge case for quantity "0" items
                            lstRemove.Add(lstSelected[0]);
                        }
                    }
                }
            }
            
            foreach (JobGrouped jg in lstRemove)
            {
                m_ocRightItems.Remove(jg);
            }

            // Update the button states
            UpdateButtonStates();
        }

        //===========================================================
        // Called to update the button states based upon selection
        //===========================================================
        private void UpdateButtonStates()
        {
            bool blnRightRemove = false;
            bool blnRightRemoveMultiple = false;
            bool blnLeftAdd = false;
            bool blnLeftAddMultiple = false;

            // Only selected groups are returned, so the Selected check inside the loop is always
            // true.
            List<JobGrouped> lstLeft = GetLeftSelectedOnPage();
            foreach (JobGrouped jgLeft in lstLeft)
            {
                if (jgLeft.Selected)
                {
                    if (jgLeft.Quantity > 0)
                    {
                        // One group with 2 or more units enables both buttons, and the loop stops
                        // early. Groups with a single unit enable only the single-step button.
                        if (jgLeft.Quantity >= 2)
                        {
                            // No further checks need be made.
                            blnLeftAdd = true;
                            blnLeftAddMultiple = true;
                            break;
                        }
                        else
                        {
                            blnLeftAdd = true;
                        }
                    }
                }
            }

            List<JobGrouped> lstRight = GetRightSelectedOnPage();
            foreach (JobGrouped jgRight in lstRight)
            {
                if (jgRight.Selected)
                {
                    if (jgRight.Quantity > 0)
                    {
                        if (jgRight.Quantity >= 2)
                        {
                            // No further checks need be made.
                            blnRightRemove = true;
                            blnRightRemoveMultiple = true;
                            break;
                        }
                        else
                        {
                            blnRightRemove = true;
                        }
                    }
                }
            }

            butLeftAddSingle.IsEnabled = blnLeftAdd;
            butLeftAddMultiple.IsEnabled = blnLeftAddMultiple;
            butRightRemoveSingle.IsEnabled = blnRightRemove;
            butRightRemoveMultiple.IsEnabled = blnRightRemoveMultiple;
        }

        //===========================================================
        // Called to get all of the left hand side items which are
        // selected on the page. Should MultiSelect be off, there is
        // only ever one item selectable on the page. This function
        // takes this into account.
        //===========================================================
        private List<JobGrouped> GetLeftSelectedOnPage()
        {
            List<JobGrouped> lstItems = new List<JobGrouped>();
            if (MultiSelect)
            {
                // In multi-select mode only the current page is searched, so selections on other
                // pages are ignored by the add buttons.
                if ((CurrentPage >= 1) && (CurrentPage <= m_ocPages.Count))
                {
                    foreach (JobGrouped jgTest in m_ocPages[CurrentPage - 1])
                    {
                        if (jgTest.Selected)
                        {
                            lstItems.Add(jgTest);
                        } 
                    }
                }
            }
            else if (lvLeftItems.SelectedItem != null)
            {
                lstItems.Add((JobGrouped)lvLeftItems.SelectedItem);
            }

            return lstItems;
        }

        //===========================================================
        // Called to get a matching item on the right hand side.
        // This comparison function only works to check the order item
        // and description also, to make sure that we only really mege
        // similar items together.
        //===========================================================
        private JobGrouped? GetMatchingItemOnRight(JobGrouped jgSource)
        {
            foreach (JobGrouped jgTest in m_ocRightItems)
            {
                if (jgTest.Match(jgSource))
                    return jgTest;
            }
            return null;
        }

        //===========================================================
        // Called to get a matching item on the right hand side.
        // This comparison function only works to check the order item
        // and description also, to make sure that we only really mege
        // similar items together.
        //===========================================================
        private JobGrouped? GetMatchingItemOnRight(Job jJob)
        {
            foreach (JobGrouped jgTest in m_ocRightItems)
            {
                if (jgTest.Match(jJob))
                    return jgTest;
            }
            return null;
        }

        //===========================================================
        // Called to get all of the right hand side items which are
        // selected on the page. Should MultiSelect be off, there is
        // only ever one item selectable on the page. This function
        // takes this into account.
        //===========================================================
        private List<JobGrouped> GetRightSelectedOnPage()
        {
            List<JobGrouped> lstItems = new List<JobGrouped>();
            if (MultiSelect)
            {
                foreach (JobGrouped jgTest in m_ocRightItems)
                {
                    if (jgTest.Selected)
                    {
                        lstItems.Add(jgTest);
                    }
                }
            }
            else if (lvRightItems.SelectedItem != null)
            {
                lstItems.Add((JobGrouped)lvRightItems.SelectedItem);
            }

            return lstItems;
        }

        //===========================================================
        // Called to remove quantity from a JobGrouped entry. Note that
        // the quantity should never go below 0. This function will also
        // dynamically find and decrement the left hand side entry.
        //===========================================================
        private void RemoveFromSelection(JobGrouped jgRightEntry, int intQuantity)
        {
            // Walks m_ocSelectedItems consuming whole jobs until intQuantity is used up. A job
            // larger than what remains is split instead of removed.
            int intIndex = 0;
            // A quantity of 0 or less does nothing. A quantity above the total matched simply
            // stops once the list is exhausted.
            while ((intIndex < m_ocSelectedItems.Count) && (intQuantity > 0))
            {
                // Test to see if the item is a match
                Job jTest = m_ocSelectedItems[intIndex];
                if (jgRightEntry.Match(jTest))
                {
                    // Example: a job with Quantity 5 and 2 to remove. A copy with Quantity 2 comes
                    // off the right group and goes to the left, and the original keeps 3 and stays
                    // selected.
                    if (intQuantity < jTest.Quantity)
                    {
                        // This is a special case, decrement by less than the full amount
                        // of the job we have listed. In this case, we need to decrement
                        // the quantity of the right hand item by as well as the job. However,
                        // a partial amount of the singular job will remain on the right side.

                        // Duplicate the item
                        Job jCopy = jTest.Duplicate();
                        // Only the copy carries the removed amount. The original job object stays
                        // in m_ocSelectedItems with its quantity reduced in place.
                        jCopy.Quantity = intQuantity;
                        // The group is changed directly because a partial reduction raises no
                        // CollectionChanged event on m_ocSelectedItems.
                        jgRightEntry.Remove(jCopy);

                        // Also reduce the amount by the left, change the quantity, and move to the left.
                        jTest.Quantity -= intQuantity;
                        intQuantity = 0;

                        // Now add the item in the left corresponding grouping. If it is not the matching
                        // grouping, the for _should_ exceed and the object will not be added.
                        foreach (JobGrouped jgLeft in m_ocLeftItems)
                        {
                            // Only the first matching left group receives the copy. With no match,
                            // the split-off quantity appears on neither side.
                            if (jgLeft.Match(jCopy))
                            {
                                jgLeft.Add(jCopy);
                                break;  // We found it, get out.
                            }
                        }

                        // Increment the index
                        intIndex++;
                    }
                    else
                    {
                        // This happens if the grouping will be complete
                        // removed from the selected list.
                        intQuantity -= jTest.Quantity;
                        // The index is not advanced because removal shifts the next job into this
                        // slot. The Remove raises CollectionChanged, which moves the job from the
                        // right group back to the left.
                        m_ocSelectedItems.Remove(jTest);  // This should just decrement the index by one
                    }
                }
                else
                {
                    // Go to the next item for a match
                    intIndex++;
                }
            }
        }

        //===========================================================
        // Called to add em quantity from a JobGrouped entry. Note that
        // the quantity should never go below 0. This function will also
        // dynamically find and decrement the right hand side entry.
        //===========================================================
        private void AddToSelected(JobGrouped jgLeftEntry, int intQuantity)
        {
            // Extract the item list
            IEnumerable<Job> lstExtract = jgLeftEntry.ExtractItemList(intQuantity);
            foreach (Job jJob in lstExtract)
            {
                m_ocSelectedItems.Add(jJob);
            }
        }

        //===========================================================
        // Called to get a matching item on the left hand side.
        // This comparison function only works to check the order item
        // and description also, to make sure that we only really mege
        // similar items together.
        //===========================================================
        private JobGrouped? GetMatchingItemOnLeft(JobGrouped jgSource)
        {
            foreach (JobGrouped jgTest in m_ocLeftItems)
            {
                if (jgTest.Match(jgSource))
                    return jgTest;
            }
            return null;
        }

        //===========================================================
        // Called to get a matching item on the left hand side.
        // This comparison function only works to check the order item
        // and description also, to make sure that we only really mege
        // similar items together.
        //===========================================================
        private JobGrouped? GetMatchingItemOnLeft(Job jJob)
        {
            foreach (JobGrouped jgTest in m_ocLeftItems)
            {
                if (jgTest.Match(jJob))
                    return jgTest;
            }
            return null;
        }

        //========================================================
        // This internal function is used to set the item collection.
        //========================================================
        private void SetItemsSourceCollection(ObservableCollection<Job> ocItemsSource)
        {
            // Remove any listeners
            if (m_ocItemsSource != null)
            {
                // The old collection is unhooked first so its changes no longer reload this
                // control.
                m_ocItemsSource.CollectionChanged -= m_ocItemsSource_CollectionChanged;
            }

            m_ocItemsSource = ocItemsSource;

            // Add any listeners
            if (m_ocItemsSource != null)
            {
                // Re-populate the left hand side.
                LoadItems();
                // The subscription is added after loading, so changes made during the load do not
                // trigger a second reload.
                RedistributeItems();

                m_ocItemsSource.CollectionChanged += m_ocItemsSource_CollectionChanged;
            }
            else
            {
                // The property callback only passes ObservableCollection values, so a null source
                // never reaches this branch.
                ClearItems();
            }
        }

        //========================================================
        // This internal function is used to set the selection collection.
        //========================================================
        private void SetSelectedItemsCollection(ObservableCollection<Job> ocSelectedItems)
        {
            if (m_ocSelectedItems != null)
            {
                m_ocSelectedItems.CollectionChanged -= m_ocSelectedItems_CollectionChanged;
            }

            m_ocSelectedItems = ocSelectedItems;

            if (m_ocSelectedItems != null)
            {
                m_ocSelectedItems.CollectionChanged += m_ocSelectedItems_CollectionChanged;
                // The control must be given SelectedItems before any add or remove button is used,
                // because those handlers write to m_ocSelectedItems without a null check.
                HasSelectedItems = m_ocSelectedItems.Count > 0;
            }
        }

        //=========================================
        // Called to update the controls MultiSelect
        // state. This also re-organizes the UI buttons.
        //=========================================
        private void UpdateMultiSelect(bool blnValue)
        {
            if (blnValue)
            {
                butLeftAddSingle.Text = "Add One";
                butLeftAddMultiple.Text = "Add All";

                butRightRemoveSingle.Text = "Remove One";
                butRightRemoveMultiple.Text = "Remove All";
            }
            else
            {
                butLeftAddSingle.Text = "Add One";
                butLeftAddMultiple.Text = "Add Multiple";

                butRightRemoveSingle.Text = "Remove One";
                butRightRemoveMultiple.Text = "Remove Multiple";
            }

            // Switching modes clears every selection on both sides, so old flags cannot carry over
            // into the other mode's rules.
            foreach(JobGrouped jg in m_ocLeftItems)
            {
                jg.MultiSelect = blnValue;
                jg.Selected = false;
            }

            foreach (JobGrouped jg in m_ocRightItems)
            {
                jg.MultiSelect = blnValue;
                jg.Selected = false;
            }
        }

        //=========================================
        // Called to update the "defualt" quantity type setting,
        // This happens in both the left and right hand listings
        //=========================================
        private void UpdateCurrentProcess(Process pProcess)
        {
            // Only existing groups are updated. Groups built later read CurrentProcess at the time
            // they are created.
            foreach (JobGrouped jg in m_ocLeftItems)
            {
                jg.CurrentProcess = pProcess.Name;
            }

            foreach (JobGrouped jg in m_ocRightItems)
            {
                jg.CurrentProcess = pProcess.Name;
            }
        }

        //=========================================
        // Called to load the input option items into
        // the control.
        //=========================================
        private void LoadItems()
        {
            // Update the page controls
            NumPages = 0;
            // CurrentPage 0 unbinds the left list. The RedistributeItems call at the end sets the
            // real page.
            CurrentPage = 0;
            m_ocPages.Clear();

            // Clear out all of the items, and the row that was chosen among them
            m_ocLeftItems.Clear();
            lvLeftItems.ItemsSource = null;
            lvLeftItems.SelectedItem = null;

            // Now loop through and load all of the new entries.
            if (m_ocItemsSource != null)
            {
                // Right-side quantities are subtracted from the freshly built groups so jobs
                // already selected are not offered again on the left.
                List<JobGrouped> lstGroupList = JobGrouped.FromCollectionSync(m_ocItemsSource, MultiSelect, CurrentProcess != null ? CurrentProcess.Name : string.Empty);

                // Remove the existing quantity options
                RemoveItemsQuantity(lstGroupList, m_ocRightItems);

                // From here, sort the tiems to ensure they are all in proper order.
                lstGroupList.Sort();

                // Now, we can add these to our values, since this source
                // has changed, we need to reset all of the associated
                // selection properties, and toggle it onto the display.
                foreach (JobGrouped jg in lstGroupList)
                {
                    // Rebuilt groups take the control's current MultiSelect and process and start
                    // unselected.
                    jg.MultiSelect = MultiSelect;
                    jg.CurrentProcess = CurrentProcess != null ? CurrentProcess.Name : string.Empty;
                    jg.Selected = false;
                    m_ocLeftItems.Add(jg);
                }
            }
            // The groups were replaced, so any previously reported single selection no longer
            // refers to a displayed group, and nothing is chosen to add.
            LeftSelectedJobGroup = null;
            RedistributeItems();
            UpdateButtonStates();
        }

        //=========================================
        // Called to clear the items from the list
        //=========================================
        private void ClearItems()
        {
            // Update the page controls
            NumPages = 0;
            CurrentPage = 0;
            m_ocPages.Clear();

            // Clear out all of the items
            m_ocLeftItems.Clear();
            lvLeftItems.ItemsSource = null;

            LeftSelectedJobGroup = null;
            RedistributeItems();
        }

        //=========================================
        // Called to reload the items, but is slightly different
        // from LoadItems in that it does not reset certain options,
        // This behaviour is triggered in the respective CollectionChanged
        // callback.
        //=========================================
        private void ReloadItems()
        {
            // Clear out all of the items
            m_ocLeftItems.Clear();

            // Now loop through and load all of the new entries.
            if (m_ocItemsSource != null) 
            {
                List<JobGrouped> lstGroupList = JobGrouped.FromCollectionSync(m_ocItemsSource, MultiSelect, CurrentProcess != null ? CurrentProcess.Name : string.Empty);

                // Remove the existing quantity options
                RemoveItemsQuantity(lstGroupList, m_ocRightItems);

                // From here, sort the tiems to ensure they are all in proper order.
                lstGroupList.Sort();

                // Now, we can add these to our values, since this source
                // has changed, we need to reset all of the associated
                // selection properties, and toggle it onto the display.
                foreach (JobGrouped jg in lstGroupList)
                {
                    jg.MultiSelect = MultiSelect;
                    jg.CurrentProcess = CurrentProcess != null ? CurrentProcess.Name : string.Empty;
                    jg.Selected = false;
                    m_ocLeftItems.Add(jg);
                }

                // Only cleared when a source exists, unlike in LoadItems and ClearItems.
                LeftSelectedJobGroup = null;
            }

            RedistributeItems();
        }

        //=========================================
        // Called to remove the quantity from match of items in the second collection
        // into the supplied job groups.
        //=========================================
        private void RemoveItemsQuantity(List<JobGrouped> lstJobGroups, ObservableCollection<JobGrouped> ocRemove)
        {

            foreach(JobGrouped jgTest in lstJobGroups)
            {
                foreach (JobGrouped jgRemove in ocRemove)
                {
                    // Every matching right group is subtracted, so several right groups matching
                    // one left group all reduce it.
                    if (jgTest.Match(jgRemove))
                    {
                        jgTest.RemoveQuantity(jgRemove.Quantity);
                    }
                }
            }
        }

        //=========================================
        // Called to rebalance the items list into the page.
        //=========================================
        private void RedistributeItems()
        {
            JobGrouped jgItem;
            ObservableCollection<JobGrouped>? ocTmpPage = null;
            // Captured before the pages are rebuilt so the user stays on the same page number when
            // items are added or removed.
            int pageInit = CurrentPage;
            int pageIdx = 0;

            // Get the first page
            if (pageIdx < m_ocPages.Count)
            {
                ocTmpPage = m_ocPages[pageIdx];
            }
            else
            {
                ocTmpPage = new ObservableCollection<JobGrouped>();
                m_ocPages.Add(ocTmpPage);
            }

            // Loop through and re-write the pages
            int itemIdx = 0;
            for (int i = 0; i < m_ocLeftItems.Count; i++)
            {
                jgItem = m_ocLeftItems[i];
                // Pages are reused and overwritten in place rather than rebuilt, so the page bound
                // to lvLeftItems gets change notifications instead of being replaced.
                if (itemIdx >= ocTmpPage.Count)
                {
                    ocTmpPage.Add(jgItem);
                }
                else if (ocTmpPage[itemIdx] != jgItem)
                {
                    ocTmpPage[itemIdx] = jgItem;
                }
                itemIdx++;

                // Increment the page if need be.
                if (itemIdx >= m_intItemsPerPage)
                {
                    itemIdx = 0;
                    pageIdx++;

                    if (pageIdx < m_ocPages.Count)
                    {
                        ocTmpPage = m_ocPages[pageIdx];
                    }
                    else
                    {
                        ocTmpPage = new ObservableCollection<JobGrouped>();
                        m_ocPages.Add(ocTmpPage);
                    }
                }
            }

            // Resize the the of the last page
            while (ocTmpPage.Count > itemIdx)
            {
                ocTmpPage.RemoveAt(itemIdx);
            }

            // Resize the number of pages.
            pageIdx++;
            // When the item count is an exact multiple of the page size, the loop has already
            // added an empty trailing page, and that page is kept here.
            while (m_ocPages.Count > pageIdx)
            {
                m_ocPages.RemoveAt(pageIdx);
            }

            // Finally, test each page to see if the page has item.
            // Loop through and update
            pageIdx = 0;
            while (pageIdx < m_ocPages.Count)
            {
                if (m_ocPages[pageIdx].Count == 0)
                {
                    m_ocPages.RemoveAt(pageIdx);
                }
                else
                {
                    pageIdx++;
                }
            }

            // Update the page controls
            NumPages = m_ocPages.Count;
            // Clamps the restored page to 1..NumPages, so a page number past the new end falls
            // back to the last page. With no pages NumPages is 0 and Math.Min gives 0, which
            // leaves the list empty and both paging buttons disabled.
            CurrentPage = Math.Min(Math.Max(pageInit, 1), NumPages);
        }

        //========================================================
        // Used as a gatekeeper, to deal with panel touch events.
        // Essentially, this "guards" the control from a potential
        // double click by basically ignoring bubbled events.
        //========================================================
        private bool TestSelectionGuardTime()
        {
            DateTime dtTapTime = DateTime.UtcNow;

            // If the tap event is occurring immediately after the tap
            // time, don't treat it as a tap.
            if ((dtTapTime - m_dtLastItemTapTimeUtc).TotalSeconds > SELECTION_GUARD_TIME)
            {
                // Then update the last tap time - sorta like a "MouseUp"
                m_dtLastItemTapTimeUtc = dtTapTime;
                return true;
            }
            // A rejected tap still moves the last tap time forward, so a burst of taps each closer
            // than SELECTION_GUARD_TIME to the one before keeps being rejected until a gap longer
            // than 0.1 seconds occurs.
            m_dtLastItemTapTimeUtc = dtTapTime;
            return false;
        }
        #endregion
    }
}

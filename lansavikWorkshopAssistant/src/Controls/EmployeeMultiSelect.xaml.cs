/*
 * Lets the user pick several employees from a list by wrapping each employee of ItemsSource in a
 * SelectableItem proxy shown in lvEmployees, with each proxy's Selected flag mirroring membership
 * in SelectedItems. Tapping a row only edits SelectedItems. The control's handler on that
 * collection then flips the matching proxy flags and recomputes HasSelectedItems, which flows back
 * to the binding source. A second handler on ItemsSource keeps the proxy list in step with adds,
 * removes, replaces, moves and resets. Either collection may be assigned first, because each
 * setter re-derives the proxy flags by matching employee ID against the other collection.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Specialized;
using lansavik.WorkshopAssistant.Database;
using lansavik.WorkshopAssistant.Database.Models;
using System.Linq;

namespace lansavik.WorkshopAssistant.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EmployeeMultiSelect : ContentView
	{
		#region Bindable Propetries		
		/// <summary>
		/// A value that is not an ObservableCollection&lt;Employee&gt; reaches the change callback
		/// as null, so the control detaches and shows no proxies.
		/// </summary>
		public static BindableProperty ItemsSourceProperty = BindableProperty.Create (
			"ItemsSource",
			typeof(ObservableCollection<Employee>),
			typeof(EmployeeMultiSelect),
			default(ObservableCollection<Employee>),
			BindingMode.OneWay,
			null,
			OnItemsSourcePropertyChanged);

		public static BindableProperty SelectedItemsProperty = BindableProperty.Create (
			"SelectedItems",
			typeof(ObservableCollection<Employee>),
			typeof(EmployeeMultiSelect),
			default(ObservableCollection<Employee>),
			BindingMode.OneWay,
			null,
			OnSelectedItemsPropertyChanged);

		/// <summary>
		/// OneWayToSource: the control writes this flag through its private setter and a bound
		/// source reads it.
		/// </summary>
		public static BindableProperty HasSelectedItemsProperty = BindableProperty.Create (
			"HasSelectedItems",
			typeof(bool),
			typeof(EmployeeMultiSelect),
			false,
			BindingMode.OneWayToSource);

		private static void OnItemsSourcePropertyChanged (BindableObject bindable, object oldValue, object newValue)
		{
			EmployeeMultiSelect esThis = (bindable as EmployeeMultiSelect);
			ObservableCollection<Employee> ocNewValue = newValue as ObservableCollection<Employee>;

			if (esThis != null) { esThis.SetItemsSourceCollection (ocNewValue); }
		}
		private static void OnSelectedItemsPropertyChanged (BindableObject bindable, object oldValue, object newValue)
		{
			EmployeeMultiSelect esThis = (bindable as EmployeeMultiSelect);
			ObservableCollection<Employee> ocNewValue = newValue as ObservableCollection<Employee>;

			if (esThis != null) { esThis.SetSelectedItemsCollection (ocNewValue); }
		}
		#endregion

		#region Properties
		public ObservableCollection<Employee> ItemsSource {
			get { return (ObservableCollection<Employee>)GetValue (ItemsSourceProperty); }
			set { SetValue (ItemsSourceProperty, value); }
		}

		public ObservableCollection<Employee> SelectedItems {
			get { return (ObservableCollection<Employee>)GetValue (SelectedItemsProperty); }
			set { SetValue (SelectedItemsProperty, value); }
		}

		public bool HasSelectedItems {
			get { return (bool)GetValue (HasSelectedItemsProperty); }
			private set { SetValue (HasSelectedItemsProperty, value); }
		}
		#endregion

		private ObservableCollection<Employee> m_ocItemsSource = null;
		private ObservableCollection<Employee> m_ocSelectedItems = null;
		/// <summary>
		/// The same instance stays bound to lvEmployees, so every Clear, Insert and Remove on it
		/// reaches the list view as a change notification.
		/// </summary>
		private readonly ObservableCollection<SelectableItem<Employee>> m_ocProxyItems = new ObservableCollection<SelectableItem<Employee>> ();

		public EmployeeMultiSelect()
		{
			InitializeComponent ();
		}

		/// <summary>
		/// The proxy's current flag decides whether to add or remove the employee. The flag itself
		/// changes only later, in m_ocSelectedItems_CollectionChanged. With no SelectedItems
		/// collection attached, a tap changes nothing.
		/// </summary>
		private void lvEmployees_ItemTapped (object sender, ItemTappedEventArgs e)
		{
			var wrpItem = e.Item as SelectableItem<Employee>;
			if (wrpItem != null && m_ocSelectedItems != null)
			{
				if (wrpItem.Selected) { m_ocSelectedItems.Remove (wrpItem.Item); }
				else { m_ocSelectedItems.Add (wrpItem.Item); }
			}

			// Clearing the list view's own selection keeps a tapped row from staying highlighted,
			// since the Selected flag is what marks it as picked.
			lvEmployees.SelectedItem = null;
		}

		private void m_ocItemsSource_CollectionChanged (object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					AddEmployees (e.NewItems, e.NewStartingIndex);
					break;

				case NotifyCollectionChangedAction.Remove:
					RemoveEmployees (e.OldItems, e.OldStartingIndex, true);
					break;

				case NotifyCollectionChangedAction.Replace:
					RemoveEmployees (e.OldItems, e.OldStartingIndex, true);
					AddEmployees (e.NewItems, e.NewStartingIndex);
					break;

				case NotifyCollectionChangedAction.Move:
					// A moved employee still exists, so its selection is kept. AddEmployees
					// rebuilds its proxy at the new index and reads the flag from SelectedItems.
					RemoveEmployees (e.OldItems, e.OldStartingIndex, false);
					AddEmployees (e.NewItems, e.NewStartingIndex);
					break;

				// A reset of the source also empties SelectedItems. That empty triggers its own
				// Reset handling, which updates HasSelectedItems.
				case NotifyCollectionChangedAction.Reset:
					if (m_ocSelectedItems != null) { m_ocSelectedItems.Clear (); }
					m_ocProxyItems.Clear ();
					break;
			}
		}

		private void m_ocSelectedItems_CollectionChanged (object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
				{
					foreach (Employee oItem in e.NewItems)
					{
						foreach (SelectableItem<Employee> wrpItem in m_ocProxyItems)
						{
							// Matching by ID lets a different Employee instance with the same ID
							// mark the proxy as selected.
							if (wrpItem.Item.ID == oItem.ID) { wrpItem.Selected = true; break; }
						}
					}

					UpdateSelectionState ();
					break;
				}

				case NotifyCollectionChangedAction.Remove:
				{
					foreach (Employee oItem in e.OldItems)
					{
						foreach (SelectableItem<Employee> wrpItem in m_ocProxyItems)
						{
							if (wrpItem.Item.ID == oItem.ID) { wrpItem.Selected = false; break; }
						}
					}

					UpdateSelectionState ();
					break;
				}

				case NotifyCollectionChangedAction.Replace:
				{
					foreach (Employee oItem in e.OldItems)
					{
						foreach (SelectableItem<Employee> wrpItem in m_ocProxyItems)
						{
							if (wrpItem.Item.ID == oItem.ID) { wrpItem.Selected = false; break; }
						}
					}
					foreach (Employee oItem in e.NewItems)
					{
						foreach (SelectableItem<Employee> wrpItem in m_ocProxyItems)
						{
							if (wrpItem.Item.ID == oItem.ID) { wrpItem.Selected = true; break; }
						}
					}

					UpdateSelectionState ();
					break;
				}

				// After a reset, every proxy is unflagged, so HasSelectedItems ends up false.
				case NotifyCollectionChangedAction.Reset:
				{
					if (m_ocItemsSource != null)
					{
						foreach (SelectableItem<Employee> wrpItem in m_ocProxyItems)
						{ wrpItem.Selected = false; }
					}

					UpdateSelectionState ();
					break;
				}

				// The order of SelectedItems affects no flag, so a move needs no work.
				case NotifyCollectionChangedAction.Move:
					break;
			}
		}

		/// <summary>
		/// Removes the proxies for the given employees. When blnRemoveSelections is set, it also
		/// drops those employees from SelectedItems.
		/// </summary>
		private void RemoveEmployees (IList lstEmployees, int intStartIndex, bool blnRemoveSelections)
		{
			List<SelectableItem<Employee>> lstRemoveItems = new List<SelectableItem<Employee>> ();

			// With a known start index, the proxy list is assumed to mirror the source order.
			// Removing 2 items at index 3 calls RemoveAt(3) twice, because the second item shifts
			// into slot 3 after the first removal.
			if (intStartIndex >= 0)
			{
				for (var i = 0; i < lstEmployees.Count; ++i)
				{ m_ocProxyItems.RemoveAt (intStartIndex); }
			}
			else
			{
				//Find all the proxy items that need to be removed
				foreach (Employee oItem in lstEmployees)
				{
					// Without an index, proxies are matched by ID and collected first, because
					// removing while enumerating m_ocProxyItems would throw.
					foreach (SelectableItem<Employee> wrpItem in m_ocProxyItems)
					{
						if (wrpItem.Item.ID == oItem.ID && !lstRemoveItems.Contains (wrpItem))
						{ lstRemoveItems.Add (wrpItem); }
					}
				}
				foreach (SelectableItem<Employee> wrpItem in lstRemoveItems)
				{ m_ocProxyItems.Remove (wrpItem); }
			}

			//Remove any selection for the removed items
			if (blnRemoveSelections && m_ocSelectedItems != null)
			{
				// Contains and Remove here use the Employee objects themselves, not their IDs.
				foreach (Employee oItem in lstEmployees)
				{
					if (m_ocSelectedItems.Contains (oItem)) { m_ocSelectedItems.Remove (oItem); }
				}
			}
		}

		/// <summary>
		/// Skips any employee whose ID already has a proxy. This keeps one proxy per ID.
		/// </summary>
		private void AddEmployees (IList lstEmployees, int intStartIndex)
		{
			foreach (Employee oItem in lstEmployees)
			{
				SelectableItem<Employee> oProxyItem = null;

				//Check if this item already exists in the proxy collection
				foreach (SelectableItem<Employee> wrpItem in m_ocProxyItems)
				{
					if (wrpItem.Item.ID == oItem.ID)
					{
						oProxyItem = wrpItem;
						break;
					}
				}

				//Add the new proxy item if one wasn't found
				if (oProxyItem == null)
				{
					oProxyItem = new SelectableItem<Employee> (oItem);
					oProxyItem.Selected = IsEmployeeSelected (oItem);

					if (intStartIndex >= 0)
					{
						m_ocProxyItems.Insert (intStartIndex, oProxyItem);
						// Advancing the index keeps a batch in order. Adding A and B at index 2
						// puts A at 2 and B at 3. A skipped duplicate does not advance it.
						++intStartIndex;
					}
					else { m_ocProxyItems.Add (oProxyItem); }
				}
			}
		}

		/// <summary>
		/// Recomputes HasSelectedItems from the proxy flags rather than from SelectedItems. With no
		/// ItemsSource attached, the result is always false.
		/// </summary>
		private void UpdateSelectionState ()
		{
			bool blnHasSelections = false;

			if (m_ocItemsSource != null)
			{
				foreach (SelectableItem<Employee> wrpItem in m_ocProxyItems)
				{
					if (wrpItem.Selected)
					{
						blnHasSelections = true;
						break;
					}
				}
			}

			lvEmployees.SelectedItem = null;
			HasSelectedItems = blnHasSelections;
		}

		/// <summary>
		/// False when no SelectedItems collection is attached. Otherwise true if any selected
		/// employee has the same ID.
		/// </summary>
		private bool IsEmployeeSelected (Employee oItem)
		{
			return m_ocSelectedItems != null && m_ocSelectedItems.Any (oSel => oSel.ID == oItem.ID);
		}

		/// <summary>
		/// Unhooks the old source before clearing the proxies. Without this, stale change events
		/// would still edit m_ocProxyItems.
		/// </summary>
		private void SetItemsSourceCollection (ObservableCollection<Employee> ocItemsSource)
		{
			//Detach from the original collection
			if (m_ocItemsSource != null)
			{
				m_ocItemsSource.CollectionChanged -= new NotifyCollectionChangedEventHandler (m_ocItemsSource_CollectionChanged);
				// The list view is unbound before the proxies are rebuilt one by one.
				lvEmployees.ItemsSource = null;
				m_ocItemsSource = null;
			}

			//Clear any existing proxy items
			m_ocProxyItems.Clear ();

			//Attach the new collection
			if (ocItemsSource != null)
			{
				// New proxies start selected when SelectedItems already holds the employee.
				foreach (Employee oItem in ocItemsSource) { m_ocProxyItems.Add (new SelectableItem<Employee> (oItem) { Selected = IsEmployeeSelected (oItem) }); }
				m_ocItemsSource = ocItemsSource;
				m_ocItemsSource.CollectionChanged += new NotifyCollectionChangedEventHandler (m_ocItemsSource_CollectionChanged);

				lvEmployees.ItemsSource = m_ocProxyItems;
			}
		}

		/// <summary>
		/// Re-derives every proxy flag from the new collection. With null, all flags become false.
		/// </summary>
		private void SetSelectedItemsCollection (ObservableCollection<Employee> ocSelectedItems)
		{
			//Detach from the original collection
			if (m_ocSelectedItems != null)
			{ m_ocSelectedItems.CollectionChanged -= new NotifyCollectionChangedEventHandler (m_ocSelectedItems_CollectionChanged); }

			// Setting null leaves the control detached; tapping a row then selects nothing.
			m_ocSelectedItems = ocSelectedItems;
			foreach (SelectableItem<Employee> wrpItem in m_ocProxyItems) { wrpItem.Selected = IsEmployeeSelected (wrpItem.Item); }

			//Attach the new collection
			if (m_ocSelectedItems != null)
			{
				m_ocSelectedItems.CollectionChanged += new NotifyCollectionChangedEventHandler (m_ocSelectedItems_CollectionChanged);
				// Set only when a collection is attached. Later changes update the flag through
				// UpdateSelectionState.
				HasSelectedItems = m_ocSelectedItems.Count > 0;
			}
		}

	}
}

using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using lansavik.WorkshopAssistant.Views;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.Models;

namespace lansavik.WorkshopAssistant.ViewModels
{
	public abstract class BaseViewModel : INotifyPropertyChanged
	{
		private const bool ENABLE_NAVSTACK_LOGGING = true;

		public event PropertyChangedEventHandler PropertyChanged;

		private string				m_strLoadingText;
		private bool				m_blnLoadingIsVisible;



		public string LoadingText
		{
			get => m_strLoadingText;
			set
			{
				if (!Equals(m_strLoadingText, value))
				{
					m_strLoadingText = value;
					NotifyPropertyChanged(nameof(LoadingText));
				}
			}
		}

		public bool LoadingIsVisible
		{
			get => m_blnLoadingIsVisible;
			set
			{
				if (!Equals(m_blnLoadingIsVisible, value))
				{
					m_blnLoadingIsVisible = value;
					NotifyPropertyChanged(nameof(LoadingIsVisible));
				}
			}
		}

		protected virtual void Init(object initData) { }
		protected virtual void ReverseInit(object returnedData) { }
		protected virtual void OnBarcodeScanned(string strBarcode) { }
		protected virtual void OnLicenceStateUpdated() { }
		protected virtual void OnSyncStatusUpdated(SyncManager.SyncState ssState, string strSyncStatus) { }
		protected virtual void OnScreenTimeout() { }

		public virtual void OnAppearing() { }
		public virtual void OnDisappearing() { }



		protected void SetLoadingRunning(string strText)
		{
			LoadingText = strText;
			LoadingIsVisible = true;
		}

		/// <summary>
		/// Hides the indicator before clearing the text, so the text never shows blank while still
		/// visible.
		/// </summary>
		protected void SetLoadingComplete()
		{
			LoadingIsVisible = false;
			LoadingText = String.Empty;
		}

		protected void NotifyPropertyChanged([CallerMemberName] string strProperty = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strProperty));
		}

		protected async Task DisplayAlert(string title, string message, string cancel)
		{
			// With no top page the alert is silently skipped and the call returns immediately.
			Page currentActivePage = NavService.GetTop();
			if (currentActivePage != null)
				await currentActivePage.DisplayAlert(title, message, cancel);
		}

		protected async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
		{
			Page currentActivePage = NavService.GetTop();
			if (currentActivePage != null)
				return await currentActivePage.DisplayAlert(title, message, accept, cancel);
			// No page to show the alert on counts as the user declining.
			return false;
		}

		protected bool SetValue<T>(ref T tStore, T tNewVal, [CallerMemberName] string strProperty = null)
		{
			// object.Equals handles null on either side and boxes value types, so setting null
			// over null raises nothing.
			if (!Equals(tStore, tNewVal))
			{
				tStore = tNewVal;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strProperty));
				return true;
			}
			return false;
		}

		protected bool SetValueRef<T>(ref T tStore, T tNewVal, [CallerMemberName] string strProperty = null) where T : class
		{
			// Compares references only, so a different instance with equal contents still raises
			// PropertyChanged.
			if (tStore != tNewVal)
			{
				tStore = tNewVal;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strProperty));
				return true;
			}
			return false;
		}

		protected async Task PushPage<T>(object initData = null) where T : BaseView, new()
		{
			Page newPage = new T();
			newPage.Padding = 0;
			NavigationPage.SetHasNavigationBar(newPage, true);        // This is required as evidently something that the Nav stack reset previously does also affects this
			// Init runs before the push, so the view model has its data before the page first
			// appears.
			if (newPage.BindingContext is BaseViewModel vmPage)
				vmPage.Init(initData);
			await NavService.PushAsync(newPage);
		}

		protected async Task ReplacePage<T>(object initData = null) where T : BaseView, new()
		{
			// Capture the current top of the nav stack - this will be the page we replace
			Page pOldPage = NavService.GetCurrentPage();

			Page newPage = new T();
			newPage.Padding = 0;
			NavigationPage.SetHasNavigationBar(newPage, true);        // This is required as evidently something that the Nav stack reset previously does also affects this
			if (newPage.BindingContext is BaseViewModel vmPage)
				vmPage.Init(initData);
			await NavService.PushAsync(newPage);                    // New page goes on top

			// The old page is removed only after the push completes, so the stack never drops to
			// the old page's predecessor and the replace shows as one forward transition.
			NavService.Remove(pOldPage);                            // But remove the page BEFORE it. This will now do the swap we need
		}

		/// <summary>
		/// async void: callers cannot await this, and exceptions from the pop are not returned to
		/// them.
		/// </summary>
		protected async void PopToRoot()
		{
			await NavService.PopToRootAsync();
		}

		protected async Task PopToPage<T>(object returnedData = null) where T : BaseView, new()
		{
			// Search the page stack for an entry of type T. Start at the end because there
			// should never be more than one entry of type x

			List<Page> lstPageStack = NavService.GetPageStack();
			Page pValidPage = null;
			// Searching from the top means the nearest page of type T wins if more than one
			// exists; when none is found, nothing is popped and ReverseInit is not called.
			for (int nIndex = lstPageStack.Count - 1; nIndex >= 0; nIndex--)
			{
				if (lstPageStack[nIndex] is T)
				{
					pValidPage = lstPageStack[nIndex];
					break;
				}
			}

			if (pValidPage != null)
			{
				// ReverseInit runs before the pop, so the target view model already holds the
				// returned data when it becomes visible again.
				if (pValidPage.BindingContext is BaseViewModel vmPage)
					vmPage.ReverseInit(returnedData);
				await NavService.PopToPage(pValidPage);
			}
		}

		protected async Task PopPage(object returnedData = null)
		{
			// Locate the page that represents the previous state
			Page pValidPage = NavService.GetPreviousPage();
			
			// Pass back any return data and then pop the current page
			if (pValidPage != null)
			{
				// When there is no previous page (the current page is the root), nothing is popped
				// and the returned data is dropped.
				if (pValidPage.BindingContext is BaseViewModel vmPage)
					vmPage.ReverseInit(returnedData);
				await NavService.PopAsync();
			}
		}

		private static string GetCurrentNavStack()
		{
			// Used only for debugging
			List<string> lstStrings = new List<string>();
			foreach (Page pPage in NavService.GetPageStack())
			{
				if (pPage.BindingContext != null)
					lstStrings.Add(pPage.BindingContext.GetType().Name);
			}
			return String.Join("->", lstStrings.ToArray());
		}

		public static void DispatchBarcodeScan(string strBarcode)
		{
			// Scans can arrive off the UI thread; marshalling keeps page and view model access on
			// the main thread. Only the top page receives the scan.
			Device.BeginInvokeOnMainThread(() =>
			{
				Page topPage = NavService.GetTop();
				(topPage?.BindingContext as BaseViewModel)?.OnBarcodeScanned(strBarcode);
			});
		}

		public static void DispatchLicenceStateUpdated()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				List<Page> lstPages = NavService.GetPageStack();
				// Reversed so notifications run from the top page down to the root.
				lstPages.Reverse();

				// Notify the full page stack starting from the top just in case any viewmodel is in need of additional
				// feedback. Note that the effect of this notification should be strictly limited to changing visible
				//controls and NOT launching other functionality.

				foreach (Page pPage in lstPages)
				{
					if (pPage.BindingContext is BaseViewModel vmPage)
						vmPage.OnLicenceStateUpdated();
				}
			});
		}

		public static void DispatchSyncStatusUpdated(SyncManager.SyncState ssState, string strSyncStatus)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				// Send every page a notification, so they can add a little sync icon if they like
				List<Page> lstPages = NavService.GetPageStack();
				lstPages.Reverse();

				foreach (Page pPage in lstPages)
				{
					if (pPage.BindingContext is BaseViewModel vmPage)
						vmPage.OnSyncStatusUpdated(ssState, strSyncStatus);
				}
			});
		}

		public static void DispatchScreenTimeout()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				Page pCurrentPage = NavService.GetCurrentPage();
				// Only the current page is told of the timeout, not the rest of the stack.
				if (pCurrentPage?.BindingContext != null)
				{
					if (pCurrentPage.BindingContext is BaseViewModel vmPage)
						vmPage.OnScreenTimeout();
				}
			});
		}
	}
}

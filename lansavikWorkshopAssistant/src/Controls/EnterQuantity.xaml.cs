using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using lansavik.WorkshopAssistant.Helpers;

namespace lansavik.WorkshopAssistant.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EnterQuantity:ContentPage
	{
		#region Fields

		private Nullable<int> m_intMaxQuantity;
		private int m_intQuantity;
		private bool m_blnModified;

		private TaskCompletionSource<Nullable<int>> m_tcsCompletionSource;
		private bool m_blnTaskComplete;

		#endregion

		// Public.....................................................................

		#region Methods

		/// <summary>
		/// Request the user enter a quantity
		/// </summary>
		/// <param name="intMaxQuantity"></param>
		/// <param name="intQuantity"></param>
		/// <returns></returns>
		static public async Task<Nullable<int>> Invoke(Nullable<int> intMaxQuantity,Nullable<int> intQuantity=null)
		{
			EnterQuantity eqEntry=new EnterQuantity();

			// The completion source must exist before the page can appear or disappear, because
			// both OK and OnDisappearing complete it.
			eqEntry.m_tcsCompletionSource=new TaskCompletionSource<Nullable<int>>();
			eqEntry.SetMaxQuantity(intMaxQuantity);

			if(intQuantity!=null)
			{
				eqEntry.SetQuantity(intQuantity.Value);
			}

			await NavService.PushAsync(eqEntry);

			// Resolves to the confirmed quantity, or null if the page was left without pressing
			// OK.
			return await eqEntry.m_tcsCompletionSource.Task;
		}
		#endregion

		// Private....................................................................

		#region Constructors

		private EnterQuantity()
		{
			InitializeComponent();
		}
		#endregion

		#region Methods

		/// <summary>
		/// Handle the button click event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void butDigit1_Clicked(object sender,EventArgs e)
		{
			AddDigit("1");
		}

		/// <summary>
		/// Handle the button click event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void butDigit2_Clicked(object sender,EventArgs e)
		{
			AddDigit("2");
		}

		/// <summary>
		/// Handle the button click event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void butDigit3_Clicked(object sender,EventArgs e)
		{
			AddDigit("3");
		}

		/// <summary>
		/// Handle the button click event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void butDigit4_Clicked(object sender,EventArgs e)
		{
			AddDigit("4");
		}

		/// <summary>
		/// Handle the button click event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void butDigit5_Clicked(object sender,EventArgs e)
		{
			AddDigit("5");
		}

		/// <summary>
		/// Handle the button click event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void butDigit6_Clicked(object sender,EventArgs e)
		{
			AddDigit("6");
		}

		/// <summary>
		/// Handle the button click event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void butDigit7_Clicked(object sender,EventArgs e)
		{
			AddDigit("7");
		}

		/// <summary>
		/// Handle the button click event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void butDigit8_Clicked(object sender,EventArgs e)
		{
			AddDigit("8");
		}

		/// <summary>
		/// Handle the button click event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void butDigit9_Clicked(object sender,EventArgs e)
		{
			AddDigit("9");
		}

		/// <summary>
		/// Handle the button click event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void butClear_Clicked(object sender,EventArgs e)
		{
			// Clearing the entry disables OK through the text changed handler. It does not reset
			// m_blnModified, so the next digit is appended to the empty text.
			txtAmount.Text="";
		}

		/// <summary>
		/// Handle the button click event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void butDigit0_Clicked(object sender,EventArgs e)
		{
			AddDigit("0");
		}

		/// <summary>
		/// Handle the button click event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void butOk_Clicked(object sender,EventArgs e)
		{
			if(!m_blnTaskComplete)
			{
				// Set before the await so that a second tap during the pop cannot set the result
				// twice, which would make SetResult throw.
				m_blnTaskComplete=true;

				// The page is popped before the result is set. Popping raises OnDisappearing, and
				// m_blnTaskComplete is already true by then, so that handler does not complete the
				// task with null first.
				await NavService.PopAsync();
				m_tcsCompletionSource.SetResult(m_intQuantity);
			}
		}
		/// <summary>
		/// Handle the text changed event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void txtAmount_TextChanged(object sender,TextChangedEventArgs e)
		{
			// Enables OK only for a whole number from 1 up to the maximum when one is set.
			// TryParse also refreshes m_intQuantity, which is the value OK returns, so an empty or
			// unparsable entry leaves OK disabled. Text that overflows Int32 fails to parse.
			butOk.IsEnabled=txtAmount.Text != null&&txtAmount.Text.Length > 0
							&&Int32.TryParse(txtAmount.Text,out m_intQuantity)
							&&(m_intMaxQuantity==null||m_intQuantity <= m_intMaxQuantity.Value)
							&&m_intQuantity > 0;
		}
		/// <summary>
		/// Set the default quantity
		/// </summary>
		/// <param name="intQuantity"></param>
		private void SetQuantity(int intQuantity)
		{
			txtAmount.Text=Convert.ToString(intQuantity);
		}

		/// <summary>
		/// Set the maximum quantity that may be entered
		/// </summary>
		/// <param name="intMaxQuantity"></param>
		private void SetMaxQuantity(Nullable<int> intMaxQuantity)
		{
			m_intMaxQuantity=intMaxQuantity;

			// Only change the text if the value is empty
			if(m_intMaxQuantity!=null&&String.IsNullOrEmpty(txtAmount.Text))
			{
				txtAmount.Text=Convert.ToString(m_intMaxQuantity.Value);
			}
		}

		/// <summary>
		/// Add a digit to the display
		/// </summary>
		/// <param name="strDigit"></param>
		private void AddDigit(string strDigit)
		{
			// The first key press replaces the pre-filled text, whether it came from the default
			// or from the maximum, and later presses append to it.
			if(m_blnModified)
			{
				txtAmount.Text=txtAmount.Text==null ? strDigit : txtAmount.Text+strDigit;
			}
			else
			{
				txtAmount.Text=strDigit;
				m_blnModified=true;
			}
		}
		/// <summary>
		/// Handle the page disappearance
		/// </summary>
		protected override void OnDisappearing()
		{
			// Leaving the page by any other route, such as the back button, completes the task
			// with null so the awaiting caller is never left waiting.
			if(!m_blnTaskComplete)
			{
				m_blnTaskComplete=true;
				m_tcsCompletionSource.SetResult(null);
			}

			base.OnDisappearing();
		}
		#endregion
	}
}

using System;
using System.ComponentModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using lansavik.WorkshopAssistant;

namespace lansavik.WorkshopAssistant.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ShiftActionButton : ContentView
	{
		#region Bindable Properties

		/// <summary>
		/// The text attached to the button.
		/// </summary>
		public static BindableProperty TextProperty = BindableProperty.Create(
			"Text", typeof(string),
			typeof(MainMenuButton), null,
			BindingMode.TwoWay, propertyChanged: OnTextChanged);

		/// <summary>
		/// The command executed when the button is tapped.
		/// </summary>
		public static BindableProperty CommandProperty = BindableProperty.Create(
			"Command", typeof(Command),
			typeof(MainMenuButton), null,
			BindingMode.TwoWay, propertyChanged: OnCommandChanged);

		/// <summary>
		/// The command param passed to the command attached to the button.
		/// </summary>
		public static BindableProperty CommandParameterProperty = BindableProperty.Create(
			"CommandParameter", typeof(object),
			typeof(MainMenuButton), null,
			BindingMode.TwoWay, propertyChanged: OnCommandParameterChanged);

		/// <summary>
		/// The image displayed on the button.  This will be displayed if the button is enabled.
		/// </summary>
		public static BindableProperty ImageSourceProperty = BindableProperty.Create(
			"ImageSource", typeof(ImageSource),
			typeof(MainMenuButton), null,
			BindingMode.TwoWay, propertyChanged: OnImageSourceChanged);

		/// <summary>
		/// The image displayed on the button when inactive.  This will be displayed if the button is disabled.
		/// </summary>
		public static BindableProperty ImageSourceDisabledProperty = BindableProperty.Create(
			"ImageSourceDisabled", typeof(ImageSource),
			typeof(MainMenuButton), null,
			BindingMode.TwoWay, propertyChanged: OnImageSourceDisabledChanged);

		/// <summary>
		/// The text color of the button.  This will be used if the button is enabled.
		/// </summary>
		public static BindableProperty TextColorProperty = BindableProperty.Create(
			"TextColor", typeof(Object),
			typeof(MainMenuButton), Color.Black,
			BindingMode.TwoWay, propertyChanged: OnTextColorChanged);
		/// <summary>
		/// The text color of the button.  This will be used when the button is disabled.
		/// </summary>
		public static BindableProperty TextColorDisabledProperty = BindableProperty.Create(
			"TextColorDisabled", typeof(Object),
			typeof(MainMenuButton), Color.Gray,
			BindingMode.TwoWay, propertyChanged: OnTextColorDisabledChanged);

		#endregion

		#region Property Changed
		/// <summary>
		/// Called when the button text is changed.
		/// </summary>
		private static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
		{
			// A null or non-string value never reaches the label, so clearing Text leaves the old
			// caption showing.
			if (bindable is ShiftActionButton control && newValue is string text)
			{
				control.SetText(text);
			}
		}
		/// <summary>
		/// Called when the button command is changed.
		/// </summary>
		private static void OnCommandChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable is ShiftActionButton control)
			{
				control.SetCommand(newValue as Command);
			}
		}
		/// <summary>
		/// Called when the button's command parameter is changed.
		/// </summary>
		private static void OnCommandParameterChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable is ShiftActionButton control)
			{
				// The new parameter is not re-checked against CanExecute here; the image updates
				// only on the next command change or CanExecute event.
				control.SetCommandParameter(newValue);
			}
		}
		/// <summary>
		/// Called when the button's image source is changed.
		/// </summary>
		private static void OnImageSourceChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable is ShiftActionButton control)
			{
				control.SetImageSource(newValue as ImageSource);
			}
		}
		/// <summary>
		/// Called when the button's disabled image source is changed.
		/// </summary>
		private static void OnImageSourceDisabledChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable is ShiftActionButton control)
			{
				control.SetImageSourceDisabled(newValue as ImageSource);
			}
		}
		/// <summary>
		/// Called when the button's text color is changed.
		/// </summary>
		private static void OnTextColorChanged(BindableObject bindable, object oldValue, object newValue)
		{
			// Values that are not a Color are skipped, since the property is declared as Object.
			if (bindable is ShiftActionButton control
				&& newValue is Color newTextColor)
			{
				control.SetTextColor(newTextColor);
			}
		}
		/// <summary>
		/// Called when the button's disabled text color is changed.
		/// </summary>
		private static void OnTextColorDisabledChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable is ShiftActionButton control
				&& newValue is Color newTextColorDisabled)
			{
				control.SetTextColorDisabled(newTextColorDisabled);
			}
		}
		#endregion

		/// <summary>
		/// Whether or not the button is enabled.
		/// </summary>
		[DefaultValue(true)]
		public new Boolean IsEnabled
		{
			get { return (Boolean)GetValue(IsEnabledProperty); }
			set { SetValue(IsEnabledProperty, value); }
		}
		/// <summary>
		/// The text on the button.
		/// </summary>
		[DefaultValue((String) null)]
		public String Text
		{
			get { return (String)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}
		/// <summary>
		/// The command to execute when the button is tapped.
		/// </summary>
		[DefaultValue((Command) null)]
		public Command Command
		{
			get { return (Command)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}
		/// <summary>
		/// The parameter passed to the command when the button is tapped.
		/// </summary>
		[DefaultValue((Object) null)]
		public Object CommandParameter
		{
			get { return (Object)GetValue(CommandParameterProperty); }
			set { SetValue(CommandParameterProperty, value); }
		}
		/// <summary>
		/// The image source to be displayed when the button is enabled.
		/// </summary>
		[DefaultValue((ImageSource)null)]
		public ImageSource ImageSource
		{
			get { return (ImageSource)GetValue(ImageSourceProperty); }
			set { SetValue(ImageSourceProperty, value); }
		}
		/// <summary>
		/// The image source to be displayed when the button is disabled.
		/// </summary>
		[DefaultValue((ImageSource) null)]
		public ImageSource ImageSourceDisabled
		{
			get { return (ImageSource)GetValue(ImageSourceDisabledProperty); }
			set { SetValue(ImageSourceDisabledProperty, value); }
		}
		/// <summary>
		/// The color of the text when the button is enabled.
		/// </summary>
		[DefaultValue(typeof(Color), "Black")]
		public Color TextColor
		{
			get { return (Color)GetValue(TextColorProperty); }
			set { SetValue(TextColorProperty, value); }
		}
		/// <summary>
		/// The color of the text when the button is disabled.
		/// </summary>
		[DefaultValue(typeof(Color), "Gray")]
		public Color TextColorDisabled
		{
			get { return (Color)GetValue(TextColorDisabledProperty); }
			set { SetValue(TextColorDisabledProperty, value); }
		}

		/// <summary>
		/// Kept so its CanExecuteChanged handler can be detached when the command changes.
		/// </summary>
		Command m_cCommand;

		public ShiftActionButton()
		{
			InitializeComponent();
		}
		
		private void SetText(String strText )
		{
			lblText.Text = strText;
		}

		private void SetCommand( Command cCommand )
		{
			// All three recognizers get the command because the grid, the image and the label each
			// take taps separately.
			tgrTap1.Command = cCommand;
			tgrTap2.Command = cCommand;
			tgrTap3.Command = cCommand;

			// Detaches from the previous command first, so a replaced command no longer drives
			// this control's image.
			if( m_cCommand != null )
			{
				m_cCommand.CanExecuteChanged -= m_cCommand_CanExecuteChanged;
			}

			m_cCommand = cCommand;

			if( m_cCommand != null )
			{
				m_cCommand.CanExecuteChanged += m_cCommand_CanExecuteChanged;
			}

			// Re-evaluates CanExecute right away, so a command that cannot run shows the disabled
			// image as soon as it is bound.
			UpdateEnableState();
		}

		/// <summary>
		/// The same parameter goes to every recognizer, so a tap anywhere passes an identical
		/// value.
		/// </summary>
		private void SetCommandParameter( Object objCommandParameter )
		{
			tgrTap1.CommandParameter = objCommandParameter;
			tgrTap2.CommandParameter = objCommandParameter;
			tgrTap3.CommandParameter = objCommandParameter;
		}

		private void SetImageSource( ImageSource isImageSource )
		{
			// IsEnabled is the inherited view flag, not the command's CanExecute, so the image
			// shown here can differ from the one UpdateEnableState picks.
			if( IsEnabled )
			{
				iImage.Source = isImageSource;
			}
		}

		private void SetImageSourceDisabled( ImageSource isImageSourceDisabled )
		{
			// Takes effect only while IsEnabled is false; otherwise the new image waits for the
			// next CanExecute change.
			if (!IsEnabled)
			{
				iImage.Source = isImageSourceDisabled;
			}
		}

		/// <summary>
		/// Takes effect only while IsEnabled is true.
		/// </summary>
		private void SetTextColor( Color cTextColor )
		{
			if (IsEnabled)
			{
				lblText.TextColor = cTextColor;
			}
		}

		/// <summary>
		/// Takes effect only while IsEnabled is false.
		/// </summary>
		private void SetTextColorDisabled(Color cTextColorDisabled )
		{
			if (!IsEnabled)
			{
				lblText.TextColor = cTextColorDisabled;
			}
		}
		
		/// <summary>
		/// Called by the command whenever its CanExecute state may have changed.
		/// </summary>
		private void m_cCommand_CanExecuteChanged(object sender, EventArgs e)
		{
			UpdateEnableState();
		}

		private void UpdateEnableState()
		{
			// With no command bound, the image is left as it was, whatever the image and IsEnabled
			// settings say.
			if( m_cCommand != null )
			{
				// Only the image follows CanExecute; the text color and IsEnabled are not changed
				// here.
				if( m_cCommand.CanExecute( CommandParameter ) )
				{
					iImage.Source = ImageSource;
				}
				else
				{
					iImage.Source = ImageSourceDisabled;
				}
			}
		}
		
	}
}

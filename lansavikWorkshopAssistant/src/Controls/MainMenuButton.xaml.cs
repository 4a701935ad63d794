/*
 * A tappable menu control that shows an image over a label, and whose look follows whether its
 * bound command can run right now. Each bindable property's static change callback casts the
 * sender and calls an instance update. UpdateImage sets the label colour and picks the enabled or
 * disabled image from Command.CanExecute(CommandParameter). Assigning Command moves the
 * CanExecuteChanged subscription to the new command, so the visuals track it. A tap runs the
 * command only when it can execute at that moment.
 */
using lansavik.WorkshopAssistant.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuButton : ContentView
    {
        /// <summary>
        /// The command this control is subscribed to, kept apart from the bindable value so its
        /// handler can be removed when Command is replaced.
        /// </summary>
        Command m_cCommand;

        public static BindableProperty EnabledImageProperty =
            BindableProperty.Create(nameof(EnabledImage), typeof(string), typeof(MainMenuButton), propertyChanged: EnabledImagePropertyChanged);

        public static BindableProperty DisabledImageProperty =
            BindableProperty.Create(nameof(DisabledImage), typeof(string), typeof(MainMenuButton), propertyChanged: DisabledImagePropertyChanged);

        public static BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(MainMenuButton), propertyChanged: TextPropertyChanged);

        public static BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(Command), typeof(MainMenuButton), propertyChanged: CommandPropertyChanged);

        public static BindableProperty CommandParameterProperty =
			BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MainMenuButton), propertyChanged: CommandParameterPropertyChanged);

		public static BindableProperty TextColorEnabledProperty =
			BindableProperty.Create(nameof(TextColorEnabled), typeof(object), typeof(MainMenuButton), defaultValue: Color.Black, propertyChanged: TextColorPropertyChanged);

		public static BindableProperty TextColorDisabledProperty =
			BindableProperty.Create(nameof(TextColorDisabled), typeof(object), typeof(MainMenuButton), defaultValue: Color.Gray, propertyChanged: TextColorPropertyChanged);

        private static void EnabledImagePropertyChanged(BindableObject boObject, object objOldValue, object objNewValue)
        {
            ((boObject is MainMenuButton tButton) ? tButton : null)?.UpdateImage();
        }

        private static void DisabledImagePropertyChanged(BindableObject boObject, object objOldValue, object objNewValue)
        {
            ((boObject is MainMenuButton tButton) ? tButton : null)?.UpdateImage();
        }

        private static void TextPropertyChanged(BindableObject boObject, object objOldValue, object objNewValue)
        {
            ((boObject is MainMenuButton tButton) ? tButton : null)?.UpdateText();
        }

        private static void CommandPropertyChanged(BindableObject boObject, object objOldValue, object objNewValue)
        {
            ((boObject is MainMenuButton tButton) ? tButton : null)?.UpdateCommand(objNewValue as Command);
        }

        /// <summary>
        /// Changing the parameter redraws because the CanExecute result used by UpdateImage may
        /// depend on it.
        /// </summary>
        private static void CommandParameterPropertyChanged(BindableObject boObject, object objOldValue, object objNewValue)
        {
            ((boObject is MainMenuButton tButton) ? tButton : null)?.UpdateImage();
        }

        /// <summary>
        /// Both text colour properties share this callback, since UpdateImage applies the label
        /// colour together with the image.
        /// </summary>
        private static void TextColorPropertyChanged(BindableObject boObject, object objOldValue, object objNewValue)
        {
	        ((boObject is MainMenuButton tButton) ? tButton : null)?.UpdateImage();
		}

		public string EnabledImage
        {
            get { return (string)GetValue(EnabledImageProperty); }
            set { SetValue(EnabledImageProperty, value); }
        }

        public string DisabledImage
        {
            get { return (string)GetValue(DisabledImageProperty); }
            set { SetValue(DisabledImageProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Command Command
        {
            get { return (Command)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
	        get { return GetValue(CommandParameterProperty); }
	        set { SetValue(CommandParameterProperty, value); }
        }

	    public Color TextColorEnabled
	    {
		    get { return (Color)GetValue(TextColorEnabledProperty); }
		    set { SetValue(TextColorEnabledProperty, value); }
	    }

	    public Color TextColorDisabled
	    {
		    get { return (Color)GetValue(TextColorDisabledProperty); }
		    set { SetValue(TextColorDisabledProperty, value); }
	    }

		public MainMenuButton()
        {
            InitializeComponent();

            // No command is set yet at this point, so UpdateImage takes the disabled branch: gray
            // text by default and the disabled image, or no image.
            UpdateImage();
        }

        /// <summary>
        /// Keeps the base requested size but reports the label's minimum width and requested height
        /// as the minimum, so a tight layout cannot shrink the control below what its text needs.
        /// </summary>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            SizeRequest requestOriginal = base.OnMeasure(widthConstraint, heightConstraint);
            SizeRequest lTextMeasurement = lblText.Measure(widthConstraint, heightConstraint, MeasureFlags.None);

            return new SizeRequest(requestOriginal.Request, new Size(lTextMeasurement.Minimum.Width, lTextMeasurement.Request.Height));
        }

        private void UpdateImage()
        {
            // Returns without changing anything while either named child is missing, so callers
            // need no check of their own.
            if (lblText == null || iImage == null)
            {
                return;
            }

            // Enabled only when a command exists and accepts the current parameter; a command
            // whose CanExecute returns false gets the disabled colour and image just as a null
            // command does.
            if ((Command != null) && Command.CanExecute(CommandParameter))
            {
	            lblText.TextColor = TextColorEnabled;

				if (EnabledImage != null)
                {
                    iImage.Source = EnabledImage.GetImage();
                }
                else
                {
                    // A null image name clears the source rather than leaving the previous state's
                    // picture visible.
                    iImage.Source = null;
                }
            }
            else
            {
	            lblText.TextColor = TextColorDisabled;

	            if (DisabledImage != null)
                {
                    iImage.Source = DisabledImage.GetImage();
                }
                else
                {
                    iImage.Source = null;
                }
            }
        }

        private void UpdateText()
        {
            lblText.Text = Text;
        }

        private void UpdateCommand(Command cCommand)
        {
            // Detach from the old command first, so a replaced command no longer triggers redraws
            // of this control.
            if (m_cCommand != null)
            {
                m_cCommand.CanExecuteChanged -= m_cCommand_CanExecuteChanged;
            }

            m_cCommand = cCommand;

            if (m_cCommand != null)
            {
                m_cCommand.CanExecuteChanged += m_cCommand_CanExecuteChanged;
            }

            // Redraw at once, because the new command, or its absence, may change the enabled
            // state.
            UpdateImage();
        }

        private void m_cCommand_CanExecuteChanged(object sender, EventArgs e)
        {
            // Keeps the visuals current whenever the command reports that its CanExecute result
            // may have changed.
            UpdateImage();
        }

        private void tgrTap_Tapped(object sender, EventArgs e)
        {
	        // A null Command yields false through the null-coalescing operator, so tapping does
	        // nothing. CanExecute is checked again at tap time rather than relying on the state
	        // last drawn.
	        bool bCanExecute = Command?.CanExecute(CommandParameter) ?? false;

            if (bCanExecute)
            {
                Command.Execute(CommandParameter);
            }
        }
    }
}

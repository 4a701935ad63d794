/*
 * A reusable tappable view that shows an image and a job count. Each bindable property has a
 * static change callback that casts the bindable object back to this control and forwards the new
 * value to a private setter. Each setter writes straight onto elements named in the XAML: the
 * image, five tap gesture recognizers, the count label and the layout that holds it. The callbacks
 * run only when a property's value actually changes, so what is shown before then comes from the
 * markup and the constructor.
 */
using System.ComponentModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobCountButton : ContentView
    {
        /// <summary>
        /// Each of these registrations names its callback, which is how a value set through a
        /// binding or a property setter reaches the visual elements.
        /// </summary>
        public static BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(ImageSource), typeof(JobCountButton), null, propertyChanged: OnSourceChanged);
        public static BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(Command), typeof(JobCountButton), null, propertyChanged: OnCommandChanged);
        public static BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(JobCountButton), null, propertyChanged: OnCommandParameterChanged);
        public static BindableProperty JobCountProperty = BindableProperty.Create("JobCount", typeof(int), typeof(JobCountButton), null, propertyChanged: OnJobCountChanged);
        public static BindableProperty ShowCountProperty = BindableProperty.Create("ShowCount", typeof(bool), typeof(JobCountButton), true, propertyChanged: OnShowCountChanged);

        private static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var voThis = bindable as JobCountButton;

            if (voThis != null)
            {
                // A null source clears the image. A value that is neither null nor an ImageSource
                // falls through both branches and leaves the current image in place.
                if (newValue == null)
                {
                    voThis.SetSource(null);
                }
                else if (newValue is ImageSource)
                {
                    voThis.SetSource(newValue as ImageSource);
                }
            }
        }

        /// <summary>
        /// This component-model attribute is metadata only. The actual default comes from the
        /// BindableProperty registration above.
        /// </summary>
        [DefaultValue(null)]
        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private static void OnCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var voThis = bindable as JobCountButton;

            if (voThis != null)
            {
                if (newValue == null)
                {
                    voThis.SetCommand(null);
                }
                else if (newValue is Command)
                {
                    voThis.SetCommand(newValue as Command);
                }
            }
        }

        [DefaultValue(null)]
        public Command Command
        {
            get { return (Command)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        private static void OnCommandParameterChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var voThis = bindable as JobCountButton;

            if (voThis != null)
            {
                // The parameter is forwarded with no type check, and null is passed through as
                // well.
                voThis.SetCommandParameter(newValue);
            }
        }

        [DefaultValue(null)]
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        private static void OnJobCountChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var voThis = bindable as JobCountButton;

            // Only an int updates the label. For example, setting JobCount to 3 ends in
            // SetJobCount writing "3".
            if ((voThis != null) && (newValue is int))
            {
                int intValue = (int)newValue;

                voThis.SetJobCount(intValue);
            }
        }

        [DefaultValue(0)]
        public int JobCount
        {
            get { return (int)GetValue(JobCountProperty); }
            set { SetValue(JobCountProperty, value); }
        }

        private static void OnShowCountChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var voThis = bindable as JobCountButton;

            if ((voThis != null) && (newValue is bool))
            {
                bool blnValue = (bool)newValue;

                voThis.SetShowCount(blnValue);
            }
        }

        [DefaultValue(true)]
        public bool ShowCount
        {
            get { return (bool)GetValue(ShowCountProperty); }
            set { SetValue(ShowCountProperty, value); }
        }

        public JobCountButton()
        {
            InitializeComponent();

            // The label shows "0" before any count change has reached SetJobCount.
            lblCount.Text = "0";
        }

        private void SetSource(ImageSource isSource)
        {
            iImage.Source = isSource;
        }

        private void SetCommand(Command cCommand)
        {
            // The same command goes to all five recognizers, so a tap on any of the regions they
            // are attached to runs it.
            tgrTap1.Command = cCommand;
            tgrTap2.Command = cCommand;
            tgrTap3.Command = cCommand;
            tgrTap4.Command = cCommand;
            tgrTap5.Command = cCommand;
        }

        private void SetCommandParameter(object objParameter)
        {
            // This matches SetCommand, so every recognizer invokes the command with the same
            // parameter.
            tgrTap1.CommandParameter = objParameter;
            tgrTap2.CommandParameter = objParameter;
            tgrTap3.CommandParameter = objParameter;
            tgrTap4.CommandParameter = objParameter;
            tgrTap5.CommandParameter = objParameter;
        }

        private void SetJobCount(int intJobCount)
        {
            lblCount.Text = intJobCount.ToString();
        }

        private void SetShowCount(bool blnShow)
        {
            // This hides or shows the whole layout holding the count, not just the label's text.
            slCount.IsVisible = blnShow;
        }
    }
}

/*
 * Launcher activity that shows the splash screen and starts crash reporting, then on resume
 * launches MainActivity and finishes itself. NoHistory and Finish keep it off the back stack.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.SplashScreen;
using Application = Android.App.Application;

namespace lansavik.WorkshopAssistant.Droid
{
	[Activity(Label = "MELREMEX Workshop",
			  Icon = "@mipmap/icon",
			  RoundIcon = "@mipmap/icon_round",
			  Name = "lansavik.WorkshopAssistant.Droid.SplashActivity",
			  Theme = "@style/MainTheme.Splash",
			  MainLauncher = true,
			  ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
			  NoHistory = true)]
	public class SplashActivity : Activity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			// Installed before base.OnCreate, as the AndroidX splash-screen library requires.
			SplashScreen.InstallSplashScreen(this);

			base.OnCreate(savedInstanceState);

			Platform.CrashManager.Init(ApplicationContext?.PackageName);
		}

		protected override void OnResume()
		{
			base.OnResume();

			var lintent = new Android.Content.Intent(Application.Context, typeof(MainActivity));
			// If MainActivity is already in the task, ClearTop removes the activities above it
			// instead of stacking a new copy.
			lintent.SetFlags(Android.Content.ActivityFlags.ClearTop);
			StartActivity(lintent);

			Finish();
		}

		/// <summary>
		/// The empty override ignores the back button while the splash is showing.
		/// </summary>
		public override void OnBackPressed() { }
	}
}

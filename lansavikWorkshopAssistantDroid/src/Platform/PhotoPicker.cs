/*
 * Opens the system chooser for any image type. It returns a task that completes only when
 * MainActivity sets a result on the completion source stored here for request code PickImageId.
 */
using System.Threading.Tasks;
using Android.Content;

using Application = Android.App.Application;
using lansavik.WorkshopAssistant.Interfaces;

namespace lansavik.WorkshopAssistant.Droid.Platform
{
	public class PhotoPicker : IPhotoPicker
	{
		public Task<(string contentType, byte[] image)> PickPhoto()
		{
			var pFilterIntent = new Intent();
			pFilterIntent.SetType("image/*");
			pFilterIntent.SetAction(Intent.ActionGetContent);

			MainActivity.Instance.PickImageTaskCompletionSource = new TaskCompletionSource<(string contentType, byte[] image)>();

			MainActivity.Instance.StartActivityForResult(
				Intent.CreateChooser(pFilterIntent, "Select Picture"),
				MainActivity.PickImageId);

			return MainActivity.Instance.PickImageTaskCompletionSource.Task;
		}
	}
}

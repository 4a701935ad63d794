/*
 * Decodes encoded image bytes into Android bitmaps to report their size, scale them, or re-encode
 * them as JPEG at quality 80. Each method does its work synchronously and returns an
 * already-completed task. Bitmaps and streams are disposed before the method returns.
 */
using Android.Graphics;
using System.IO;
using lansavik.WorkshopAssistant.Interfaces;
using System.Threading.Tasks;

namespace lansavik.WorkshopAssistant.Droid.Platform
{
	public class ImageHandling : IImageHandling
	{
		public Task<(int width, int height)> GetImageSize(byte[] abytImage)
		{
			using (Bitmap bmpImage = BitmapFactory.DecodeByteArray(abytImage, 0, abytImage.Length))
			{
				return Task.FromResult((bmpImage.Width, bmpImage.Height));
			}
		}

		public Task<(string contentType, byte[] image)> ResizeImage(byte[] abytImage, int intWidth, int intHeight)
		{
			using (Bitmap bmpImage = BitmapFactory.DecodeByteArray(abytImage, 0, abytImage.Length))
			{
				// Scales to exactly the requested width and height without keeping the aspect
				// ratio. Passing false turns off bilinear filtering.
				using (Bitmap bmpScaled = Bitmap.CreateScaledBitmap(bmpImage, intWidth, intHeight, false))
				{
					using (MemoryStream ms = new MemoryStream())
					{
						bmpScaled.Compress(Bitmap.CompressFormat.Jpeg, 80, ms);

						// The content type is fixed to match the JPEG format used in Compress.
						return Task.FromResult(("image/jpeg", ms.ToArray()));
					}
				}
			}
		}

		public Task<byte[]> ConvertToJpeg(byte[] abytSource)
		{
			using (Bitmap bmpImage = BitmapFactory.DecodeByteArray(abytSource, 0, abytSource.Length))
			{
				using (MemoryStream ms = new MemoryStream())
				{
					bmpImage.Compress(Bitmap.CompressFormat.Jpeg, 80, ms);

					return Task.FromResult(ms.ToArray());
				}
			}
		}
	}
}

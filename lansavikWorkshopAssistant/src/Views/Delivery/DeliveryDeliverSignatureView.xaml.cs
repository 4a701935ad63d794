/*
 * Keeps the delivery's signature in step with the signature pad. Whenever a stroke finishes or the
 * pad is cleared, the pad's drawing is rendered as PNG and stored, with its MIME type, on the
 * bound view model's Delivery. Both values are set to null when the pad returns no image stream.
 */
using lansavik.WorkshopAssistant.ViewModels.Delivery;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Views.Delivery
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DeliveryDeliverSignatureView : BaseView
	{
		public DeliveryDeliverSignatureView ()
		{
			InitializeComponent ();
        }

        private async void spvSignature_StrokeCompleted(object sender, EventArgs e)
        {
            // Save the signature image
            await SaveSignatureImage();
        }

        /// <summary>
        /// Clearing runs the same save, so the stored signature follows the pad after it is wiped.
        /// </summary>
        private async void spvSignature_Cleared(object sender, EventArgs e)
        {
            // Save the signature image
            await SaveSignatureImage();
        }

        private async Task SaveSignatureImage()
        {
            byte[] abytSignatureBytes = null;

            // The pad's stream is copied into this buffer so ToArray can return the whole PNG as
            // one array.
            using (System.IO.MemoryStream msSignature = new System.IO.MemoryStream())
            {
                System.IO.Stream strmSignature = await this.spvSignature.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png, true, true);
                if (strmSignature != null)
                {
                    await strmSignature.CopyToAsync(msSignature);
                    abytSignatureBytes = msSignature.ToArray();
                }
            }

            // The binding context must be a DeliveryDeliverSignatureViewModel with a non-null
            // Delivery; otherwise the cast yields null and these assignments throw.
            if (abytSignatureBytes != null)
            {
                (this.BindingContext as DeliveryDeliverSignatureViewModel).Delivery.SignatureBytes = abytSignatureBytes;
                (this.BindingContext as DeliveryDeliverSignatureViewModel).Delivery.SignatureMimeType = "image/png";
            }
            else
            {
                (this.BindingContext as DeliveryDeliverSignatureViewModel).Delivery.SignatureBytes = null;
                (this.BindingContext as DeliveryDeliverSignatureViewModel).Delivery.SignatureMimeType = null;
            }
        }
    }
}

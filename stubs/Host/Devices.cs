// Stand-in for the Android platform classes (002 src/Platform, registered by the activity before the
// app starts) and the devices behind them: images done with SkiaSharp where Android uses its Bitmap
// class, the gallery and the camera (a picture named by `photo PATH`), a built-in barcode scanner
// (`scan CODE`), the camera scanner view, the signature pad (`sign`), the PDF viewer, the carousel,
// the cover flow and pinch-zoom pictures (printed with their sizes), whose renderers would draw them
// and catch the user's touches.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using lansavik.WorkshopAssistant.Droid.Platform;
using lansavik.WorkshopAssistant.Interfaces;
using SkiaSharp;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Host
{
    /// <summary>IImageHandling as 002's ImageHandling does it (decode, scale to the given size, JPEG at quality 80).</summary>
    public class ImageHandling : IImageHandling
    {
        public Task<(int Width, int Height)> GetImageSize(byte[] abytImage)
        {
            using (SKBitmap bmpImage = Decode(abytImage))
                return Task.FromResult((bmpImage.Width, bmpImage.Height));
        }

        public Task<(string ImageType, byte[] Image)> ResizeImage(byte[] abytImage, int intWidth, int intHeight)
        {
            using (SKBitmap bmpImage = Decode(abytImage))
            using (SKBitmap bmpScaled = bmpImage.Resize(new SKImageInfo(intWidth, intHeight), SKFilterQuality.Low))
                return Task.FromResult(("image/jpeg", Jpeg(bmpScaled)));
        }

        public Task<byte[]> ConvertToJpeg(byte[] abytSource)
        {
            using (SKBitmap bmpImage = Decode(abytSource))
                return Task.FromResult(Jpeg(bmpImage));
        }

        static SKBitmap Decode(byte[] abytImage) => SKBitmap.Decode(abytImage) ?? throw new ArgumentException("The bytes are not an image.");

        static byte[] Jpeg(SKBitmap bmpImage)
        {
            using (SKImage img = SKImage.FromBitmap(bmpImage))
            using (SKData dat = img.Encode(SKEncodedImageFormat.Jpeg, 80))
                return dat.ToArray();
        }

        /// <summary>The MIME type the content resolver would report for a picture file.</summary>
        public static string MimeType(byte[] abytImage)
        {
            using (SKCodec codec = SKCodec.Create(new MemoryStream(abytImage)))
                return codec == null ? "application/octet-stream" : "image/" + codec.EncodedFormat.ToString().ToLowerInvariant();
        }
    }

    /// <summary>
    /// IPhotoPicker: the gallery. As on Android, the pick stays open until the user chooses: here with
    /// `photo PATH` (or `back`, which cancels). A picture named before the gallery opened is taken at once.
    /// </summary>
    public class Gallery : IPhotoPicker
    {
        public Task<(string ImageType, byte[] Image)> PickPhoto()
        {
            string strNext = Xamarin.Essentials.MediaPicker.NextPhotoPath;
            if (strNext != null)
            {
                Xamarin.Essentials.MediaPicker.NextPhotoPath = null;
                return Task.FromResult(Read(strNext));
            }
            var tcs = new TaskCompletionSource<(string, byte[])>(TaskCreationOptions.RunContinuationsAsynchronously);
            Phone.Dialogs.Add(new Dialog
            {
                Kind = "gallery", Title = "Select Picture", Message = "photo PATH picks a picture, back cancels", Buttons = new string[0],
                Answer = s =>
                {
                    string strPath = s.StartsWith("photo ", StringComparison.OrdinalIgnoreCase) ? s.Substring(6).Trim() : null;
                    if (strPath == null) return "pick a picture with: photo PATH (or back)";
                    if (!File.Exists(strPath)) return $"no file {strPath}";
                    tcs.SetResult(Read(strPath));
                    return null;
                },
                Cancel = () => tcs.SetResult((null, null))
            });
            return tcs.Task;
        }

        static (string, byte[]) Read(string strPath)
        {
            byte[] abyt = File.ReadAllBytes(strPath);
            return (ImageHandling.MimeType(abyt), abyt);
        }
    }

    /// <summary>IHardwareScanner: a scanner built into the phone; `scan CODE` is a press of its trigger.</summary>
    public class HardwareScanner : IHardwareScanner
    {
        public static HardwareScanner Instance { get; private set; }
        bool m_blnOpen;

        public HardwareScanner() { Instance = this; }

        public bool ScannerPresent() => true;
        public void OpenScanner() => m_blnOpen = true;
        public void CloseScanner() => m_blnOpen = false;
        public event BarcodeScannedDelegate BarcodeScanned;

        /// <summary>False when the app has not opened the scanner.</summary>
        public bool Scan(string strBarcode)
        {
            if (!m_blnOpen) return false;
            BarcodeScanned?.Invoke(strBarcode);
            return true;
        }
    }

    public static class Devices
    {
        /// <summary>The platform classes the app asks DependencyService for, as the activity registers them.</summary>
        public static void Register()
        {
            DependencyService.Register<IImageHandling, ImageHandling>();
            DependencyService.Register<IPhotoPicker, Gallery>();
            DependencyService.Register<IUserActivity, UserActivity>();
            DependencyService.Register<IHardwareScanner, HardwareScanner>();
            Phone.Shown += RaiseLoaded;
        }

        static readonly ConditionalWeakTable<VisualElement, object> ms_loaded = new ConditionalWeakTable<VisualElement, object>();

        /// <summary>The LifecycleEffect's Loaded, once per element, when its page is first shown.</summary>
        static void RaiseLoaded(Page p)
        {
            foreach (var ve in Descendants(p).OfType<VisualElement>())
                foreach (var le in ve.Effects.OfType<Xamarin.CommunityToolkit.Effects.LifecycleEffect>().ToList())
                    if (!ms_loaded.TryGetValue(ve, out _))
                    {
                        ms_loaded.Add(ve, null);
                        le.RaiseLoaded(ve);
                    }
        }

        internal static IEnumerable<Element> Descendants(Element e)
        {
            if (e == null) yield break;
            yield return e;
            var lst = ((IElementController)e).LogicalChildren.ToList();
            if (e is ContentPage cp && !lst.Contains(cp.Content)) lst.Add(cp.Content);
            if (e is ContentView cv && !lst.Contains(cv.Content)) lst.Add(cv.Content);
            foreach (var child in lst)
                foreach (var d in Descendants(child)) yield return d;
        }
    }

    public partial class Screen
    {
        partial void AddDeviceCommands(Dictionary<string, Func<string, string>> commands)
        {
            BeforeCommand = UserActivity.DispatchUserActivity;   // as the activity does on every touch
            commands["scan"] = Scan;
            commands["photo"] = Photo;
            commands["sign"] = _ => Phone.Main.Invoke(Sign);
        }

        /// <summary>A camera scanner on screen reads the code; otherwise the built-in scanner does.</summary>
        static string Scan(string strCode)
        {
            if (strCode.Length == 0) return "scan what? scan CODE";
            return Phone.Main.Invoke(() =>
            {
                var zsv = Devices.Descendants(Phone.TopPage).OfType<ZXing.Net.Mobile.Forms.ZXingScannerView>().FirstOrDefault(v => v.IsVisible);
                if (zsv != null) return zsv.RaiseScanResult(strCode) ? null : "the camera scanner is not scanning";
                if (HardwareScanner.Instance == null || !HardwareScanner.Instance.Scan(strCode)) return "the barcode scanner is not open";
                return null;
            });
        }

        /// <summary>The next camera or gallery picture.</summary>
        static string Photo(string strPath)
        {
            if (strPath.Length == 0) return "photo PATH";
            if (!File.Exists(strPath)) return $"no file {strPath}";
            Xamarin.Essentials.MediaPicker.NextPhotoPath = strPath;
            return $"(the next picture taken or picked is {strPath})";
        }

        /// <summary>A picture made from bytes as the renderer would draw it: its size in pixels, or "no picture".</summary>
        static string Picture(StreamImageSource sis)
        {
            using (Stream st = sis.Stream(System.Threading.CancellationToken.None).GetAwaiter().GetResult())
            {
                if (st == null) return "no picture";
                var ms = new MemoryStream();
                st.CopyTo(ms);
                using (SKCodec codec = SKCodec.Create(new MemoryStream(ms.ToArray())))
                    return codec == null ? $"not a picture ({ms.Length} bytes)" : $"picture {codec.Info.Width}x{codec.Info.Height}";
            }
        }

        /// <summary>The pictures an item's template shows for it (a carousel's thumbnails).</summary>
        static string ItemPictures(DataTemplate dt, object o)
        {
            object content = dt?.CreateContent();
            View v = content as View ?? (content as ViewCell)?.View;
            if (v == null) return "";
            v.BindingContext = o;
            return string.Concat(Devices.Descendants(v).OfType<Image>().Where(im => im.Source is StreamImageSource).Select(im => " · " + Picture((StreamImageSource)im.Source)));
        }

        /// <summary>A stroke on the signature pad on screen: a line of handwriting across it, below the strokes already there.</summary>
        static string Sign()
        {
            var spv = Devices.Descendants(Phone.TopPage).OfType<SignaturePad.Forms.SignaturePadView>().FirstOrDefault(v => v.IsVisible && v.IsEnabled);
            if (spv == null) return "no signature pad on this screen";
            int intLine = spv.Strokes.Count();
            double dblTop = 30 + 40 * intLine;
            spv.AddStroke(Enumerable.Range(0, 60).Select(i => new Point(20 + i * 4, dblTop + 12 * Math.Sin(i / 3.0) + (i % 7 == 0 ? 6 : 0))));
            return null;
        }

        partial void WalkDevice(Element e, ref bool blnDone)
        {
            switch (e)
            {
                case ZXing.Net.Mobile.Forms.ZXingScannerView zsv:
                    AddItem("camera", zsv.IsScanning && zsv.IsAnalyzing ? "barcode camera, scanning (scan CODE)" : "barcode camera, stopped", zsv.IsEnabled);
                    break;
                case SignaturePad.Forms.SignaturePadView spv:
                    int n = spv.Strokes.Count();
                    AddItem("sign", (n == 0 ? "signature pad, blank" : $"signature pad, {n} stroke(s)") + " (sign: a stroke; tap: its Clear link)", spv.IsEnabled, Do(_ => spv.Clear()));
                    break;
                case Syncfusion.SfPdfViewer.XForms.SfPdfViewer pdf:
                    int intNotes;
                    using (var sr = new StreamReader(pdf.ExportAnnotations(Syncfusion.Pdf.Parsing.AnnotationDataFormat.Json)))
                        intNotes = Newtonsoft.Json.Linq.JArray.Parse(sr.ReadToEnd()).Count;
                    AddItem("pdf", (pdf.Document == null ? "PDF viewer, no document" : $"PDF viewer, {pdf.Document.Length} bytes, {intNotes} annotation(s)") + " (type: add an annotation; tap: Save)", pdf.IsEnabled,
                        _ => pdf.TapSaveButton() ? null : "the viewer has nothing to save",
                        s => pdf.Document == null ? "no document" : Do(pdf.AddAnnotation)(s));
                    break;
                case Syncfusion.SfCarousel.XForms.SfCarousel car:
                    int i = 0;
                    foreach (object o in car.ItemsSource ?? new object[0])
                    {
                        int intIndex = i++;
                        AddItem("row", $"carousel item {intIndex + 1}{(intIndex == car.SelectedIndex ? " (shown)" : "")}{ItemPictures(car.ItemTemplate, o)}", car.IsEnabled, Do(_ => car.SelectedIndex = intIndex));
                    }
                    break;
                case PanCardView.CoverFlowView cfv:   // a swipe to an item selects it
                    int j = 0;
                    foreach (object o in cfv.ItemsSource ?? new object[0])
                    {
                        int intIndex = j++;
                        AddItem("row", $"cover flow item {intIndex + 1}{(intIndex == cfv.SelectedIndex ? " (shown)" : "")}{ItemPictures(cfv.ItemTemplate, o)}", cfv.IsEnabled, Do(_ => cfv.SelectedIndex = intIndex));
                    }
                    break;
                case ContentView cv when cv.Content is Image img && cv.GestureRecognizers.OfType<PinchGestureRecognizer>().Any():
                    AddItem("image", (img.Source is StreamImageSource sis ? Picture(sis) : "no picture") + " (pinch to zoom)", cv.IsEnabled);
                    break;
                default:
                    return;
            }
            blnDone = true;
        }
    }
}

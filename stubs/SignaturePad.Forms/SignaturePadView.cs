// Stand-in for the Xamarin.Controls.SignaturePad.Forms package (SignaturePad.Forms), which NuGet
// does not serve here. Catching the finger is the renderer's part, so the phone hands over each
// stroke through AddStroke; the view keeps the strokes and draws them into a PNG or JPEG image
// with SkiaSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat
    {
        Png,
        Jpeg
    }

    public class SignaturePadView : View
    {
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(SignaturePadView), 2f);
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SignaturePadView), Color.Black);

        private readonly List<Point[]> m_lstStrokes = new List<Point[]>();

        public event EventHandler StrokeCompleted;
        public event EventHandler Cleared;

        public float StrokeWidth
        {
            get => (float)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        public IEnumerable<IEnumerable<Point>> Strokes => m_lstStrokes.Select(apt => (IEnumerable<Point>)apt).ToList();

        public bool IsBlank => m_lstStrokes.Count == 0;

        /// <summary>What a finger drawing on the pad does: adds one stroke and raises StrokeCompleted.</summary>
        public void AddStroke(IEnumerable<Point> points)
        {
            Point[] aptStroke = points.ToArray();
            if (aptStroke.Length == 0)
            {
                return;
            }

            m_lstStrokes.Add(aptStroke);
            StrokeCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>What the pad's clear link does: removes every stroke and raises Cleared.</summary>
        public void Clear()
        {
            m_lstStrokes.Clear();
            Cleared?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The strokes drawn as an image, or null when the pad is blank. Cropped, the image is the
        /// strokes' bounds; otherwise it is the pad's size (or the strokes' extent while the pad has none).
        /// A PNG has a clear background; a JPEG, which has no transparency, the pad's background colour or white.
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, bool shouldCrop = true, bool keepAspectRatio = true)
        {
            if (IsBlank)
            {
                return Task.FromResult<Stream>(null);
            }

            float fltPad = Math.Max(StrokeWidth, 1f);
            IEnumerable<Point> ptsAll = m_lstStrokes.SelectMany(apt => apt);
            SKRect rctBounds;
            if (shouldCrop)
            {
                rctBounds = new SKRect((float)ptsAll.Min(pt => pt.X) - fltPad, (float)ptsAll.Min(pt => pt.Y) - fltPad,
                                       (float)ptsAll.Max(pt => pt.X) + fltPad, (float)ptsAll.Max(pt => pt.Y) + fltPad);
            }
            else
            {
                rctBounds = new SKRect(0, 0,
                                       Width > 0 ? (float)Width : (float)ptsAll.Max(pt => pt.X) + fltPad,
                                       Height > 0 ? (float)Height : (float)ptsAll.Max(pt => pt.Y) + fltPad);
            }

            int intWidth = Math.Max(1, (int)Math.Ceiling(rctBounds.Width));
            int intHeight = Math.Max(1, (int)Math.Ceiling(rctBounds.Height));

            using (SKSurface sfcSurface = SKSurface.Create(new SKImageInfo(intWidth, intHeight, SKColorType.Rgba8888, SKAlphaType.Premul)))
            using (SKPaint pntStroke = new SKPaint
            {
                Color = ToSKColor(StrokeColor),
                StrokeWidth = StrokeWidth,
                Style = SKPaintStyle.Stroke,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round,
                IsAntialias = true
            })
            {
                SKCanvas cnvCanvas = sfcSurface.Canvas;
                cnvCanvas.Clear(format == SignatureImageFormat.Jpeg
                    ? (BackgroundColor.A > 0 ? ToSKColor(BackgroundColor) : SKColors.White)
                    : SKColors.Transparent);
                cnvCanvas.Translate(-rctBounds.Left, -rctBounds.Top);

                foreach (Point[] aptStroke in m_lstStrokes)
                {
                    using (SKPath pthStroke = new SKPath())
                    {
                        pthStroke.MoveTo((float)aptStroke[0].X, (float)aptStroke[0].Y);
                        // A single touch still leaves a dot.
                        if (aptStroke.Length == 1)
                        {
                            pthStroke.LineTo((float)aptStroke[0].X, (float)aptStroke[0].Y);
                        }
                        foreach (Point ptPoint in aptStroke.Skip(1))
                        {
                            pthStroke.LineTo((float)ptPoint.X, (float)ptPoint.Y);
                        }
                        cnvCanvas.DrawPath(pthStroke, pntStroke);
                    }
                }

                using (SKImage imgImage = sfcSurface.Snapshot())
                using (SKData datEncoded = imgImage.Encode(format == SignatureImageFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, 100))
                {
                    return Task.FromResult<Stream>(new MemoryStream(datEncoded.ToArray()));
                }
            }
        }

        private static SKColor ToSKColor(Color clrColor)
        {
            return new SKColor((byte)(clrColor.R * 255), (byte)(clrColor.G * 255), (byte)(clrColor.B * 255), (byte)(clrColor.A * 255));
        }
    }
}

/*
 * Lets its Content be zoomed by pinching and moved by panning. A pinch or pan gesture recognizer
 * feeds each gesture through start, running and completed or canceled steps. Zoom never goes below
 * 1. Translation is clamped so the top-left of the scaled content never moves into the container,
 * and the far edge never moves past the content's unscaled size. Offsets are stored only when a
 * gesture completes, and a canceled gesture puts back the stored offsets and the scale it started
 * with. A pan and a pinch never run at the same time: starting one clears the other's can flag
 * until it ends.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace lansavik.WorkshopAssistant.Controls
{
    public class PinchZoomPanContainer : ContentView
    {
        /// <summary>
        /// Current zoom factor, kept at 1 or more by ContinueGestureScale.
        /// </summary>
        private double m_dblScale = 1.0;
        /// <summary>
        /// Content.Scale as it was at gesture start. It is used in the zoom maths and restored on
        /// cancel.
        /// </summary>
        private double m_dblStartScale = 1.0;
        /// <summary>
        /// Translation saved when the last gesture completed; pan totals and zoom shifts are
        /// measured from it.
        /// </summary>
        private double m_dblXOffset = 0;
        private double m_dblYOffset = 0;
        private bool m_blnIsPanning = false;
        private bool m_blnIsZooming = false;
        /// <summary>
        /// Cleared by a starting pinch so pan events are ignored until the pinch ends. m_blnCanZoom
        /// works the same way for pans.
        /// </summary>
        private bool m_blnCanPan = true;
        private bool m_blnCanZoom = true;

        public PinchZoomPanContainer()
        {
            PinchGestureRecognizer pgrPinchGesture = new PinchGestureRecognizer();
            pgrPinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pgrPinchGesture);


            PanGestureRecognizer pgrPanGesture = new PanGestureRecognizer();
            pgrPanGesture.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(pgrPanGesture);
        }

        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    {
                        if (m_blnCanPan)
                        {
                            StartGesture();

                            m_blnCanZoom = false;
                            m_blnIsPanning = true;
                        }
                    }
                    break;
                case GestureStatus.Running:
                    {
                        if (m_blnIsPanning)
                        {
                            ContinueGesturePan(e.TotalX, e.TotalY);
                        }
                    }
                    break;
                case GestureStatus.Completed:
                    {
                        if (m_blnIsPanning)
                        {
                            CommitGesture();

                            m_blnCanZoom = true;
                            m_blnIsPanning = false;
                        }
                    }
                    break;
                case GestureStatus.Canceled:
                    {
                        if (m_blnIsPanning)
                        {
                            CancelGesture();

                            m_blnCanZoom = true;
                            m_blnIsPanning = false;
                        }
                    }
                    break;
            }
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            switch (e.Status)
            {
                case GestureStatus.Started:
                    {
                        if (m_blnCanZoom)
                        {
                            StartGesture();

                            m_blnCanPan = false;
                            m_blnIsZooming = true;
                        }
                    }
                    break;
                case GestureStatus.Running:
                    {
                        if (m_blnIsZooming)
                        {
                            ContinueGestureScale(e.ScaleOrigin.X, e.ScaleOrigin.Y, e.Scale);
                        }
                    }
                    break;
                case GestureStatus.Completed:
                    {
                        if (m_blnIsZooming)
                        {
                            CommitGesture();

                            m_blnCanPan = true;
                            m_blnIsZooming = false;
                        }

                    }
                    break;
                case GestureStatus.Canceled:
                    {
                        if (m_blnIsZooming)
                        {
                            CancelGesture();

                            m_blnCanPan = true;
                            m_blnIsZooming = false;
                        }
                    }
                    break;
            }
        }

        private void StartGesture()
        {
            // A top-left anchor makes scaling grow right and down from the origin, so translation
            // alone sets what part is visible.
            m_dblStartScale = Content.Scale;
            Content.AnchorX = 0;
            Content.AnchorY = 0;
        }
        private void ContinueGesturePan(double dblPanFromStartX, double dblPanFromStartY)
        {
            double dblDraggedOffsetX = m_dblXOffset + dblPanFromStartX;
            double dblDraggedOffsetY = m_dblYOffset + dblPanFromStartY;

            // For example, with Content.Width 400 and scale 2 the range is -400 to 0: a saved
            // offset of -100 plus a drag of -350 gives -450, which is clamped to -400.
            Content.TranslationX = dblDraggedOffsetX.Clamp(-Content.Width * (m_dblScale - 1), 0);
            Content.TranslationY = dblDraggedOffsetY.Clamp(-Content.Height * (m_dblScale - 1), 0);
            Content.Scale = m_dblScale;
        }
        private void ContinueGestureScale(double dblScaleOriginX, double dblScaleOriginY, double dblScaleFromStart)
        {
            // Pinch Scale is relative to the previous update, so it is added as a step. From 1, an
            // update of 1.1 gives 1.1, and an update of 0.5 gives 0.5, raised to 1.
            m_dblScale = System.Math.Max(1, m_dblScale + (dblScaleFromStart - 1) * m_dblStartScale);

            // This converts the normalized pinch origin into a fraction of the content's own
            // width, taking its position and saved offset into account.
            double dblRenderedX = (Content.X + m_dblXOffset) / Width;
            double dblDeltaWidth = Width / (Content.Width * m_dblStartScale);
            double dblOriginX = (dblScaleOriginX - dblRenderedX) * dblDeltaWidth;

            double dblRenderedY = (Content.Y + m_dblYOffset) / Height;
            double dblDeltaHeight = Height / (Content.Height * m_dblStartScale);
            double dblOriginY = (dblScaleOriginY - dblRenderedY) * dblDeltaHeight;

            // Shifting by origin times the added size keeps the content under the fingers roughly
            // in place while zooming.
            double dblCenteredOffsetX = m_dblXOffset - (dblOriginX * Content.Width) * (m_dblScale - m_dblStartScale);
            double dblCenteredOffsetY = m_dblYOffset - (dblOriginY * Content.Height) * (m_dblScale - m_dblStartScale);

            Content.TranslationX = dblCenteredOffsetX.Clamp(-Content.Width * (m_dblScale - 1), 0);
            Content.TranslationY = dblCenteredOffsetY.Clamp(-Content.Height * (m_dblScale - 1), 0);
            Content.Scale = m_dblScale;
        }

        private void CommitGesture()
        {
            // Stores the clamped translation as the base for the next gesture.
            m_dblXOffset = Content.TranslationX;
            m_dblYOffset = Content.TranslationY;
        }
        private void CancelGesture()
        {
            // Puts back the last committed offsets and the scale from gesture start.
            Content.TranslationX = m_dblXOffset;
            Content.TranslationY = m_dblYOffset;
            Content.Scale = m_dblStartScale;
        }
    }
}

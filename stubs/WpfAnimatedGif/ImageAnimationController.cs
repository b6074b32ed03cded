// Stand-in for the WpfAnimatedGif library (not served by NuGet here): plays the frames of a GIF on an Image through an animation clock.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace WpfAnimatedGif
{
    /// <summary>
    /// Controls the animation of a GIF shown with ImageBehavior.AnimatedSource.
    /// </summary>
    public class ImageAnimationController
    {
        private const int DefaultDelayMs = 100;

        private readonly Image m_Image;
        private readonly List<BitmapSource> m_aFrames;
        private readonly List<TimeSpan> m_aStartTimes;
        private readonly TimeSpan m_tsDuration;
        private AnimationClock m_Clock;
        private bool m_bPaused;

        private ImageAnimationController(Image image, List<BitmapSource> aFrames, List<TimeSpan> aStartTimes, TimeSpan tsDuration)
        {
            m_Image = image;
            m_aFrames = aFrames;
            m_aStartTimes = aStartTimes;
            m_tsDuration = tsDuration;
        }

        /// <summary>
        /// True when the animation has played all its repetitions.
        /// </summary>
        public bool IsComplete
        {
            get { return m_Clock.CurrentState != ClockState.Active; }
        }

        /// <summary>
        /// Shows frame nFrame (counted from 0); a running animation goes on from there.
        /// </summary>
        public void GotoFrame(int nFrame)
        {
            if (nFrame < 0 || nFrame >= m_aFrames.Count)
            {
                throw new ArgumentOutOfRangeException("nFrame");
            }
            m_Clock.Controller.SeekAlignedToLastTick(m_aStartTimes[nFrame], TimeSeekOrigin.BeginTime);
        }

        /// <summary>
        /// Plays on from the current frame, or from the start when the animation is complete.
        /// </summary>
        public void Play()
        {
            if (IsComplete)
            {
                m_Clock.Controller.SeekAlignedToLastTick(TimeSpan.Zero, TimeSeekOrigin.BeginTime);
            }
            m_Clock.Controller.Resume();
            m_bPaused = false;
        }

        /// <summary>
        /// Stops at the current frame.
        /// </summary>
        public void Pause()
        {
            m_Clock.Controller.Pause();
            m_bPaused = true;
        }

        /// <summary>
        /// Starts animating the source on the image; null, with the image untouched, when the source
        /// is not a GIF with several frames.
        /// </summary>
        internal static ImageAnimationController Create(Image image, ImageSource source, RepeatBehavior repeat)
        {
            List<BitmapSource> aFrames = new List<BitmapSource>();
            List<TimeSpan> aStartTimes = new List<TimeSpan>();
            TimeSpan tsDuration;
            try
            {
                BitmapDecoder decoder = OpenGifDecoder(source);
                if (decoder == null || decoder.Frames.Count < 2)
                {
                    return null;
                }
                tsDuration = ReadFrames(decoder, aFrames, aStartTimes);
            }
            catch (Exception)
            {
                return null;
            }

            ImageAnimationController controller = new ImageAnimationController(image, aFrames, aStartTimes, tsDuration);
            image.Source = aFrames[0];
            controller.SetRepeatBehavior(repeat);
            return controller;
        }

        /// <summary>
        /// Restarts the animation with another repeat behavior, keeping it paused when it was.
        /// </summary>
        internal void SetRepeatBehavior(RepeatBehavior repeat)
        {
            ObjectAnimationUsingKeyFrames animation = new ObjectAnimationUsingKeyFrames();
            for (int i = 0; i < m_aFrames.Count; i++)
            {
                animation.KeyFrames.Add(new DiscreteObjectKeyFrame(m_aFrames[i], KeyTime.FromTimeSpan(m_aStartTimes[i])));
            }
            animation.Duration = new Duration(m_tsDuration);
            animation.RepeatBehavior = repeat;

            if (m_Clock != null)
            {
                m_Clock.Controller.Remove();
            }
            m_Clock = animation.CreateClock();
            m_Image.ApplyAnimationClock(Image.SourceProperty, m_Clock);
            if (m_bPaused)
            {
                m_Clock.Controller.Pause();
            }
        }

        /// <summary>
        /// Takes the animation off the image.
        /// </summary>
        internal void Remove()
        {
            m_Clock.Controller.Remove();
            m_Image.ApplyAnimationClock(Image.SourceProperty, null);
        }

        /// <summary>
        /// Fills the full frames and their start times; returns the length of one run. Frames may
        /// cover only part of the logical screen, so each is drawn over what the previous frame's
        /// disposal method left.
        /// </summary>
        private static TimeSpan ReadFrames(BitmapDecoder decoder, List<BitmapSource> aFrames, List<TimeSpan> aStartTimes)
        {
            BitmapMetadata gifMetadata = null;
            try
            {
                gifMetadata = decoder.Metadata;
            }
            catch (Exception)
            {
            }
            int nWidth = QueryInt(gifMetadata, "/logscrdesc/Width", decoder.Frames[0].PixelWidth);
            int nHeight = QueryInt(gifMetadata, "/logscrdesc/Height", decoder.Frames[0].PixelHeight);
            Rect full = new Rect(0, 0, nWidth, nHeight);

            TimeSpan tsTime = TimeSpan.Zero;
            BitmapSource background = null;
            foreach (BitmapFrame frame in decoder.Frames)
            {
                BitmapMetadata metadata = frame.Metadata as BitmapMetadata;
                Rect rect = new Rect(
                    QueryInt(metadata, "/imgdesc/Left", 0),
                    QueryInt(metadata, "/imgdesc/Top", 0),
                    frame.PixelWidth,
                    frame.PixelHeight);
                BitmapSource composed = Render(nWidth, nHeight, background, null, frame, rect);
                aFrames.Add(composed);
                aStartTimes.Add(tsTime);

                int nDelay = QueryInt(metadata, "/grctlext/Delay", 0);
                tsTime += TimeSpan.FromMilliseconds(nDelay > 0 ? nDelay * 10 : DefaultDelayMs);

                int nDisposal = QueryInt(metadata, "/grctlext/Disposal", 0);
                if (nDisposal == 2)
                {
                    // Restore to background: the frame's area becomes transparent.
                    Geometry clip = new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(full), new RectangleGeometry(rect));
                    background = Render(nWidth, nHeight, composed, clip, null, rect);
                }
                else if (nDisposal != 3)
                {
                    background = composed;
                }
                // 3 (restore previous) keeps the background this frame was drawn on.
            }
            return tsTime;
        }

        private static BitmapDecoder OpenGifDecoder(ImageSource source)
        {
            BitmapFrame frame = source as BitmapFrame;
            if (frame != null)
            {
                return frame.Decoder as GifBitmapDecoder;
            }

            BitmapImage bitmap = source as BitmapImage;
            if (bitmap == null || bitmap.UriSource == null)
            {
                return null;
            }
            Uri uri = bitmap.UriSource;
            if (!uri.IsAbsoluteUri)
            {
                uri = new Uri(bitmap.BaseUri ?? new Uri("pack://application:,,,/"), uri);
            }
            return new GifBitmapDecoder(uri, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
        }

        private static int QueryInt(BitmapMetadata metadata, string sQuery, int nDefault)
        {
            try
            {
                object value = (metadata != null) ? metadata.GetQuery(sQuery) : null;
                return (value != null) ? Convert.ToInt32(value) : nDefault;
            }
            catch (Exception)
            {
                return nDefault;
            }
        }

        private static BitmapSource Render(int nWidth, int nHeight, BitmapSource under, Geometry clip, BitmapSource frame, Rect rect)
        {
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                if (under != null)
                {
                    if (clip != null)
                    {
                        dc.PushClip(clip);
                    }
                    dc.DrawImage(under, new Rect(0, 0, nWidth, nHeight));
                    if (clip != null)
                    {
                        dc.Pop();
                    }
                }
                if (frame != null)
                {
                    dc.DrawImage(frame, rect);
                }
            }
            RenderTargetBitmap bitmap = new RenderTargetBitmap(nWidth, nHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            bitmap.Freeze();
            return bitmap;
        }
    }
}

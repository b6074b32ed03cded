// Stand-in for the WpfAnimatedGif library (not served by NuGet here): attached properties that animate a GIF on an Image.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace WpfAnimatedGif
{
    /// <summary>
    /// Attached properties that show an animated GIF on an Image and play it.
    /// </summary>
    public static class ImageBehavior
    {
        /// <summary>
        /// The image to show; a GIF with several frames is animated.
        /// </summary>
        public static readonly DependencyProperty AnimatedSourceProperty = DependencyProperty.RegisterAttached(
            "AnimatedSource",
            typeof(ImageSource),
            typeof(ImageBehavior),
            new PropertyMetadata(null, OnAnimatedSourceChanged));

        private static readonly DependencyProperty RepeatBehaviorProperty = DependencyProperty.RegisterAttached(
            "RepeatBehavior",
            typeof(RepeatBehavior),
            typeof(ImageBehavior),
            new PropertyMetadata(new RepeatBehavior(1), OnRepeatBehaviorChanged));

        private static readonly DependencyProperty AnimationControllerProperty = DependencyProperty.RegisterAttached(
            "AnimationController",
            typeof(ImageAnimationController),
            typeof(ImageBehavior),
            new PropertyMetadata(null));

        /// <summary>
        /// The image set as animated source.
        /// </summary>
        public static ImageSource GetAnimatedSource(Image image)
        {
            return (ImageSource)image.GetValue(AnimatedSourceProperty);
        }

        /// <summary>
        /// Shows the image; a GIF with several frames starts playing.
        /// </summary>
        public static void SetAnimatedSource(Image image, ImageSource value)
        {
            image.SetValue(AnimatedSourceProperty, value);
        }

        /// <summary>
        /// How often the animation plays (once by default); the animation restarts with it.
        /// </summary>
        public static void SetRepeatBehavior(Image image, RepeatBehavior value)
        {
            image.SetValue(RepeatBehaviorProperty, value);
        }

        /// <summary>
        /// The controller of the image's animation; null while no animated GIF is shown.
        /// </summary>
        public static ImageAnimationController GetAnimationController(Image image)
        {
            return (ImageAnimationController)image.GetValue(AnimationControllerProperty);
        }

        private static void OnAnimatedSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Image image = d as Image;
            if (image == null)
            {
                return;
            }

            ImageAnimationController oldController = GetAnimationController(image);
            if (oldController != null)
            {
                oldController.Remove();
                image.ClearValue(AnimationControllerProperty);
            }

            ImageSource source = (ImageSource)e.NewValue;
            ImageAnimationController controller = ImageAnimationController.Create(image, source, (RepeatBehavior)image.GetValue(RepeatBehaviorProperty));
            if (controller != null)
            {
                image.SetValue(AnimationControllerProperty, controller);
            }
            else
            {
                image.Source = source;
            }
        }

        private static void OnRepeatBehaviorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Image image = d as Image;
            ImageAnimationController controller = (image != null) ? GetAnimationController(image) : null;
            if (controller != null)
            {
                controller.SetRepeatBehavior((RepeatBehavior)e.NewValue);
            }
        }
    }
}

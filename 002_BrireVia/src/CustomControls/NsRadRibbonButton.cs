/*
 * Swaps a ribbon button's large and small images for their hover versions while the pointer is
 * over it, and puts the saved ones back when the pointer leaves.
 */
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace BrireVia.CustomControls
{
    /// <summary>
    /// Ribbon button that shows its hover images while the mouse is over it.
    /// </summary>
    public class NsRadRibbonButton : RadRibbonButton
    {
        /// <summary>
        /// These hold the images that were showing when the pointer entered, so OnMouseLeave can
        /// restore them.
        /// </summary>
        private ImageSource _largeImage;
        private ImageSource _smallImage;

        public ImageSource HoverLargeImage { get; set; }

        public ImageSource HoverSmallImage { get; set; }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // A null hover image leaves that size untouched, both on entry and on exit.
            if (HoverLargeImage != null)
            {
                _largeImage = LargeImage;
                LargeImage = HoverLargeImage;
            }
            if (HoverSmallImage != null)
            {
                _smallImage = SmallImage;
                SmallImage = HoverSmallImage;
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (HoverLargeImage != null)
                LargeImage = _largeImage;
            if (HoverSmallImage != null)
                SmallImage = _smallImage;
        }
    }
}

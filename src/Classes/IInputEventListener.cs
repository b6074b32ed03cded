using System.Windows;
using System.Windows.Input;

namespace BGR.classes
{
    /// <summary>
    /// Classes which supports the ImageEditor must supply this interface, to be able to work correctly together
    /// </summary>
    public interface IInputEventListener
    {
        ///<summary>
        /// Mouse down event
        void OnLeftMouseDown(object sender, MouseButtonEventArgs e);
        /// Mouse up event
        void OnLeftMouseUp(object sender, MouseButtonEventArgs e);
        /// Mouse up event
        void OnRightMouseUp(object sender, MouseButtonEventArgs e);
        /// Move mouse event
        void OnMouseMove(object sender, MouseEventArgs e);
        /// Wheel event
        void OnMouseWheel(object sender, MouseWheelEventArgs e);
        /// Scroll change event (as the grid size will never changed (as the compare grid is always visible) a re-render will be needed) 
        void OnScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e);
        /// on mouse leave
        void OnMouseLeave(object sender, MouseEventArgs e);
    }
}

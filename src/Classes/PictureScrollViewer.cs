/*
 * Forwards the viewer's mouse input, scroll changes and mouse-leave to one IInputEventListener.
 * Init registers the handlers, and the listener is set separately through the write-only
 * inputEventListener property. Until a listener is set, every event is dropped. Left button down,
 * left and right button up, moves, wheel turns, scroll changes and mouse-leave are passed on;
 * other button presses are ignored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BGR.classes
{
    public class PictureScrollViewer : ScrollViewer
    {
        /// <summary>
        /// Receives every forwarded event; each handler checks it for null, so events are silently
        /// dropped while it is unset.
        /// </summary>
        IInputEventListener m_EventListener = null;

        public void Init()
        {
            m_EventListener = null;
            // The true argument registers for events already marked handled, so clicks an inner
            // element handled still reach the listener; calling Init twice would register each
            // handler again and deliver each event twice.
            this.AddHandler(UIElement.PreviewMouseDownEvent, new MouseButtonEventHandler(OnMouseDown), true);
            this.AddHandler(UIElement.PreviewMouseUpEvent, new MouseButtonEventHandler(OnMouseUp), true);
            this.AddHandler(UIElement.PreviewMouseMoveEvent, new MouseEventHandler(OnMouseMove), true);
            this.AddHandler(UIElement.PreviewMouseWheelEvent, new MouseWheelEventHandler(OnMouseWheel), true);

            this.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnScrollChanged), true);
            this.AddHandler(UIElement.MouseLeaveEvent, new MouseEventHandler(OnMouseLeave), true);
        }

        /// <summary>
        /// Write-only; assigning null stops forwarding without unregistering the handlers.
        /// </summary>
        public IInputEventListener inputEventListener { set { m_EventListener = value; } }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (m_EventListener != null)
                m_EventListener.OnScrollChanged(sender, e);
        }

        /// <summary>
        /// Only the left button is forwarded on press; middle and right presses never reach the
        /// listener.
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (m_EventListener != null)
                {
                    m_EventListener.OnLeftMouseDown(sender, e);
                }
            }
        }
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            m_EventListener?.OnMouseLeave(sender, e);
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (m_EventListener != null)
                    m_EventListener.OnLeftMouseUp(sender, e);
            }
            // ChangedButton holds a single button, so at most one of these two branches runs per
            // release.
            if (e.ChangedButton == MouseButton.Right)
            {
                if (m_EventListener != null)
                    m_EventListener.OnRightMouseUp(sender, e);
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (m_EventListener != null)
                m_EventListener.OnMouseMove(sender, e);
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (m_EventListener != null)
                m_EventListener.OnMouseWheel(sender, e);
        }
    }
}

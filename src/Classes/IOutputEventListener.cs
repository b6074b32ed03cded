using System.Windows;
using System.Windows.Media;

namespace BGR.classes
{
    /// <summary>
    /// Implemented by objects that draw over the picture; renderSize gives the area to draw into.
    /// </summary>
    public interface IOutputEventListener
    {
        /// <summary>
        /// draw the actual components and info of the drawable object.
        /// </summary>
        void OnRender(DrawingContext dc, Size renderSize);
    }
}

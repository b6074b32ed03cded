/*
 * Abstract base for image editing tools. It keeps the picture view and input element passed to the
 * constructor. By default it forwards each mouse and scroll event to the picture view. Commands,
 * shortcuts, rendering, help topics and the tool's lifecycle (Init, EndTool, CloseAllowed) are
 * left to subclasses. A subclass that overrides an event handler can intercept the event, and
 * calling the base method keeps the picture view's own handling of it.
 */
using BGR.ToolMenuPanels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BGR.classes
{
  public abstract class CBaseImageEditor : IBaseImageEditor, IInputEventListener, IOutputEventListener
  {
    /// <summary>
    /// May be null. Every forwarding handler checks for null first and silently drops the event
    /// when no view is set.
    /// </summary>
    protected IPictureView m_PictureView = null;
    protected IInputElement m_InputElement = null;

    //=========================================================================
    public CBaseImageEditor(IPictureView pictureView, IInputElement inputElement)
    {
      m_PictureView = pictureView;
      m_InputElement = inputElement;
    }

    public abstract int HandleCommand(MainCommands command);
    public abstract string GetHelpTopic();
    public abstract Globals.editorMode EditorMode { get; }
    public abstract void ExecuteShortCut(String sCommand);
    public abstract void Init(IImageEditorPanel editorPanel);
    public abstract int EndTool(bool bBreak);
    public abstract bool CloseAllowed();
    public abstract void OnRender(DrawingContext dc, System.Windows.Size renderSize);

    public virtual void OnLeftMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (m_PictureView != null)
        m_PictureView.OnLeftMouseDown(sender, e);
    }
    public virtual void OnLeftMouseUp(object sender, MouseButtonEventArgs e)
    {
      if (m_PictureView != null)
        m_PictureView.OnLeftMouseUp(sender, e);
    }
    public virtual void OnRightMouseUp(object sender, MouseButtonEventArgs e)
    {
      if (m_PictureView != null)
        m_PictureView.OnRightMouseUp(sender, e);
    }
    public virtual void OnMouseLeave(object sender, MouseEventArgs e)
    {
      if (m_PictureView != null)
        m_PictureView.OnMouseLeave(sender, e);
    }
    public virtual void OnMouseMove(object sender, MouseEventArgs e)
    {
      if (m_PictureView != null)
        m_PictureView.OnMouseMove(sender, e);
    }
    public virtual void OnMouseWheel(object sender, MouseWheelEventArgs e)
    {
      if (m_PictureView != null)
        m_PictureView.OnMouseWheel(sender, e);
    }
    public virtual void OnScrollChanged(object sender, ScrollChangedEventArgs e)
    {
      if (m_PictureView != null)
        m_PictureView.OnScrollChanged(sender, e);
    }

    /// <summary>
    /// Tests the point against the rectangle from (0,0) to the view's image width and height, so
    /// the point must already be in image coordinates. Unlike the event handlers, this does not
    /// check m_PictureView for null, so it needs a view to be set.
    /// </summary>
    protected bool isPointOnPicture(Point point)
    { 
        return Geometric.IsPointInRect(point, 0, 0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight());
    }

    public double getActualImageWidth()
    {
      // Reports a width of 0 when there is no view, so callers need not test for null themselves.
      if (m_PictureView == null)
        return (0);
      else
        return (m_PictureView.getImageWidth());
    }
  }
}

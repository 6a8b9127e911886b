/*
 * Wraps a WinForms tree-node mouse click and adds a settable ContextMenuStrip and a
 * DisableLocalHandler flag.
 */
using System;
using System.Windows.Forms;

namespace MOSSControls
{
  public class NodeMouseClickEventArgs : EventArgs
  {
    private TreeNodeMouseClickEventArgs _eventArgs;
    private bool _disableLocalHandler;
    private ContextMenuStrip _contextMenu;

    public TreeNodeMouseClickEventArgs EventArgs
    {
      get { return _eventArgs; }
      set { _eventArgs = value; }
    }

    public bool DisableLocalHandler
    {
      get { return _disableLocalHandler; }
      set { _disableLocalHandler = value; }
    }

    public ContextMenuStrip ContextMenu
    {
      get { return _contextMenu; }
      set { _contextMenu = value; }
    }

    /// <summary>
    /// Stores only the wrapped arguments. The context menu starts as null and the flag starts as
    /// false until a handler sets them.
    /// </summary>
    public NodeMouseClickEventArgs(TreeNodeMouseClickEventArgs e)
    {
      _eventArgs = e;
    }
  }
}

/*
 * Wraps a ContextMenu so it can serve as a parent in CmdItem.register and be attached to or
 * removed from a control.
 */
using System.Windows.Forms;


namespace melsatix.ui
{
	public class ContextCmdMenu
	{
		public ContextMenu cm = new ContextMenu();

		public void setContextContainer(Control ctl)
		{
			ctl.ContextMenu = cm;
		}
		public static void clearContextContainer(Control ctl)
		{
			ctl.ContextMenu = null;
		}
    }
}

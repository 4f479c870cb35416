using System;
using System.Windows.Forms;

namespace melsatix.ui
{
/// <summary>
/// Zur Erleichterung des Controls.AddRange(Array) und MenuItem-MenuItems.AddRange(Array)
/// Wird im InitializeComponent() als Property geliefert, also 
/// this.menu1.MenuItems.AddRange(
///   new System.Windows.Forms.MenuItem[] {
///		                              this.miRundScheitel});
/// wird zu 
/// 
/// this.menu1.MenuItems2.AddRange(
///   new System.Windows.Forms.MenuItem[] {
///		                              this.miRundScheitel});
/// </summary>
public class MenuItemCollection
{
	/// <summary>
	/// Adds the items one at a time to the wrapped menu, so each item's Add logic runs.
	/// </summary>
	Menu m;
	internal MenuItemCollection(Menu men)
	{
		m = men;
	}
	public void AddRange(MenuItem[] items)
	{
		for (int i=0; i<items.Length; i++)
			m.MenuItems.Add(items[i]);
	}
}
}

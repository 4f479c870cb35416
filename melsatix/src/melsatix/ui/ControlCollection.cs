using System;
using System.Windows.Forms;

namespace melsatix.ui
{
/// <summary>
/// Zur Erleichterung des Controls.AddRange(Array) und MenuItem-MenuItems.AddRange(Array)
/// Wird im InitializeComponent() als Property geliefert, also 
/// this.Controls.AddRange(
///   new System.Windows.Forms.Control[] {
///		                              this.button1});
/// wird zu 
/// 
/// this.Controls2.AddRange(
///   new System.Windows.Forms.Control[] {
///		                              this.button1});
/// </summary>
public class ControlCollection
{
	/// <summary>
	/// Adds controls one at a time in array order to the wrapped control's Controls.
	/// </summary>
	Control f;
	internal ControlCollection(Control f)
	{
		this.f = f;
	}
	public void AddRange(Control[] items)
	{
		for (int i=0; i<items.Length; i++)
			f.Controls.Add(items[i]);
	}
}
}

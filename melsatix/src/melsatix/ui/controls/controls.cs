/*
 * Declares empty subclasses of the numeric up-down, button and data grid controls, plus a
 * DataGridCell whose row and column always read 0 and drop writes.
 */
using System.Windows.Forms;

namespace melsatix.ui.controls
{
	public class NumericUpDownCtl : NumericUpDown
	{
	}
	
	public class ButtonCtl : Button
	{
	}

	public struct DataGridCell
	{
		public int RowNumber
		{
			get{return 0;} set{}
		}
		public int ColumnNumber
		{
			get{return 0;} set{}
		}
	}
	public class DataGridCtl : DataGrid
	{
	}
}

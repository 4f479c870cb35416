using System;
using System.Collections;
using System.Windows.Forms;

namespace melsatix.ui
{
/// <summary>
/// Dynamisches Erzeugen von Formularen, die immer wieder gebraucht werden
/// (z.Bsp. Print oder Scheitel bearbeiten). Dabei werden die Formulare gecached.
/// </summary>
public class FormCache
{
	/// <summary>
	/// Keyed by form type; each type has one instance, kept until clear is called.
	/// </summary>
	static Hashtable htForms;
	public static Form getForm(Type type)
	{
		if (htForms==null)
			htForms = new Hashtable();
		object o = htForms[type];
		if (o==null)
		{
			Cursor oldIcon = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			// Needs a public parameterless constructor; the wait cursor covers slow form
			// construction.
			o = Activator.CreateInstance(type);
			htForms[type]=o;
			Cursor.Current = oldIcon;
		}
		// A type that is not a Form is still cached, but null is returned.
		return o as Form;
	}
	/// <summary>
	/// run Dialog with Form form
	/// </summary>
	/// <param name="type"></param>
	/// <returns></returns>
	public static DialogResult runDialog(Form parent, Type type)
	{
		Form form = getForm(type);
		return UIHelper.showDialogFormHideParent(form, parent);
	}
	/// <summary>
	///  loeschen der gecachten Forms
	/// </summary>
	public static void clear()
	{
		if (htForms==null)
			return;
		foreach (Form f in htForms.Values)
			f.Dispose();
		// Disposed forms are dropped, so the next getForm builds new instances.
		htForms = null;
	}
}
}

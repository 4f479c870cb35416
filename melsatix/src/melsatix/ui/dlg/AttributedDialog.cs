/*
 * Builds a Windows Forms dialog by reflection from the public fields and properties of an object
 * that carry DLayoutAttribute, and copies values between that object and the controls.
 * executeDialog caches one AttributedDialog per type or dialog name. prepare groups members into
 * DialogPage objects by page name, each holding one DialogControl per member, and initPages lays
 * them out on one panel or as tabs. run fills the controls, shows the form and writes the values
 * back only on OK. Each control's validators run on Validating and again when the form closes, and
 * a failure there cancels the close.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Reflection;
using System.Diagnostics;
using System.Collections;

namespace melsatix.ui.dlg
{
	/// <summary>
	/// Checks a control's text, returning false and setting errMsg when it is rejected; outerObj is
	/// the object the dialog was last filled from.
	/// </summary>
	public interface IDlgElemValidator
	{
		bool isValid(object o, object outerObj, ref string errMsg);
	}


	/// <summary>
	/// Description of the dialog (may be overridden to provide more configurable dialogs)
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple=false)]
	public class DialogAttribute : Attribute {}

	/// <summary>
	/// Describes the layout of a dialog control
	/// </summary>
	public class DLayoutAttribute : DialogAttribute 
	{
		/// <summary>
		/// Caption of the check box, or of the label in front of a text box.
		/// </summary>
		internal string text;
		/// <summary>
		/// Extra validator, run after the ones the member type adds; set through Validator.
		/// </summary>
		internal IDlgElemValidator validator;
		/// <summary>
		/// Text box width in characters, turned into pixels at 6 per character, so the default 20
		/// gives 120.
		/// </summary>
		private int charWidth = 20;

		public DLayoutAttribute(string text)
		{
			this.text = text;
		}

		/// <value>
		/// width in chars for a string
		/// </value>
		public int CharWidth {
			get { return charWidth; }
			set { charWidth = value; }
		}
		/// <summary>
		/// Validator, used for string like (not for bool etc. controls)
		/// </summary>
		public Type Validator {
			get
			{
				if (validator != null) 
					return validator.GetType();
				else
					return null;
			}
			// Instantiates the given type with its parameterless constructor; a type that does not
			// implement IDlgElemValidator leaves validator null, so no extra check runs.
			set { validator = Activator.CreateInstance(value) as IDlgElemValidator; }
		}
	}


	/// <summary>
	/// Inclusive integer range for an int member; initInt finds it and adds it after the integer
	/// check.
	/// </summary>
	public class DIntValueRangeAttribute : DialogAttribute, IDlgElemValidator
	{
		private int lower;
		private int upper;
		public DIntValueRangeAttribute(int lower, int upper)
		{
			this.lower = lower;
			this.upper = upper;
		}

		#region IDlgElemValidator Members

		/// <summary>
		/// Bounds are inclusive: with 1 and 10, 10 passes and 11 fails. The conversion is not
		/// caught, so it relies on the integer check that runs before it, since the validation loop
		/// stops at the first failure.
		/// </summary>
		public bool isValid(object str, object outerObj, ref string errMsg)
		{
				int n = Convert.ToInt32(str.ToString());
				if (n < lower || n > upper) 
				{
					errMsg = String.Format("must be between {0} and {1}", lower, upper);
					return false;
				}
				else
					return true;
		}
		#endregion
	}

	/// <summary>
	/// Describes the Layout of a dialog
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class DPropertiesAttribute : DialogAttribute
	{
		/// <summary>
		/// Dialog title; without this attribute on the type, the type name is used.
		/// </summary>
		internal string text;
		public DPropertiesAttribute(string text)
		{
			this.text = text;
		}
	}


	#region Internal

	#region DialogForm

	/// <summary>
	/// Form that exposes the owning dialog's fIgnoreValidate flag through IValidateIgnorer.
	/// </summary>
	internal class DialogForm : Form, IValidateIgnorer
	{
		private AttributedDialog ad;
		internal DialogForm(AttributedDialog ad)
		{
			this.ad = ad;
		}

		#region IValidateIgnorer Members

		public bool IgnoreValidate {
			get { return ad.fIgnoreValidate; }
			set { ad.fIgnoreValidate = true; }
		}

		#endregion
	}

	#endregion


	#region DialogPage 

	/// <summary>
	/// A Category to consist of a number of controls
	/// </summary>
	internal class DialogPage
	{
		/// <summary>
		/// Gap in pixels above the first control and between stacked controls.
		/// </summary>
		internal const int SpaceX = 4;
		internal const int SpaceY = 4;

		internal AttributedDialog dialog;
		internal string name;
		/// <summary>
		/// DialogControl entries in member order, stacked top to bottom in that order.
		/// </summary>
		internal System.Collections.ArrayList controls = new System.Collections.ArrayList();
		private Control mainControl;
		internal int maxX;
		internal int maxY;

		/// <summary>
		/// Stacks the controls vertically in a new TabPage or plain Control and adds it to ctl.
		/// With two controls of height 20, y goes 4, 28, 52, so maxY is 52.
		/// </summary>
		internal void init(bool fAsTabPage, Control ctl)
		{
			if (fAsTabPage)
				mainControl = new TabPage();
			else
				mainControl = new Control();
			mainControl.Text = name;
			int y = SpaceY;
			foreach (DialogControl dc in controls) 
			{
				dc.init(y, mainControl);
				y += (dc.height + SpaceY)   ;
				maxX = Math.Max(maxX, dc.width);
			}
			maxY = y;
           
			
			maxX = 240;
			mainControl.Size = new Size(maxX, maxY);
			ctl.Controls.Add(mainControl);
		}

		/// <summary>
		/// Pushes the member values of obj into every control.
		/// </summary>
		internal void setControlValues(object obj)
		{
			foreach(DialogControl dc in controls)
				dc.setControlValue(obj);
		}

		/// <summary>
		/// Writes each control's value back into obj; run calls this only after the dialog closed
		/// with OK.
		/// </summary>
		internal void getControlValues(object obj)
		{
			foreach(DialogControl dc in controls)
				dc.getControlValue(obj);
		}
	}

	#endregion
	#region DialogControl

	/// <summary>
	/// Elementary UI control
	/// </summary>
	internal class DialogControl
	{
		/// <summary>
		/// Width factor per 100 characters: a count of chars times 600/100, so 10 characters become
		/// 60 pixels.
		/// </summary>
		private const int LayoutFactor = 600;

		internal AttributedDialog dialog;
		
		internal DLayoutAttribute layout;
		internal MemberInfo member;
		internal Control ctl;
		internal Control labelCtl;
		internal int width;
		internal int height;
		/// <summary>
		/// Run in order on Validating; rebuilt from null on every init.
		/// </summary>
		internal IDlgElemValidator[] validators;
		/// <summary>
		/// Object the controls were last filled from, passed to validators as outerObj.
		/// </summary>
		private object outerObject;

		/// <summary>
		/// Appends by copying into a new array, so earlier validators stay first.
		/// </summary>
		private void addValidator(IDlgElemValidator vali)
		{
			ArrayList al;
			if (validators == null)
				al = new ArrayList();
			else
				al = new ArrayList(validators);
			al.Add(vali);
			validators = al.ToArray(typeof(IDlgElemValidator)) as IDlgElemValidator[];
		}


		/// <summary>
		/// Declared type of the member, or null if it is neither a field nor a property.
		/// </summary>
		private Type FieldType 
		{
			get
			{
				FieldInfo fi = member as FieldInfo;
				if (fi != null) 
					return fi.FieldType;
				else
				{
					PropertyInfo pi = member as PropertyInfo;
					if (pi != null)
						return pi.PropertyType;
					else
						return null;
				}
			}
		}

		private void initBool(int y) 
		{
			CheckBox cb = new CheckBox();
			cb.Location = new Point(4, y);
			cb.Text = layout.text;
			// Caption width plus 30 pixels for the box, so 10 characters give 90.
			cb.Width = layout.text.Length * LayoutFactor / 100 + 30;
			ctl = cb;
		}

		private int nChars2Width(int nChars) 
		{
			return nChars * LayoutFactor / 100;
		}

		/// <summary>
		/// Creates the label at x 4 and the text box 4 pixels to its right, then gives both the
		/// taller of their two heights.
		/// </summary>
		private TextBox initTextBoxBase(int y)
		{
			Label l = new Label();
			l.Text = layout.text;
			l.Location = new Point(4, y);
			l.Width = layout.text.Length * LayoutFactor / 100;
			labelCtl = l;

			TextBox tb = new TextBox();
			l.Top += 2;
			tb.Location = new Point(l.Right + 4, y);
			tb.Width = 100;
			UIHelper.addSipWatcher(tb);
			ctl = tb;

			int height = Math.Max(l.Height, tb.Height);
			l.Height = tb.Height = height;
			
			return tb;
		}

		private void initInt(int y) 
		{
			TextBox tb = initTextBoxBase(y);
			tb.Width = nChars2Width(6);
			// The integer check is added first, so the range check only sees text that already
			// parsed.
			addValidator(new IntStringValidator());
			DIntValueRangeAttribute da = Attribute.GetCustomAttribute(member, typeof(DIntValueRangeAttribute)) as DIntValueRangeAttribute;
			if (da != null)
				addValidator(da);
		}

		private void initString(int y)
		{
			TextBox tb = initTextBoxBase(y);
			tb.Width = nChars2Width(layout.CharWidth);
		}


		/// <summary>
		/// Builds the control for bool, int or string members; any other type gets only a debug
		/// message and no control. The width and height reached here drive the page layout.
		/// </summary>
		internal void init(int y, Control parent) 
		{
			// Cleared so that a repeated init, as initPages does on each prepare, does not stack
			// duplicate validators.
			validators = null;
			Type t = FieldType;
			if (t == typeof(bool)) 
				initBool(y);
			else
				if (t == typeof(int))
				initInt(y);
			else
				if (t == typeof(string))
				initString(y);
			else
				Debug.WriteLine("Can't init control: " + layout.text, "DL");
			// Only text boxes have a label, so only int and string members get here; both are
			// handed to ControlLineLayouter at the field's top with their current widths.
			if (labelCtl != null && ctl != null) 
			{
				melsatix.ui.ControlLineLayouter cl = new melsatix.ui.ControlLineLayouter(parent);
				cl.Top = ctl.Top;
				cl.Border = 4;
				cl.add(labelCtl, labelCtl.Width, labelCtl.Width);
				cl.add(ctl, ctl.Width, ctl.Width);
			}

			if (labelCtl != null) 
			{
				height = Math.Max(height, labelCtl.Height);
				width = Math.Max(width, labelCtl.Right);
				parent.Controls.Add(labelCtl);
			}

			if (ctl != null) 
			{
				height = Math.Max(height, ctl.Height);
				width = Math.Max(width, ctl.Right);

				// The attribute's own validator runs after the type-based ones.
				if (layout.validator != null) 
					addValidator(layout.validator);

				// The handler is attached only when a validator exists, so plain check boxes are
				// never validated.
				if (validators != null) 
					ctl.Validating += new CancelEventHandler(validator_Validating);

				parent.Controls.Add(ctl);
			}
                        
		}

		#region reflection stuff
		/// <summary>
		/// Reads the member as a field or a property; any other member kind yields null.
		/// </summary>
		private object rGetValue(object obj)
		{
			FieldInfo fi = member as FieldInfo;
			if (fi != null) 
			{
				return fi.GetValue(obj);
			} 
			else
			{
				PropertyInfo pi = member as PropertyInfo;
				if (pi != null)
					return pi.GetValue(obj, null);
			}
			return null;
		}

		/// <summary>
		/// Same field-or-property dispatch as rGetValue, for writing.
		/// </summary>
		private void rSetValue(object obj, object val)
		{
			FieldInfo fi = member as FieldInfo;
			if (fi != null) 
			{
				fi.SetValue(obj, val);
			} 
			else
			{
				PropertyInfo pi = member as PropertyInfo;
				if (pi != null)
					pi.SetValue(obj, val, null);
			}
		}

		#endregion


		/// <summary>
		/// Fills the control from obj and remembers obj for the validators; a null string shows an
		/// empty box.
		/// </summary>
		internal void setControlValue(object obj)
		{
			outerObject = obj;
			Type t =  FieldType;
			if (t == typeof(bool)) 
			{
				CheckBox b = ctl as CheckBox;
				bool bval = (bool)this.rGetValue(obj);
				b.Checked = bval;
			}
			else
				if (t == typeof(int))
				ctl.Text = rGetValue(obj).ToString();
			else 
				if (t == typeof(string))
			{
				object val = rGetValue(obj);
				if (val == null) 
					ctl.Text = null;
				else
					ctl.Text = val.ToString();
			}
		}        

		/// <summary>
		/// The int branch converts the trimmed text without catching, so it relies on validation
		/// having rejected non-integers before OK.
		/// </summary>
		internal void getControlValue(object obj)
		{
			Type t =  FieldType;
			if (t == typeof(bool)) 
			{
				CheckBox b = ctl as CheckBox;
				rSetValue(obj, b.Checked);
			}
			else
				if (t == typeof(int))
				rSetValue(obj, Convert.ToInt32(ctl.Text.Trim()));				
			else 
				if (t == typeof(string))
				rSetValue(obj, ctl.Text);
		}


		/// <summary>
		/// Shows the field label with the message and flags the dialog, which makes
		/// mainForm_Closing cancel the close.
		/// </summary>
		private void provideErrorInfo(string msg)
		{
			string str = String.Format("{0} {1}", layout.text, msg);
			dialog.hasInvalidControl = true;
			MessageBox.Show(str, "Dialog Error", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
		}


		private void int_Validating(object sender, CancelEventArgs e)
		{
			if (dialog.fIgnoreValidate || e.Cancel)
				return;

			Control tb = sender as Control;
			string str = tb.Text;
			try
			{
				int dummy = Convert.ToInt32(str);
			}
			catch(Exception)
			{
				e.Cancel = true;
			}
			if (e.Cancel) 
			{
				provideErrorInfo("must be an integer number");
				tb.Focus();
			}
		}


		/// <summary>
		/// Runs the validators on the control text and stops at the first that fails; its message
		/// is shown and focus returns to the control. Skipped while fIgnoreValidate is set or when
		/// the event is already cancelled.
		/// </summary>
		private void validator_Validating(object sender, CancelEventArgs e)
		{
			if (dialog.fIgnoreValidate || e.Cancel)
				return;

			Debug.Assert(validators != null);

			Control ctl = sender as Control;
			string str = ctl.Text;
			string errMsg = string.Empty;
			for (int i = 0 ; i < validators.Length ; i++) 
			{
				if (validators[i].isValid(str, outerObject, ref errMsg))
					continue;
				e.Cancel = true;
				break;
			}
			if (e.Cancel) 
			{
				provideErrorInfo(errMsg);
				ctl.Focus();
			}

		}
	}

	#endregion

	#endregion

	#region AttributedDialog

	/// <summary>
	/// handles the layout of the dialog attributes
	/// layout is done in relative coordinates (600)
	/// </summary>
	public class AttributedDialog
	{
		/// <summary>
		/// Prepared dialogs, keyed by the object's Type for single-object dialogs or by name for
		/// multi-object ones, so reflection and layout run once per key.
		/// </summary>
		static Hashtable htTypes2Dialogs = new Hashtable();
		private DialogForm mainForm;
		ArrayList alPages = new ArrayList();

		/// <summary>
		/// While set, the Validating handlers and the close check do nothing; run clears it before
		/// each showing.
		/// </summary>
		internal bool fIgnoreValidate;
		/// <summary>
		/// Set by any failing validator during a close check.
		/// </summary>
		internal bool hasInvalidControl;

		/// <summary>
		/// Returns the page with that name, creating and appending it on first use, so page order
		/// follows first appearance.
		/// </summary>
		private DialogPage findPage(string name)
		{
			foreach(DialogPage page in alPages)
				if (page.name == name)
					return page;
			DialogPage np = new DialogPage();
			np.name = name;
			alPages.Add(np);
			return np;
		}


		/// <summary>
		/// Runs again for each object of the multi-object dialog, so the form built before is
		/// disposed and every control is made anew.
		/// </summary>
		private void initPages()
		{
			if (mainForm != null)
				mainForm.Dispose();
			// Tabs are used only when there is more than one page.
			bool fTabbed = alPages.Count > 1;

			Control ctl;
			if (fTabbed) 
			{
				ctl = new TabControl();
			}
			else
				ctl = new Control();

			int maxX = 0;
			int maxY = 0;
			foreach(DialogPage page in alPages) 
			{
				page.init(fTabbed, ctl);
				maxX = Math.Max(maxX, page.maxX);
				maxY = Math.Max(maxY, page.maxY);
			}
			// A tab control gets 10 extra pixels in width and 24 in height beyond its largest
			// page.
			if ( ctl is TabControl)
			{
				maxX += 10;
				maxY += 24;
			}
			ctl.Size = new Size(maxX, maxY);
			this.mainForm = new DialogForm(this);
			this.mainForm.Size = new Size(500, 500);
			mainForm.Closing += new CancelEventHandler(mainForm_Closing);

			this.mainForm.Controls.Add(ctl);
			melsatix.ui.UIHelper.addOKCancel(this.mainForm);
			melsatix.ui.UIHelper.setFlatStyleToSystem(this.mainForm);
		}

		/// <summary>
		/// Adds one DialogControl per public field or property that has DLayoutAttribute, all on
		/// page pageName (default _Default_), then rebuilds the whole form. A type without such
		/// members adds no page.
		/// </summary>
		private void prepare(Type type, string pageName)
		{
			Cursor c = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			MemberInfo[] mis = type.GetMembers();
			foreach (MemberInfo mi in mis)
			{
				if ((!(mi is FieldInfo)) && (!(mi is PropertyInfo)))
					continue;
				
				DLayoutAttribute dla = Attribute.GetCustomAttribute(mi, typeof(DLayoutAttribute)) as DLayoutAttribute;
				if (dla == null)
					continue;
				if (pageName == null) 
					pageName = "_Default_";
				DialogPage dp = findPage(pageName);
				DialogControl ctl = new DialogControl();
				ctl.member = mi;
				ctl.layout = dla;
				ctl.dialog = this;
				dp.controls.Add(ctl);
			}
			initPages();
			// The title comes from the type prepared last.
			DPropertiesAttribute dcha = Attribute.GetCustomAttribute(type, typeof(DPropertiesAttribute)) as DPropertiesAttribute;
			if (dcha != null)
				this.mainForm.Text = dcha.text;
			else
				this.mainForm.Text = type.Name;
			Cursor.Current = c;
		}

		
		/// <summary>
		/// With an object array, page i gets element i, which matches only if prepare created one
		/// page per object in array order.
		/// </summary>
		private void setControlValues(Object o)
		{
			Object oa = o;
			for (int i = 0 ; i < this.alPages.Count ; i++) 
			{
				DialogPage page = alPages[i] as DialogPage;
				if (o is object[])
					oa = (o as object[])[i];
				page.setControlValues(oa);
			}
		}


		private void getControlValues(Object o)
		{
			Object oa = o;
			for (int i = 0 ; i < this.alPages.Count ; i++) 
			{
				DialogPage page = alPages[i] as DialogPage;
				if (o is object[])
					oa = (o as object[])[i];
				page.getControlValues(oa);
			}
		}

		/// <summary>
		/// Values are written back only on OK, so a cancelled dialog leaves the object unchanged.
		/// </summary>
		private DialogResult run(Form parent, Object o)
		{
			this.setControlValues(o);
			this.fIgnoreValidate = false;
			DialogResult ret = melsatix.ui.UIHelper.showDialogFormHideParent(mainForm, parent);
			if (ret == DialogResult.OK)
				this.getControlValues(o);
			return ret;
		}

		/// <summary>
		/// Single-object form: one page, no tabs, cached by the object's runtime type.
		/// </summary>
		public static DialogResult executeDialog(object o, Form parent)
		{
			Type t =  o.GetType();
			AttributedDialog ad = htTypes2Dialogs[t] as AttributedDialog;
			if (ad == null) 
			{
				ad = new AttributedDialog();
				ad.prepare(t, null);
				htTypes2Dialogs[t] = ad;
			}
			return ad.run(parent, o);
		}

		/// <summary>
		/// Object i goes on page pageNames[i], so pageNames must be at least as long as al. The
		/// cache key is dlgName alone, so later calls under the same name reuse the first layout.
		/// </summary>
		public static DialogResult executeDialog(string dlgName, object[] al, string[] pageNames, Form parent)
		{
			AttributedDialog ad = htTypes2Dialogs[dlgName] as AttributedDialog;
			if (ad == null) 
			{
				ad = new AttributedDialog();
				for (int i = 0 ; i < al.Length ; i++) 
					ad.prepare(al[i].GetType(), pageNames[i]);
				htTypes2Dialogs[dlgName] = ad;
			}
			return ad.run(parent, al);
		}


		#region CancelHandler

		/// <summary>
		/// ValidateChildren raises each field's Validating, as leaving the field does; a failing
		/// handler sets hasInvalidControl, which then keeps the dialog open.
		/// </summary>
		private void mainForm_Closing(object sender, CancelEventArgs e)
		{
			if (fIgnoreValidate)
				return;
			
			// Reset first so that only failures from this check count.
			hasInvalidControl = false;
			mainForm.ValidateChildren();
			if (hasInvalidControl)
				e.Cancel = true;
		}

		#endregion		
	}
	#endregion
}

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace brivalio.tests
{
	/// <summary>
	/// Runs Windows Forms code on one STA thread for all tests, and drives the modal dialogs that
	/// code opens.
	/// </summary>
	static class Ui
	{
		static BlockingCollection<Action> queue=new BlockingCollection<Action>();
		static Exception driverFault;

		static Ui()
		{
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "brivalio-tests-config"));
			Thread t=new Thread(delegate() { foreach(Action a in queue.GetConsumingEnumerable()) a(); });
			t.SetApartmentState(ApartmentState.STA);
			t.IsBackground=true;
			t.Start();
		}

		public static void run(Action a)
		{
			Exception ex=null;
			ManualResetEvent done=new ManualResetEvent(false);
			queue.Add(delegate
			{
				try { a(); }
				catch(Exception e) { ex=e; }
				done.Set();
			});
			if(!done.WaitOne(120000))
				throw new TimeoutException("the UI did not answer");
			ex=ex ?? driverFault;
			driverFault=null;
			if(ex!=null)
				throw new Exception(ex.Message, ex);
		}

		/// <summary>
		/// Pumps messages until cond holds; false when ms pass first.
		/// </summary>
		public static bool waitFor(Func<bool> cond, int ms)
		{
			DateTime end=DateTime.Now.AddMilliseconds(ms);
			while(!cond())
			{
				if(DateTime.Now>end)
					return false;
				Application.DoEvents();
				Thread.Sleep(10);
			}
			return true;
		}

		/// <summary>
		/// Once a visible form whose type name ends in typeName opens, act runs on it.
		/// </summary>
		public static void whenShown(string typeName, Action<Form> act)
		{
			System.Windows.Forms.Timer t=new System.Windows.Forms.Timer();
			t.Interval=100;
			t.Tick+=delegate
			{
				foreach(Form f in new ArrayList(Application.OpenForms))
				{
					if(f.Visible && f.Modal && f.GetType().FullName.EndsWith(typeName))
					{
						t.Stop();
						try
						{
							act(f);
						}
						catch(Exception e)
						{
							// A failed check in a dialog closes it, so the test fails instead of
							// waiting.
							driverFault=e;
							f.Close();
						}
						return;
					}
				}
			};
			t.Start();
		}

		/// <summary>
		/// Answers the next message box, handing its text to seen.
		/// </summary>
		public static void answerMessageBox(Action<string> seen)
		{
			whenShown("MessageBoxForm", delegate(Form f)
			{
				seen((string)get(f, "msgbox_text"));
				f.Close();
			});
		}

		/// <summary>
		/// Answers the next file dialog with the file name.
		/// </summary>
		public static void answerFileDialog(string fileName)
		{
			whenShown("DialogForm", delegate(Form f)
			{
				foreach(Control c in f.Controls)
				{
					ComboBox cb=c as ComboBox;
					if(cb!=null && cb.DropDownStyle==ComboBoxStyle.DropDown)
						cb.Text=fileName;
				}
				foreach(Control c in f.Controls)
					if(c is Button && (c.Text=="Open" || c.Text=="Save"))
						((Button)c).PerformClick();
			});
		}

		public static object get(object o, string name)
		{
			Type t=o.GetType();
			while(t.GetField(name, BindingFlags.Instance|BindingFlags.NonPublic|BindingFlags.Public)==null)
				t=t.BaseType;
			return t.GetField(name, BindingFlags.Instance|BindingFlags.NonPublic|BindingFlags.Public).GetValue(o);
		}

		public static void set(object o, string name, object val)
		{
			Type t=o.GetType();
			while(t.GetField(name, BindingFlags.Instance|BindingFlags.NonPublic|BindingFlags.Public)==null)
				t=t.BaseType;
			t.GetField(name, BindingFlags.Instance|BindingFlags.NonPublic|BindingFlags.Public).SetValue(o, val);
		}

		public static object call(object o, string name, params object[] args)
		{
			return o.GetType().GetMethod(name, BindingFlags.Instance|BindingFlags.NonPublic|BindingFlags.Public).Invoke(o, args);
		}

		/// <summary>
		/// Clicks a toolbar button as the user does.
		/// </summary>
		public static void click(ToolBar tb, int index)
		{
			typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.Instance|BindingFlags.NonPublic).Invoke(tb, new object[] { new ToolBarButtonClickEventArgs(tb.Buttons[index]) });
		}
	}
}

/*
 * Tests the UI and utility libraries as the program calls them: localised strings,
 * attribute-driven dialogs and their validators, the text serializer, options storage and the
 * about box, dialog and drawing helpers, command items, history and undo lists, open/save
 * handling, a form cache, layout, selection and window-state watchers, an LRU cache, async
 * operations and small helpers. Tests that need forms run their body through Ui.run and register a
 * whenShown handler, keyed by the form's type name, before the call that opens a modal dialog; the
 * handler fills in fields and closes the dialog so the call can return. Message boxes are answered
 * through answerMessageBox, which hands their text to the test. The types at the top are fixtures:
 * a record with one field of each kind for the serializer, attributed classes for the dialogs, and
 * callbacks and operations that log what the library calls on them.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using loc;
using melsatix;
using melsatix.drawing;
using GraphicsHelper = melsatix.drawing.GraphicsHelper;
using melsatix.ui;
using melsatix.ui.dlg;
using solritec.async;
using solritec.cache;
using synovik;
using Xunit;

namespace brivalio.tests
{
	public enum Shade { Light, Dark }

	public class Record
	{
		public string Name;
		public int[] Numbers;
		/// <summary>
		/// Tells the serializer the list items are strings; the test expects "a" and "b c" back as
		/// strings.
		/// </summary>
		[XmlElement(typeof(string))]
		public ArrayList Tags=new ArrayList();
		public Shade Shade;
		public DateTime When;
		/// <summary>
		/// The test sets this to null before writing and expects "kept" after reading, so a null
		/// field isn't written and the initialiser's value survives.
		/// </summary>
		public string Missing="kept";
		public double Ratio;
		public long Big;
		public float Part;
		/// <summary>
		/// A nested Record checks that objects inside objects are written and read back.
		/// </summary>
		public Record Child;
	}

	public class NotSeven : IDlgElemValidator
	{
		/// <summary>
		/// Sets the message before checking, so errMsg is filled even when the value passes; only a
		/// value whose text is "7" fails.
		/// </summary>
		public bool isValid(object o, object outer, ref string errMsg)
		{
			errMsg="must not be 7";
			return o.ToString()!="7";
		}
	}

	/// <summary>
	/// The title given here becomes the dialog caption.
	/// </summary>
	[DProperties("Player")]
	public class Player
	{
		[DLayout("Name")]
		public string Name="Anna";
		/// <summary>
		/// Bounds are inclusive: 3000 passes and 3001 fails.
		/// </summary>
		[DLayout("Rating"), DIntValueRange(0, 3000)]
		public int Rating=1500;
		[DLayout("Lucky", Validator=typeof(NotSeven))]
		public int Lucky=3;
		[DLayout("Active")]
		public bool Active;
	}

	public class Range
	{
		/// <summary>
		/// Uses the range validator, which wants "low-high" with low not above high.
		/// </summary>
		[DLayout("Moves", Validator=typeof(RangeDlgElement))]
		public string Moves="1-40";
	}

	/// <summary>
	/// Logs each call as "new", "open &lt;name&gt;" or "save &lt;name&gt;" so the test can check
	/// their order.
	/// </summary>
	public class Callback : IOpenSaveCallback
	{
		public ArrayList Calls=new ArrayList();
		public bool Changed;
		public bool HasChanged { get { return Changed; } }
		public void handleNew() { Calls.Add("new"); }
		/// <summary>
		/// A missing file throws, so the handler's error path runs.
		/// </summary>
		public void handleOpen(string f) { if(!File.Exists(f)) throw new IOException("gone"); Calls.Add("open "+Path.GetFileName(f)); }
		/// <summary>
		/// Writing the file comes before logging, so a save to a bad path throws and adds no entry;
		/// a good save clears Changed.
		/// </summary>
		public void handleSave(string f) { File.WriteAllText(f, ""); Calls.Add("save "+Path.GetFileName(f)); Changed=false; }
	}

	public class AddOp : BaseAsynOp
	{
		public int Result;
		public bool Finished;
		/// <summary>
		/// Runs the work: adds the two ints passed in args.
		/// </summary>
		public override void func(object[] args) { Result=(int)args[0]+(int)args[1]; }
		/// <summary>
		/// Sets the flag the test polls for.
		/// </summary>
		public override void finished(object[] args) { Finished=true; }
	}

	public class Hello
	{
		public static string[] Got;
		/// <summary>
		/// Static entry point that runApp calls; it keeps the arguments for the test.
		/// </summary>
		public static void main(string[] args) { Got=args; }
	}

	/// <summary>
	/// The melsatix library, as a program calls it.
	/// </summary>
	[Collection("culture")]
	public class LibraryTests
	{
		/// <summary>
		/// Shows a form and makes it the application main form, which the library dialogs use as
		/// their parent.
		/// </summary>
		static Form host()
		{
			Form f=new Form();
			f.Show();
			UIAppBase.MainForm=f;
			return f;
		}

		/// <summary>
		/// Walks the control tree depth first, adding each match before its children's matches, so
		/// indexes follow the tree order.
		/// </summary>
		static ArrayList all(Control c, Type t)
		{
			ArrayList l=new ArrayList();
			foreach(Control k in c.Controls)
			{
				if(t.IsInstanceOfType(k))
					l.Add(k);
				l.AddRange(all(k, t));
			}
			return l;
		}

		static void okOf(Form f)
		{
			// Button 0 of the first toolbar is OK in forms built by addOKCancel; button 1 is
			// Cancel.
			Ui.click((ToolBar)all(f, typeof(ToolBar))[0], 0);
		}

		[Fact]
		public void LocalisedStringsAndLanguageChooser()
		{
			Ui.run(delegate
			{
				CultureInfo old=L.Culture;
				CultureInfo seen=null;
				// Captures the culture the change event passes.
				L.CultureChangedEventHandler h=c => seen=c;
				L.CultureChanged+=h;
				try
				{
					L.Culture=new CultureInfo("de-DE");
					Assert.Equal("de", seen.TwoLetterISOLanguageName);
					// Text before the § is the default; the "de:" part after it is used while the
					// culture is German, and format arguments are filled in either way.
					Assert.Equal("Weiß", L.format("White§de:Weiß"));
					Assert.Equal("Zug 3", L.format("Move {0}§de:Zug {0}", 3));
					Assert.Equal("Plain", L.trimmed(" Plain "));
					Form f=host();
					MainMenu mm=new MainMenu();
					f.Menu=mm;
					// Adds a language menu whose caption follows the current culture.
					L.insertLanguageChangeMiDlg(mm);
					Assert.Equal("Sprache", mm.MenuItems[0].Text);
					Ui.whenShown("LanguageSelector", delegate(Form d)
					{
						Assert.Equal("Sprachwahl", d.Text);
						((RadioButton)all(d, typeof(RadioButton))[1]).Checked=true;
						okOf(d);
					});
					// The handler picks the second radio button, English, and presses OK.
					mm.MenuItems[0].PerformClick();
					Assert.Equal("en", L.Culture.TwoLetterISOLanguageName);
					Assert.Equal("White", L.format("White§de:Weiß"));
					f.Close();
				}
				finally
				{
					L.CultureChanged-=h;
					// Restored in finally so later tests see the culture they started with.
					L.Culture=old;
				}
			});
		}

		[Fact]
		public void AttributedDialogEditsObjects()
		{
			Ui.run(delegate
			{
				Form f=host();
				Player p=new Player();
				Ui.whenShown("dlg.DialogForm", delegate(Form d)
				{
					Assert.Equal("Player", d.Text);
					ArrayList tbs=all(d, typeof(TextBox));
					Assert.Equal("Anna", ((TextBox)tbs[0]).Text);
					Assert.Equal("1500", ((TextBox)tbs[1]).Text);
					((TextBox)tbs[0]).Text="Berta";
					((TextBox)tbs[1]).Text=" 2100 ";
					((CheckBox)all(d, typeof(CheckBox))[0]).Checked=true;
					// The rating is entered with spaces around it and still reads back as 2100, so
					// the integer check trims.
					okOf(d);
				});
				Assert.Equal(DialogResult.OK, AttributedDialog.executeDialog(p, f));
				// The dialog closes without hiding the host form.
				Assert.True(f.Visible);
				Assert.Equal("Berta", p.Name);
				Assert.Equal(2100, p.Rating);
				Assert.True(p.Active);
				// OK with an invalid field shows its message and keeps the dialog open.
				string err=null;
				Ui.whenShown("dlg.DialogForm", delegate(Form d)
				{
					((TextBox)all(d, typeof(TextBox))[1]).Text="abc";
					// The message box text is captured instead of shown; the dialog must stay open
					// after the failed OK.
					Ui.answerMessageBox(s => err=s);
					okOf(d);
					Assert.True(Ui.waitFor(() => err!=null, 5000));
					Assert.True(d.Visible);
					Ui.click((ToolBar)all(d, typeof(ToolBar))[0], 1);
				});
				Assert.Equal(DialogResult.Cancel, AttributedDialog.executeDialog(p, f));
				// The message is the field's label followed by the validator text; the failed
				// entry left the object unchanged.
				Assert.Equal("Rating must be an integer number", err);
				Assert.Equal(2100, p.Rating);

				// Several objects: one tab each.
				Range r=new Range();
				Player q=new Player();
				Ui.whenShown("dlg.DialogForm", delegate(Form d)
				{
					TabControl tc=(TabControl)all(d, typeof(TabControl))[0];
					Assert.Equal(new[] { "Game", "Who" }, new[] { tc.TabPages[0].Text, tc.TabPages[1].Text });
					((TextBox)all(tc.TabPages[0], typeof(TextBox))[0]).Text="5-10";
					((TextBox)all(tc.TabPages[1], typeof(TextBox))[0]).Text="Carl";
					okOf(d);
				});
				// Several objects give one tab each, named in the same order, and OK writes every
				// tab back to its object.
				AttributedDialog.executeDialog("two", new object[] { r, q }, new[] { "Game", "Who" }, f);
				Assert.Equal("5-10", r.Moves);
				Assert.Equal("Carl", q.Name);
				f.Close();
			});
		}

		[Fact]
		public void DialogValidators()
		{
			string msg=null;
			// Integers are trimmed before parsing, so " 12 " passes and "1x" fails.
			Assert.True(new IntStringValidator().isValid(" 12 ", null, ref msg));
			Assert.False(new IntStringValidator().isValid("1x", null, ref msg));
			Assert.Equal("must be an integer number", msg);
			Assert.False(new DIntValueRangeAttribute(0, 3000).isValid("3001", null, ref msg));
			Assert.Equal("must be between 0 and 3000", msg);
			Assert.True(new DIntValueRangeAttribute(0, 3000).isValid("3000", null, ref msg));
			// Equal bounds pass; only a low bound above the high one fails.
			Assert.True(new RangeDlgElement().isValid("5-5", null, ref msg));
			Assert.False(new RangeDlgElement().isValid("9-5", null, ref msg));
			Assert.Equal("lower bound must be lesser than upper bound", msg);
			Assert.False(new RangeDlgElement().isValid("9", null, ref msg));
			Assert.Equal("must be in format: xx-yy", msg);
			// The date packs year*10000+month*100+day and drops the time; reading it back gives
			// midnight of that day.
			Assert.Equal(20240315, DateTimeHelper.dateTime2IntDate(new DateTime(2024, 3, 15, 10, 0, 0)));
			Assert.Equal(new DateTime(2024, 3, 15), DateTimeHelper.intDate2DateTime(20240315));
		}

		[Fact]
		public void SerializerWritesAndReadsBack()
		{
			Record r=new Record();
			// Quotes, a semicolon and brackets check that the string is escaped.
			r.Name="say \"hi\"; (ok)";
			r.Numbers=new[] { 3, -1 };
			r.Tags.Add("a");
			r.Tags.Add("b c");
			r.Shade=Shade.Dark;
			r.When=new DateTime(2006, 5, 4, 3, 2, 1);
			r.Missing=null;
			r.Ratio=0.25;
			// The value is above the int range, so it checks that long is kept whole.
			r.Big=5000000000L;
			r.Part=1.5f;
			r.Child=new Record();
			r.Child.Name="inner";
			StringWriter sw=new StringWriter();
			new SynovikSerializer().Serialize(sw, r);
			Record b=(Record)new SynovikSerializer().Deserialize(new StringReader(sw.ToString()), typeof(Record));
			Assert.Equal(r.Name, b.Name);
			Assert.Equal(r.Numbers, b.Numbers);
			Assert.Equal(new object[] { "a", "b c" }, b.Tags.ToArray());
			Assert.Equal(Shade.Dark, b.Shade);
			Assert.Equal(r.When, b.When);
			Assert.Equal("kept", b.Missing);
			Assert.Equal(0.25, b.Ratio);
			Assert.Equal(5000000000L, b.Big);
			Assert.Equal(1.5f, b.Part);
			Assert.Equal("inner", b.Child.Name);
			MemoryStream ms=new MemoryStream();
			SynovikSerializer compact=new SynovikSerializer();
			// Compressed output has no line breaks, yet a plain serializer reads it back.
			compact.WriteCompressed=true;
			compact.Serialize(ms, r);
			Assert.DoesNotContain("\n", System.Text.Encoding.UTF8.GetString(ms.ToArray()));
			Assert.Equal(r.Name, ((Record)new SynovikSerializer().Deserialize(new MemoryStream(ms.ToArray()), typeof(Record))).Name);
			// Cut-off input throws the serializer's own exception type.
			Assert.Throws<SynovikSerializerException>(() => new SynovikSerializer().Deserialize(new StringReader("{ Name=\"x\"; ?"), typeof(Record)));
		}

		[Fact]
		public void AppOptionsAboutAndPaths()
		{
			Ui.run(delegate
			{
				UIApp.Name="Library Test App";
				UIApp.Version="1.2.3";
				// The options file is "<app name>.options" in the roaming application data folder;
				// deleting it makes loadOptions return null.
				File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Library Test App.options"));
				Assert.Null(UIApp.loadOptions());
				Record r=new Record();
				r.Name="saved";
				UIApp.saveOptions(r);
				Assert.Equal("saved", ((Record)UIApp.loadOptions()).Name);
				string about=null;
				Ui.answerMessageBox(s => about=s);
				// The about text holds the name, "Version " with the version, and "Unregistered".
				UIApp.showAboutBox();
				Assert.Contains("Library Test App", about);
				Assert.Contains("Version 1.2.3", about);
				Assert.Contains("Unregistered", about);
				Assert.Equal(Path.GetDirectoryName(typeof(UIApp).Assembly.Location), UIAppBase.AppPath);
				Assert.True(File.Exists(UIAppBase.AppFileName));
				// A help file that can't be found gives a "No help available" message instead of
				// help.
				UIAppBase.HelpFile="nohelp";
				string help=null;
				Ui.answerMessageBox(s => help=s);
				UIAppBase.showHelp("options");
				Assert.Equal("No help available", help);
			});
		}

		[Fact]
		public void DialogHelpers()
		{
			Ui.run(delegate
			{
				Form parent=host();
				parent.Bounds=new Rectangle(100, 100, 300, 300);
				Form d=new Form();
				d.Size=new Size(100, 50);
				UIHelper.centerParent(d, parent);
				Rectangle pb=parent.Bounds;
				// The dialog is centred on the parent's bounds: offset by half the difference in
				// width and in height.
				Assert.Equal(new Point(pb.Left+(pb.Width-d.Width)/2, pb.Top+(pb.Height-d.Height)/2), d.Location);
				UIHelper.addOKCancel(d, "help");
				ToolBar tb=(ToolBar)all(d, typeof(ToolBar))[0];
				// A help topic adds a third button after OK and Cancel.
				Assert.Equal(3, tb.Buttons.Count);
				bool hidden=false;
				Ui.whenShown("System.Windows.Forms.Form", delegate(Form f)
				{
					// The parent is hidden while the dialog shows and visible again afterwards.
					hidden=!parent.Visible;
					Ui.click(tb, 1);
				});
				Assert.Equal(DialogResult.Cancel, UIHelper.showDialogFormHideParent(d, parent));
				Assert.True(hidden);
				Assert.True(parent.Visible);
				bool checkedIt=false;
				Form e=new Form();
				// The check delegate runs when OK is pressed; returning true lets the dialog close
				// with OK.
				UIHelper.addOKCancel(e, delegate(ref Control c, ref string m) { checkedIt=true; return true; });
				Ui.whenShown("System.Windows.Forms.Form", f => okOf(f));
				Assert.Equal(DialogResult.OK, UIHelper.showDialog(e, parent));
				Assert.True(checkedIt);
				Ui.whenShown("CommonDialog+DialogForm", f => f.Close());
				// Closing the colour dialog without a choice returns the colour passed in.
				Assert.Equal(Color.Teal, UIHelper.chooseColorDialog(Color.Teal));
				Bitmap bmp=new Bitmap(20, 10);
				Control c2=new Control();
				c2.Size=bmp.Size;
				UIHelper.paintBlackBorder(c2, Graphics.FromImage(bmp));
				// Only the border is painted: the corner pixel is black and the inside stays
				// transparent.
				Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(19, 9).ToArgb());
				Assert.Equal(0, bmp.GetPixel(5, 5).ToArgb());
				c2.Width=100;
				UIHelper.vertCenter(c2, new Rectangle(50, 0, 300, 20));
				// Centring a 100-wide control in a 300-wide area starting at 50 gives
				// 50+(300-100)/2 = 150.
				Assert.Equal(150, c2.Left);
				parent.Close();
			});
		}

		[Fact]
		public void CommandsAsMenuItemsAndButtons()
		{
			Ui.run(delegate
			{
				Form f=host();
				MainCmdItem main=new MainCmdItem();
				main.init(f);
				// init installs the command's main menu on the form.
				Assert.Same(main.mainMenu, f.Menu);
				int clicks=0;
				CmdItem file=CmdItem.add(main.mainMenu, "File");
				// Given a toolbar, add creates a menu item and a button that share the click
				// delegate; Enabled and Checked are copied to the button.
				CmdItem go=CmdItem.add(file, "Go", delegate { clicks++; }, new Bitmap(16, 16), main.tbMain);
				Assert.Equal("Go", file.MyMenuItem.MenuItems[0].Text);
				Assert.Equal(1, main.tbMain.Buttons.Count);
				go.MyMenuItem.PerformClick();
				Ui.click(main.tbMain, 0);
				Assert.Equal(2, clicks);
				go.Enabled=false;
				Assert.False(main.tbMain.Buttons[0].Enabled);
				go.RadioCheck=true;
				go.Checked=true;
				// A checked radio item shows as a pushed button.
				Assert.True(main.tbMain.Buttons[0].Pushed);
				go.changeText("Went", false);
				Assert.Equal("Went", go.MyMenuItem.Text);
				// Items without a toolbar button don't become radio items.
				Assert.False(CmdItem.add(main.mainMenu, "Plain", delegate { }).RadioCheck);

				ContextCmdMenu ctx=new ContextCmdMenu();
				CmdItem.add(ctx, "Copy", delegate { clicks++; });
				// Attaches the context menu to the form; clearContextContainer removes it again.
				ctx.setContextContainer(f);
				Assert.Same(ctx.cm, f.ContextMenu);
				ctx.cm.MenuItems[0].PerformClick();
				Assert.Equal(3, clicks);
				ContextCmdMenu.clearContextContainer(f);
				Assert.Null(f.ContextMenu);

				// Adds a "How to <topic>" item that shows its text in a message box.
				CmdItem.addHowTo(file, "move", "Drag the piece.");
				string shown=null;
				Ui.answerMessageBox(s => shown=s);
				file.MyMenuItem.MenuItems[1].PerformClick();
				Assert.Equal("How to move", file.MyMenuItem.MenuItems[1].Text);
				Assert.Equal("Drag the piece.", shown);
				f.Close();
			});
		}

		[Fact]
		public void HistoryFollowsBackAndForward()
		{
			Ui.run(delegate
			{
				MainMenu mm=new MainMenu();
				HistoryList h=new HistoryList();
				h.BackCmd=CmdItem.add(mm, "Back");
				h.ForwardCmd=CmdItem.add(mm, "Forward");
				ArrayList states=new ArrayList();
				// StateChanged fires only for back and forward, not for record.
				h.StateChanged+=delegate(object s, HistoryList.StateChangedEventArgs a) { states.Add(a.State); };
				h.record("a");
				h.record("b");
				// Recording the current entry again is ignored, so the list is a, b, c.
				h.record("b");
				h.record("c");
				Assert.True(h.BackCmd.Enabled);
				Assert.False(h.ForwardCmd.Enabled);
				h.BackCmd.MyMenuItem.PerformClick();
				h.BackCmd.MyMenuItem.PerformClick();
				Assert.Equal("a", h.Current);
				Assert.False(h.BackCmd.Enabled);
				h.ForwardCmd.MyMenuItem.PerformClick();
				// From c: back gives b, back gives a, forward gives b.
				Assert.Equal(new object[] { "b", "a", "b" }, states.ToArray());
				h.record("d");
				// Recording from b drops the entries ahead of it, so c is gone.
				Assert.Equal(new object[] { "a", "b", "d" }, h.Data);
				Assert.False(h.ForwardCmd.Enabled);
				h.MaxEntries=3;
				// After MaxEntries is set, back is disabled and, once x, y and z are recorded,
				// only the last two stay.
				Assert.False(h.BackCmd.Enabled);
				h.record("x");
				h.record("y");
				h.record("z");
				Assert.Equal(new object[] { "y", "z" }, h.Data);
				HistoryList bare=new HistoryList();
				bare.BackCmd=CmdItem.add(mm, "Back");
				bare.ForwardCmd=CmdItem.add(mm, "Forward");
				bare.record("a");
				bare.record("b");
				bare.BackCmd.MyMenuItem.PerformClick();
				// One back from b reaches the first entry, so back turns off.
				Assert.False(bare.BackCmd.Enabled);
			});
		}

		[Fact]
		public void UndoRedoOfRecordedActions()
		{
			Ui.run(delegate
			{
				MainMenu mm=new MainMenu();
				ToolBar tb=new ToolBar();
				UndoRedoHandler ur=new UndoRedoHandler();
				// init adds an undo and a redo menu item and two toolbar buttons.
				ur.init(mm, tb);
				Assert.Equal(2, tb.Buttons.Count);
				ArrayList list=new ArrayList();
				UndoRedoHandler.ActionDelegate add=delegate(bool fDo, object[] args)
				{
					if(fDo) list.Add(args[0]);
					else list.Remove(args[0]);
				};
				// doAction runs the delegate with fDo true and records it; undo calls it with fDo
				// false.
				ur.doAction("Add 1", true, add, new object[] { 1 });
				ur.doAction("Add 2", true, add, new object[] { 2 });
				// Captions read "Undo: " or "Redo: " with the action name; redo is disabled until
				// something is undone.
				Assert.Equal("Undo: Add 2", mm.MenuItems[0].Text);
				Assert.False(mm.MenuItems[1].Enabled);
				mm.MenuItems[0].PerformClick();
				Assert.Equal(new object[] { 1 }, list.ToArray());
				Assert.Equal("Redo: Add 2", mm.MenuItems[1].Text);
				// Toolbar button 1 is redo.
				Ui.click(tb, 1);
				Assert.Equal(new object[] { 1, 2 }, list.ToArray());
				Assert.False(ur.redo());
				ur.undo();
				ur.doAction("Add 3", true, add, new object[] { 3 });
				// A new action after an undo discards what could have been redone.
				Assert.False(ur.redo());
				ur.clear();
				Assert.False(ur.undo());
				Assert.Equal(Color.Red, ColorFactory.getColor(13));
				Assert.Equal(Color.Blue, ColorFactory.getColor(1));
			});
		}

		[Fact]
		public void OpenSaveAndRecentFiles()
		{
			Ui.run(delegate
			{
				string file=Path.GetTempFileName();
				MainMenu mm=new MainMenu();
				MenuItem fileMenu=mm.MenuItems.Add("File");
				OpenSaveHandler os=new OpenSaveHandler();
				Callback cb=new Callback();
				os.Parent=fileMenu;
				os.CallBack=cb;
				os.RecentList=new ArrayList();
				// init adds five items under the parent menu; New is at 0, Save at 2 and the
				// recent-files submenu at 4.
				os.init();
				Assert.Equal(5, fileMenu.MenuItems.Count);
				os.open(file);
				Assert.Equal(file, os.RecentList[0]);
				cb.Changed=true;
				// Save clears Changed, so the New that follows doesn't ask to save again.
				fileMenu.MenuItems[2].PerformClick();
				fileMenu.MenuItems[0].PerformClick();
				Assert.Equal(new object[] { "open "+Path.GetFileName(file), "save "+Path.GetFileName(file), "new" }, cb.Calls.ToArray());
				File.Delete(file);
				string msg=null;
				Ui.answerMessageBox(s => msg=s);
				fileMenu.MenuItems[4].MenuItems[0].PerformClick();
				// Opening a recent file that has gone shows a message and removes it from the
				// list.
				Assert.Equal("File <"+file+"> doesn't exist!", msg);
				Assert.Empty(os.RecentList);
				Ui.answerMessageBox(s => msg=s);
				os.open(file);
				// When the callback throws, a "Can't open" message is shown and the handler falls
				// back to New.
				Assert.StartsWith("Can't open", msg);
				Assert.Equal("new", cb.Calls[cb.Calls.Count-1]);
				int calls=cb.Calls.Count;
				Ui.answerMessageBox(s => msg=s);
				// A path under a file can't be written, so the save fails with a message and
				// nothing new is logged.
				os.save(Path.Combine(file, "x"));
				Assert.StartsWith("Can't save", msg);
				Assert.Equal(calls, cb.Calls.Count);
				os.EnableSave=false;
				Assert.False(fileMenu.MenuItems[2].Enabled);
			});
		}

		[Fact]
		public void FormCacheLayouterSelectionAndWindowState()
		{
			Ui.run(delegate
			{
				Form a=FormCache.getForm(typeof(Form));
				// getForm keeps one form per type; clear disposes the cached forms.
				Assert.Same(a, FormCache.getForm(typeof(Form)));
				FormCache.clear();
				Assert.True(a.IsDisposed);

				Form f=new Form();
				Label l1=new Label(), l2=new Label();
				ControlLineLayouter cl=new ControlLineLayouter(f);
				cl.add(l1, 10, 50);
				cl.add(l2, 10, 150);
				cl.layout(new Rectangle(0, 5, 212, 20));
				Assert.Equal(new Rectangle(4, 5, 50, 20), l1.Bounds);
				// The 212 width is split as 4+50+4+150+4: four pixels before, between and after
				// the labels.
				Assert.Equal(new Rectangle(58, 5, 150, 20), l2.Bounds);

				Rectangle sel=Rectangle.Empty;
				SelectionDrawer sd=new SelectionDrawer(f);
				sd.RectSelected+=delegate(object s, Rectangle r) { sel=r; };
				f.Show();
				Ui.call(f, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 30, 40, 0));
				Ui.call(f, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 20, 10, 0));
				Ui.call(f, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
				// The selection spans the press point (30,40) and the release point (10,10): x 10
				// to 30, y 10 to 40.
				Assert.Equal(new Rectangle(10, 10, 20, 30), sel);
				f.Close();

				melsatix.ui.PersistentWindowState ws=new melsatix.ui.PersistentWindowState(new Form());
				ws.Position=new Point(40, 60);
				ws.Size=new Size(300, 200);
				Form g=new Form();
				g.StartPosition=FormStartPosition.Manual;
				bool saved=false;
				melsatix.ui.PersistentWindowStateWatcher w=new melsatix.ui.PersistentWindowStateWatcher(ws, g);
				w.SaveStateEvent+=delegate { saved=true; };
				g.Show();
				// An always-false condition just pumps messages for 100 ms so the form finishes
				// showing.
				Ui.waitFor(() => false, 100);
				// The watcher applies the stored size when the form appears, tracks moves and
				// resizes, and raises SaveStateEvent on close.
				Assert.Equal(new Size(300, 200), g.Size);
				g.Location=new Point(70, 80);
				g.Size=new Size(320, 210);
				Assert.Equal(new Point(70, 80), ws.Position);
				Assert.Equal(new Size(320, 210), ws.Size);
				g.Close();
				Assert.True(saved);

				solritec.ui.PersistentWindowState ws2=null;
				Form h=new Form();
				h.StartPosition=FormStartPosition.Manual;
				// Given a null state by reference, the watcher creates one and stores it in the
				// variable.
				solritec.ui.PersistentWindowStateWatcher w2=new solritec.ui.PersistentWindowStateWatcher(ref ws2, h);
				h.Show();
				Ui.waitFor(() => false, 100);
				h.Location=new Point(90, 100);
				Assert.Equal(new Point(90, 100), ws2.Position);
				h.Close();
			});
		}

		[Fact]
		public void DrawingHelpersAndPrivateFont()
		{
			Ui.run(delegate
			{
				Bitmap ball=(Bitmap)GraphicsHelper.createBallImage(21, Color.Red, Color.Blue);
				// Corners outside the ball stay white; the middle leans to the first colour and
				// the top edge to the second.
				Assert.Equal(Color.White.ToArgb(), ball.GetPixel(0, 0).ToArgb());
				Assert.True(ball.GetPixel(10, 10).R>200);
				Assert.True(ball.GetPixel(10, 1).B>150);
				Bitmap rect=(Bitmap)GraphicsHelper.createShadedRect(new Size(20, 20), Color.Gray, 4);
				Assert.Equal(Color.White.ToArgb(), rect.GetPixel(10, 0).ToArgb());
				// The top row is white and the bottom row black, the row above the bottom differs
				// from the fill, and the middle keeps the fill colour.
				Assert.Equal(Color.Black.ToArgb(), rect.GetPixel(10, 19).ToArgb());
				Assert.NotEqual(Color.Gray.ToArgb(), rect.GetPixel(10, 18).ToArgb());
				Assert.Equal(Color.Gray.ToArgb(), rect.GetPixel(10, 10).ToArgb());
				Bitmap ell=(Bitmap)GraphicsHelper.createEllipse(new Size(30, 20), Color.Yellow, Color.Green);
				Assert.Equal(Color.White.ToArgb(), ell.GetPixel(0, 0).ToArgb());
				Assert.Equal(Color.Yellow.ToArgb(), ell.GetPixel(15, 10).ToArgb());

				Bitmap dst=new Bitmap(10, 10);
				Graphics gr=Graphics.FromImage(dst);
				gr.Clear(Color.Blue);
				Bitmap src=new Bitmap(10, 10);
				Graphics gs=Graphics.FromImage(src);
				gs.Clear(Color.Magenta);
				gs.FillRectangle(Brushes.Red, 0, 0, 5, 10);
				// Pixels of the key colour are skipped, so the blue below shows through on the
				// right half.
				GraphicsHelper.drawImageTransparent(gr, src, Color.Magenta, 0, 0);
				Assert.Equal(Color.Red.ToArgb(), dst.GetPixel(2, 2).ToArgb());
				Assert.Equal(Color.Blue.ToArgb(), dst.GetPixel(7, 2).ToArgb());

				Bitmap text=new Bitmap(100, 40);
				gr=Graphics.FromImage(text);
				gr.Clear(Color.White);
				Font font=new Font(FontFamily.GenericSansSerif, 10);
				GraphicsHelper.drawStringRightAdjusted(gr, "W", 100, 0, font, Brushes.Black);
				GraphicsHelper.drawStringCentered(gr, "W", new Rectangle(0, 20, 100, 20), font, Brushes.Black);
				Func<int, int, int, int, bool> ink=delegate(int x0, int x1, int y0, int y1)
				{
					// Reports whether any pixel in the x and y ranges, end excluded, is dark.
					for(int x=x0;x<x1;x++)
						for(int y=y0;y<y1;y++)
							if(text.GetPixel(x, y).R<128)
								return true;
					return false;
				};
				// Right-adjusted at 100, the glyph lies in the right fifth; centred, it lies in
				// the middle of the lower band.
				Assert.True(ink(80, 100, 0, 20) && !ink(0, 60, 0, 20));
				Assert.True(ink(40, 60, 20, 40) && !ink(0, 30, 20, 40) && !ink(70, 100, 20, 40));

				Assert.True(GraphicsHelper.FaktorMmToScreen>1);
				// The order of the two points doesn't matter: the smaller corner and the absolute
				// sizes are taken.
				Assert.Equal(new Rectangle(2, 3, 5, 7), GraphicsHelper.createRectangleFromTwoPoints(new Point(7, 10), new Point(2, 3)));

				Font pf=PrivateFont.create("brivalio", 12, FontStyle.Regular);
				Assert.Equal(12, pf.Size);
				// Loading a font name with no file throws FileNotFoundException.
				Assert.Throws<FileNotFoundException>(() => PrivateFont.create("nosuchfont", 12, FontStyle.Regular));
				FontEx fx=FontEx.createClearTypeFont("Liberation Sans", 10);
				gr.Clear(Color.White);
				fx.drawString(gr, "Hello", 5, 5);
				Assert.True(ink(5, 60, 5, 25) && !ink(0, 5, 0, 40) && !ink(0, 100, 0, 5) && !ink(60, 100, 0, 40));
				Assert.Equal("Liberation Sans", System.Runtime.InteropServices.Marshal.PtrToStringUni((IntPtr)Ui.get(fx, "handle")+28));
				fx.Dispose();
				// The caller's Graphics stays usable after the offscreen bitmap is made.
				new OffscreenGraphics().init(new Control() { Size=new Size(30, 30) }, gr);
				gr.Clear(Color.White);
			});
		}

		[Fact]
		public void CacheEvictsTheLeastRecentlyUsed()
		{
			Cache c=new Cache();
			c.MaxEntries=2;
			ArrayList out1=new ArrayList();
			// Reports each entry pushed out, as key=value.
			c.EntryMovedOut+=delegate(object k, object v) { out1.Add(k+"="+v); };
			c.store("a", 1);
			c.store("b", 2);
			Assert.Equal(1, c.lookup("a"));
			c.store("c", 3);
			Assert.Null(c.lookup("b"));
			c.store("a", 4);
			c.store("d", 5);
			// Looking up a makes it recent, so c pushes out b; storing a again only replaces its
			// value, and d pushes out c.
			Assert.Equal(new object[] { "b=2", "c=3" }, out1.ToArray());
			Assert.Equal(4, c.lookup("a"));
			Assert.Equal(5, c.lookup("d"));
		}

		[Fact]
		public void AsyncOperationsFinishOnCheck()
		{
			AddOp op=new AddOp();
			// Starts the operation; finished is delivered only while checkOperations is being
			// polled, here every 10 ms for up to five seconds.
			op.call(new object[] { 2, 3 }, null);
			DateTime end=DateTime.Now.AddSeconds(5);
			while(!op.Finished && DateTime.Now<end)
			{
				Thread.Sleep(10);
				AsyncManager.checkOperations();
			}
			Assert.True(op.Finished);
			Assert.Equal(5, op.Result);
		}

		[Fact]
		public void UtilHelpers()
		{
			Assert.IsType<ArrayList>(Util.createObject("System.Collections.ArrayList"));
			// A name can carry an assembly after a comma; createObjectWithDeepLookup finds the
			// type without one, and an unknown name gives null.
			Assert.IsType<Record>(Util.createObject("brivalio.tests.Record,Brivalio.Tests"));
			Assert.Null(Util.createObject("No.Such"));
			Assert.IsType<Record>(Util.createObjectWithDeepLookup("brivalio.tests.Record"));
			// runApp calls the type's static main with the arguments and returns null; for an
			// unknown type it returns an ApplicationException instead of throwing.
			Assert.Null(Util.runApp("brivalio.tests.Hello,Brivalio.Tests", new[] { "x" }));
			Assert.Equal(new[] { "x" }, Hello.Got);
			Assert.IsType<ApplicationException>(Util.runApp("No.Such", null));
			string s="a\u20acb\u00ff";
			Assert.Equal(s, Util.byteArray2string(Util.string2byteArray(s)));
			// Items are trimmed and empty ones dropped.
			Assert.Equal(new[] { "a", "b" }, Util.trimAndSplit(" a,,b ", ','));
			// Rounds toward negative infinity: -0.5 gives -1 and 2.9 gives 2.
			Assert.Equal(-1, Util.roundItDown(-0.5));
			Assert.Equal(2, Util.roundItDown(2.9));
			Assert.Equal("1.5 x", Util.neutralFormat("{0} {1}", 1.5, "x"));
			Assert.Equal("0.25", Util.double2String(0.25));
			Assert.Equal("1.0.0.0", Util.getAssVersion(typeof(Util).Assembly));
			Assert.Equal(Shade.Dark, Util.parseEnum(typeof(Shade), "Dark"));
			TextWriter old=Console.Out;
			StringWriter sw=new StringWriter();
			Console.SetOut(sw);
			// The count is in tenths of a percent, so 523 prints as 52.3 %, after a carriage
			// return that rewrites the line; the null variant prints nothing.
			Util.ConsoleProgressNotification("Loading", 523);
			Util.NullProgressNotification("Loading", 600);
			Console.SetOut(old);
			Assert.EndsWith("\rLoading   52.3 %", sw.ToString());
			string[] nums={ "10", "9", "b", "a" };
			// Numbers sort by value and ahead of plain text.
			Array.Sort(nums, new solritec.StringNumberComparer());
			Assert.Equal(new[] { "9", "10", "a", "b" }, nums);

			byte[] ba=new byte[8];
			// With the flag the value is written high byte first at offset 1; read without the
			// flag the same bytes give 0x3412.
			solritec.ByteArrayConverter.setUShort(ba, 1, 0x1234, true);
			Assert.Equal(new byte[] { 0, 0x12, 0x34, 0, 0, 0, 0, 0 }, ba);
			Assert.Equal(0x1234, solritec.ByteArrayConverter.getUShort(ba, 1, true));
			Assert.Equal(0x3412, solritec.ByteArrayConverter.getUShort(ba, 1));
			Assert.Equal(0x12345678, solritec.ByteArrayConverter.getInt(new byte[] { 0x12, 0x34, 0x56, 0x78 }, 0, true));
			Assert.Equal(1.5, solritec.ByteArrayConverter.getDouble(BitConverter.GetBytes(1.5), 0));
		}
	}
}

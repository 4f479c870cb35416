using System;
using System.Windows.Forms;
using System.Drawing;
using loc;
using melsatix.ce;

namespace melsatix.ui
{
/// <summary>
/// Für alle möglichen Anwendungen, insbesondere Datei öffnen und Speichern
/// </summary>
public class OpenSaveHandler
{
	
	/// <summary>
	/// Dialog filter string in the "Description|pattern" form; the constructor sets it to all
	/// files, and the open and save dialogs read it each time they are shown.
	/// </summary>
	public String Filter;
	/// <summary>
	/// Der Parent, an den das Menu dran gehängt werden soll.
	/// Falls Null, wird keine Menueleiste erzeugt.
	/// </summary>
	public Menu Parent = null;
	/// <summary>
	/// Must be set before any menu command runs; every handler calls into it without a null check.
	/// </summary>
	public IOpenSaveCallback CallBack;
	
	/// <summary>
	/// Liste von Recent files, wenn null entstehen keine recent files unter recent
	/// </summary>
	public System.Collections.ArrayList RecentList=null;

	/// <summary>
	/// Parent, CallBack and RecentList are plain fields, so set them before calling init.
	/// </summary>
	public OpenSaveHandler()
	{
		this.Filter = L.format("All files (*.*)|*.*§de:Alle Dateien (*.*)|*.*");
	}

	private MenuItem miRecent=null;
	private string fileName;

	/// <summary>
	/// Recent processing
	/// </summary>
	/// <param name="newItem">new entry, null for create control</param>
	/// <param name="fOnlyRemove">true to avoid appending</param>
	private void setRecent(string newItem, bool fOnlyRemove)
	{
		// Nothing to do before init has built the Recent menu.
		if (miRecent==null)
			return;
		if (RecentList==null)
		{
			miRecent.Enabled = false;
		}
		else
		{
			// The submenu is rebuilt from RecentList on every call, so the list stays the only
			// source of the entries.
			miRecent.MenuItems.Clear();
			if (newItem!=null)
			{
				// Removing first keeps each name unique and moves a reopened file to the top
				// instead of adding a duplicate.
				RecentList.Remove(newItem);
				if (!fOnlyRemove)
					RecentList.Insert(0, newItem);
			}
			// Caps the list at ten entries by dropping the oldest from the end.
			while (RecentList.Count>10)
				RecentList.RemoveAt(RecentList.Count-1);
			foreach (String s in RecentList)
			{
				MenuItem mi = new MenuItem();
				miRecent.MenuItems.Add(mi);
				mi.Text = s;
				mi.Click += new EventHandler(this.ciRecentClicked);
			}
			// An empty list leaves Recent disabled, so the user never opens an empty submenu.
			miRecent.Enabled = miRecent.MenuItems.Count>0;
		}
	}

	private void ciRecentClicked(object sender, EventArgs e)
	{
		string s=null;
		MenuItem mi = sender as MenuItem;
		s = mi.Text;
		// The menu text is the full path; a file deleted since it was recorded is reported and
		// then dropped from the list.
		if (s!=null && System.IO.File.Exists(s))
		{
			open(s);
		}
		else
		{
			MessageBox.Show(L.format("File <{0}> doesn't exist!§de:Datei <{0}> existiert nicht!", new object[] { s }));
			setRecent(s, true); // nur entfernen
		}
	}

	/// <summary>
	/// init Without Toolbar
	/// </summary>
	public void init()
	{
		init(null, null, null, null);
	}
	/// <summary>
	/// Initialisiert das Filemenu und alles andere.
	/// </summary>
	/// <param name="icoNew">Icon für New ohne .</param>
	/// <param name="icoOpen">Icon für Open ohne .</param>
	/// <param name="icoSave">Icon für Save ohne .</param>
	/// <param name="tb">Toolbar, in die die Icons eingefuegt werden. Wenn null, wird Toolbar ignoriert</param>
	public void init(ToolBar tb, Icon icoNew, Icon icoOpen, Icon icoSave)
	{
		// The same caption serves as menu text and toolbar tooltip.
		String s = L.format("New§de:Neu");
		ciNew = CmdItem.add(Parent, s, s, new EventHandler(this.ciNewClick), icoNew, tb);
		ciOpen = CmdItem.add(Parent, L.format("Open...§de:Öffnen..."),
			L.format("Open§de:Öffnen"), new EventHandler(this.ciOpenClick), icoOpen, tb);
		s=L.format("Save§de:Speichern");
		ciSave = CmdItem.add(Parent, s, s, new EventHandler(this.ciSaveClick), icoSave, tb);
		ciSaveAs = CmdItem.add(Parent,L.format("Save As...§de:Speichern unter..."), 
			new EventHandler(this.ciSaveAsClick));
		if (RecentList!=null)
		{
			miRecent = new MenuItem();
			// Parent is used without a null check here, so a non-null RecentList needs a non-null
			// Parent.
			Parent.MenuItems.Add(miRecent);
			miRecent.Text = L.format("Recent§de:Zuletzt geöffnet");
			setRecent(null, false);
		}
	}

	public void notifyLoaded(string fileName)
	{
		this.fileName = fileName;
	}

	private CmdItem ciNew;
	private CmdItem ciOpen;
	private CmdItem ciSave;
	private CmdItem ciSaveAs;

	private void ciNewClick(object sender, EventArgs e)
	{
		// Unsaved changes are saved first; if the user cancels the Save As dialog, the new
		// document still replaces them.
		if (CallBack.HasChanged)
			ciSaveClick(sender, e);
		CallBack.handleNew();
		fileName = null;
	}

	private void ciOpenClick(object sender, EventArgs e)
	{
		OpenFileDialog o= new OpenFileDialog();
		o.FileName = fileName;
		o.Filter = Filter;
		if (o.ShowDialog() != DialogResult.OK)
			return;
		open(o.FileName);
	}

	public void open(string name)
	{
		try
		{
			// Pending changes are saved before loading; with no file name this shows the Save As
			// dialog.
			if (CallBack.HasChanged)
				saveOrSaveAs();
			// Cleared before loading so a failed open leaves no stale name for a later Save to
			// overwrite.
			fileName = null;
			CallBack.handleOpen(name);
			fileName = name;
			setRecent(name, false);
		}
		catch (Exception ex)
		{
			string s = L.format("Can't open <{0}>\nReason: {1}§de:Kann <{0}> nicht öffnen\nUrsache: {1}", new object[] { name, ex.Message });
			MessageBox.Show(s);
			// After a failed load the document may be half read, so it is reset to an empty new
			// one.
			CallBack.handleNew();
		}
	}

	public void save(String name)
	{
		// The name is kept only after handleSave succeeds; on failure the document is left as it
		// is and the name stays null.
		fileName = null;
		try
		{
			CallBack.handleSave(name);
			fileName = name;
			setRecent(name, false);
		}
		catch (Exception ex)
		{
			string s = L.format("Can't save <{0}>\nReason: {1}§de:Kann <{0}> nicht speicherb\nUrsache: {1}", new object[] { name, ex.Message });
			MessageBox.Show(s);
		}
	}

	public void saveOrSaveAs()
	{
		ciSaveClick(null, null);
	}

	private void ciSaveClick(object sender, EventArgs e)
	{
		// With no name yet, Save falls back to Save As.
		if (fileName==null)
			ciSaveAsClick(null, null);
		else
			save(fileName);
	}

	private void ciSaveAsClick(object sender, EventArgs e)
	{
		SaveFileDialog o= new SaveFileDialog();
		o.FileName = fileName;
		o.Filter = Filter;
		if (o.ShowDialog() != DialogResult.OK)
			return;
		save(o.FileName);
	}

	/// <summary>
	/// Enables the Save and Save As commands.
	/// </summary>
	public bool EnableSave
	{
		get
		{
			// Reflects only Save; the setter changes Save and Save As together.
			return ciSave.Enabled;
		}
		set
		{
			ciSave.Enabled = value;
			ciSaveAs.Enabled = value;
		}
	}
}

/// <summary>
/// Um mit der Datei etwas zu tun.
/// Implementiert von der eigentlichen Anwendung.
/// </summary>
public interface IOpenSaveCallback
{
	/// <summary>
	/// true, falls die Datei im Speicher seit dem letzten Laden/Speichern geaendert wurde.
	/// </summary>
	bool HasChanged
	{
		get;
	}
	/// <summary>
	/// Neue Datei ohne Namen anlegen
	/// </summary>
	void handleNew();
	/// <summary>
	/// Datei <paramref name="fileName" /> laden
	/// </summary>
	void handleOpen(String fileName);
	/// <summary>
	/// Datei <paramref name="fileName" /> speichern
	/// </summary>
	void handleSave(String fileName);
}
}

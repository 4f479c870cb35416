using System;
using System.Collections;

namespace melsatix.ui
{
/// <summary>
/// Verwalten von Backward/Forward für Graphien und Dateneditoren.
/// Das benötigt 2 bool besorgen, ein object recorden und notifyState
/// </summary>
public class HistoryList
{
	/// <summary>
	/// Back-Command, der mit diesem History synchronisiert werden sol
	/// </summary>
	public CmdItem BackCmd
	{
		get 
		{
			return backCmd;
		}
		set
		{
			setCmdItem(ref backCmd, value);
		}
	}
	/// <summary>
	/// Forward-Command, der mit diesem History synchronisiert werden sol
	/// </summary>
	public CmdItem ForwardCmd
	{
		get
		{
			return forwardCmd;
		}
		set
		{
			setCmdItem(ref forwardCmd, value);
		}
	}
	/// <summary>
	/// Wozu? get und set
	/// </summary>
	/// <param name="ci"></param>
	/// <param name="newVal"></param>
	private void setCmdItem(ref CmdItem ci, CmdItem newVal)
	{
		if (ci!=null)
			ci.Clicked-=new EventHandler(cmd_Clicked);
		ci = newVal;
		if (ci!=null)
		{
			ci.Clicked+=new EventHandler(cmd_Clicked);
			setHistButtons();
		}
	}

	/// <summary>
	/// setHistButtons
	/// </summary>
	void setHistButtons()
	{
		if (backCmd!=null)
			backCmd.Enabled = CanMoveBack;
		if (forwardCmd!=null)
			forwardCmd.Enabled = CanMoveForward;
	}

	/// <summary>
	/// Maximale Anzahl von Einträgen
	/// </summary>
	public int MaxEntries 
	{
		get 
		{
			return maxEntries;
		}
		set
		{
			maxEntries = value;
			// Changing the limit discards all history.
			ArrayList a = alData = new ArrayList(maxEntries);
			clear();
		}
	}
	private int maxEntries=30;
	private int pos=0;

	private CmdItem backCmd;
	private CmdItem forwardCmd;

	public HistoryList()
	{
		alData = new ArrayList(maxEntries);
		clear();
	}
	ArrayList alData;
	public object[] Data
	{
		get
		{
			return alData.ToArray(typeof(object)) as object[];
		}
		set
		{
			alData.Clear();
			for (int i=0; i<value.Length; i++)
				alData.Add(value[i]);
			pos = alData.Count;
			setHistButtons();
		}
	}

	/// <summary>
	/// Wenn vorhanden, liefert es das Current zurück
	/// </summary>
	public object Current
	{
		get
		{
			// pos counts entries up to and including the current one, so the current one is at
			// pos-1.
			int subPos = pos-1;
			if (subPos<0)
				return null;
			return alData[subPos];
		}
	}

	object lastObject;

	/// <summary>
	/// Zeichnet einen Eintrag in die Liste ein.
	/// </summary>
	/// <param name="o"></param>
	public void record(object o)
	{
		// Repeating the last object adds nothing; o must not be null.
		if (o.Equals(lastObject))
			return;
		lastObject = o;
		if (pos>=alData.Count)
		{
			alData.Add(o);
			pos++;
		}
		else
		{
			// Recording after moving back replaces the current forward entry and drops the rest.
			alData[pos] = o;
			pos++;
			while (pos<alData.Count)
				alData.RemoveAt(pos);
		}
		// Trims the oldest entries, so at most maxEntries-1 remain; pos moves down with them.
		for ( ; alData.Count>=maxEntries; pos--)
			alData.RemoveAt(0);
		setHistButtons();
	}

	/// <summary>
	/// use This for notifying status changes in controls, being recorded. It changes
	/// the last recorded entries, which can not be used-2
	/// </summary>
	/// <param name="o"></param>
	public void changeLastTo(object o)
	{
		int subPos = pos-1;
		if (subPos<0)
			return;
		alData[subPos] = o;
	}

	public bool CanMoveBack
	{
		get
		{
			// Going back needs an entry before the current one at pos-1.
			int subPos = pos-2;
			return subPos>=0 && subPos<alData.Count;
		}
	}

	public bool CanMoveForward
	{
		get
		{
			int subPos = pos;
			return subPos>=0 && subPos<alData.Count;
		}
	}

	public object moveBack()
	{
		// Callers must check CanMoveBack first; there is no bounds check here.
		pos--;
		OnStateChanged(alData[pos-1]);
		return alData[pos-1];
	}

	public object moveForward()
	{
		object o = alData[pos];
		pos++;
		OnStateChanged(o);
		return o;
	}

	public void clear()
	{
		pos = 0;
		lastObject = null;
		alData.Clear();
		setHistButtons();
	}

	public class StateChangedEventArgs : EventArgs
	{
		public object State;
	}
	public delegate void StateChangedEventHandler(object sender, StateChangedEventArgs args);
	StateChangedEventHandler q;
	/// <summary>
	/// registriert zu aktivierender Delegiert bei Zeichnungsaenderung
	/// </summary>
	public event StateChangedEventHandler StateChanged{
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		add {q+=value;}
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		remove {q-=value;}
	}
	protected void OnStateChanged(object state)
	{
		if (q!=null)
		{
			StateChangedEventArgs a = new StateChangedEventArgs();
			a.State = state;
			q(this, a);
		}
		setHistButtons();
	}

	void cmd_Clicked(object sender, EventArgs e)
	{
		if (sender==backCmd)
			moveBack();
		if (sender==forwardCmd)
			moveForward();
	}
}
}

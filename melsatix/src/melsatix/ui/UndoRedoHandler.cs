/*
 * Keeps a linear history of reversible actions with a cursor count: entries below it are done, and
 * entries from it onward can be redone. Each action is one delegate taking a direction flag,
 * called with the stored flag to do or redo and with its negation to undo. init creates the Undo
 * and Redo items and must run first, since every change ends in enableItems. ColorFactory maps an
 * index onto a fixed palette.
 */
using System;
using melsatix.drawing;
using System.Windows.Forms;
using loc;

using System.Collections;
using System.Drawing;

namespace melsatix.ui {
	/// <summary>
	/// Summary description for UndoRedoHandler.
	/// </summary>
	public class UndoRedoHandler {
		public delegate void ActionDelegate(bool fDo, object[] args);

		private static string undoText = "Undo§de:Rückgängig";
		private static string redoText = "Redo§de:Wiederholen";

		private class  UndoRedoAction {
			internal string					action;
			internal ActionDelegate func;
			internal object[]					args;
			internal bool					fDoFunc;
		}//UndoRedoAction
		
		public int			MaxEntries		= 100;
		private ArrayList	alActions		= new ArrayList();
		int					count;
		CmdItem	ciUndo, 
				ciRedo;
		
		/// <summary>
		/// call this after undo or redo or doAction
		/// </summary>
		
		private void enableItems() {
			ciUndo.Enabled		
				= count > 0;
			string str			= L.format(undoText);
			if (ciUndo.Enabled) {
				// Captions name the next action, such as "Undo: Move".
				UndoRedoAction ac	= alActions[count-1] as UndoRedoAction;
				str					+= ": " + ac.action;
			}//if
			ciUndo.changeText(str, true);
			
			ciRedo.Enabled		= count < alActions.Count;
			str					= L.format(redoText);
			if (ciRedo.Enabled) {
				UndoRedoAction ac	= alActions[count] as UndoRedoAction;
				str					+= ": " + ac.action;
			}//if
			ciRedo.changeText(str, true);
		}//enableItems

		public bool doAction(string actionName, bool fDoFunc, ActionDelegate ad, object[] args) {
			UndoRedoAction ac = new UndoRedoAction();
			ac.action	= actionName;
			ac.func		= ad;
			ac.args		= args;
			ac.fDoFunc	= fDoFunc;
			// The action runs immediately, before it enters the history.
			ad(fDoFunc, args);

			while (count < alActions.Count) alActions.RemoveAt(count);
			alActions.Add(ac);
			
			count++;
			// With MaxEntries 2 and history [A,B], doing C gives [A,B,C] with count 3; then A is
			// dropped, leaving [B,C] and count 2.
			while (count > MaxEntries) {
				alActions.RemoveAt(0);
				count--;
			}//while
			enableItems();
			return true;
		}//doAction

		public bool undo() {
			if (count <= 0) return false;
			count--;
			// count was decremented first, so this is the most recently done entry; redo reads
			// alActions[count] before incrementing.
			UndoRedoAction ac =	alActions[count] as UndoRedoAction;
			ac.func(!ac.fDoFunc, ac.args);
			enableItems();
			return true;
		}//undo

		public bool redo() {
			if (count >= alActions.Count) return false;
			UndoRedoAction ac =	alActions[count] as UndoRedoAction;
			ac.func(ac.fDoFunc, ac.args);
			count++;
			enableItems();
			return true;
		}//redo
		
		public void clear() {
			alActions.Clear();
			count = 0;
			enableItems();
		}

		private void handleUndo(object sender, EventArgs e) {
			undo();
		}//handleUndo
		private void handleRedo(object sender, EventArgs e) {
			redo();
		}//handleRedo
		
		public void init(object parent, object tb) {
			// Icons are read from resources of the assembly that defines the instance's runtime
			// type.
			System.IO.Stream s	= base.GetType().Assembly.GetManifestResourceStream("solritec.res.Undo.ico");
			Icon icon			= new Icon(s);
			s.Close();
			ciUndo = CmdItem.add(parent, L.format(undoText), 
					   new EventHandler(handleUndo), icon, tb);

			s = base.GetType().Assembly.GetManifestResourceStream("solritec.res.Redo.ico");
			icon = new Icon(s);
			s.Close();
			ciRedo = CmdItem.add(parent, L.format(redoText), 
				new EventHandler(handleRedo), icon, tb);

			enableItems();
		}//init
	}//UndoRedoHandler
	
	
	// ColorFactory.getColor(int idx) returns a color from a fixed palette,
	// repeating the palette for larger indices.
	
	public class ColorFactory {
		private static Color[]		ca	= {
					 								Color.Red, 
					 								Color.Blue, 
					 								Color.Green, 
					 								Color.Magenta, 
					 								Color.Aqua, 
					 								Color.Yellow,
													Color.SandyBrown, 
													Color.LightGoldenrodYellow, 
													Color.Crimson, 
													Color.DarkGoldenrod, 
													Color.DarkViolet,
													Color.ForestGreen,
													Color.DarkSlateBlue
												};
	
		public static Color getColor(int idx) {
			// With 13 colors, idx 14 gives 1, which is Blue.
			idx %= ca.Length;
			return ca[idx];
		}
	}//ColorFactor
}//namespace melsatix.ui

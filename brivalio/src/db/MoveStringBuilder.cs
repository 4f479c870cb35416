using System;
using System.Text;
using System.Collections;

namespace brivalio.db
{
	/// <summary>
	/// The move text of a game with its variations in ( ) and comments in { }, as PGN writes it,
	/// knowing where each move stands in the text.
	/// </summary>
	public class MoveStringBuilder
	{
		StringBuilder sb=new StringBuilder();
		ArrayList nodes=new ArrayList();
		ArrayList starts=new ArrayList();
		MoveNode current;

		public MoveStringBuilder(MoveNode root, MoveNode current)
		{
			this.current=current;
			addLine(root);
		}

		void addLine(MoveNode mn)
		{
			bool fNumber=true;
			for(;mn!=null;mn=mn.NextPV)
			{
				if(sb.Length>0 && sb[sb.Length-1]!='(')
					sb.Append(' ');
				nodes.Add(mn);
				starts.Add(sb.Length);
				if(fNumber || (mn.PlyIndex&1)==0)
					sb.Append(mn.NumberedSanString);
				else
					sb.Append(mn.SanString);
				fNumber=false;
				if(mn.Comment!=null)
				{
					sb.Append(" {").Append(mn.Comment.Trim('{', '}')).Append('}');
					fNumber=true;
				}
				foreach(MoveNode v in mn.variants)
				{
					sb.Append(" (");
					addLine(v);
					sb.Append(')');
					fNumber=true;
				}
			}
		}

		public override string ToString()
		{
			return sb.ToString();
		}

		/// <summary>
		/// The move shown on the board, or null at the start.
		/// </summary>
		public MoveNode CurrentMove
		{
			get { return current; }
		}

		public bool findMoveRange(MoveNode mn, out int start, out int len)
		{
			int i=nodes.IndexOf(mn);
			start=i<0 ? 0 : (int)starts[i];
			len=0;
			if(i<0)
				return false;
			while(start+len<sb.Length && sb[start+len]!=' ' && sb[start+len]!=')')
				len++;
			return true;
		}

		/// <summary>
		/// The move whose text stands at or last before charPos; null before the first move.
		/// </summary>
		public MoveNode findMoveAtPosition(int charPos)
		{
			MoveNode found=null;
			for(int i=0;i<nodes.Count && (int)starts[i]<=charPos;i++)
				found=(MoveNode)nodes[i];
			return found;
		}
	}
}

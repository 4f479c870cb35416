using System;
using System.Collections;
using brivalio.engine;

namespace brivalio.db
{
	/// <summary>
	/// One move of a game tree. NextPV is the main-line continuation; the variants are other
	/// moves from the same position as this one.
	/// </summary>
	public class MoveNode
	{
		public FromTo Move;
		public string SanString;
		public string Comment;
		/// <summary>
		/// Counted from 0 at White's first move: White's move n is 2n-2, Black's 2n-1.
		/// </summary>
		public int PlyIndex;
		public MoveNode Prev;
		public MoveNode NextPV;
		internal ArrayList variants=new ArrayList();

		public void addVariant(MoveNode mn)
		{
			if(mn!=null)
				variants.Add(mn);
		}

		public MoveNode[] Variants
		{
			get { return (MoveNode[])variants.ToArray(typeof(MoveNode)); }
		}

		/// <summary>
		/// The n moves from the game's first move up to this one.
		/// </summary>
		public MoveNode[] getMoveList(int n)
		{
			MoveNode[] ar=new MoveNode[n];
			MoveNode mn=this;
			for(int i=n-1;i>=0;i--)
			{
				ar[i]=mn;
				mn=mn.Prev;
			}
			return ar;
		}

		internal int Depth
		{
			get
			{
				int n=0;
				for(MoveNode mn=this;mn!=null;mn=mn.Prev)
					n++;
				return n;
			}
		}

		/// <summary>
		/// "12.Nf3" for White, "12...Nc6" for Black.
		/// </summary>
		public string NumberedSanString
		{
			get { return (PlyIndex/2+1)+((PlyIndex&1)==0 ? "." : "...")+SanString; }
		}
	}
}

/*
 * Picks root moves by iterative deepening: think deepens one ply at a time and searches each root
 * move with negamax, which extends checks, probes and fills the transposition table, and hands its
 * leaves to quiesce. Both recursive searches share per-ply move buffers, the triangular pv array
 * and the killer slots, all indexed by ply, and every makeMove or tryMove is paired with
 * unmakeMove so the board is back as it was when a call returns. checkTime polls game every 4096
 * nodes and sets fAbort; from then on every level returns 0, and think stops, leaving in mr what
 * it recorded so far.
 */
using System;
using System.Text;

namespace brivalio.engine
{
	/// <summary>
	/// The search: iterative deepening alpha-beta with quiescence and a transposition table. Game
	/// runs it on its own copy of the position.
	/// </summary>
	public partial class Engine
	{
		/// <summary>
		/// A mate found n plies from the root scores MATE-n, so any score beyond MATE-MAXPLY is a
		/// mate.
		/// </summary>
		public const int MATE=30000;
		public const int MAXPLY=64;
		/// <summary>
		/// Above every mate score, so -INF as a starting best is below any real result, and small
		/// enough to fit the short score of a table entry.
		/// </summary>
		const int INF=32000;
		/// <summary>
		/// Indexed by the absolute piece code; the king's 0 keeps it out of material and the
		/// heavy-piece sum.
		/// </summary>
		static readonly int[] pieceValue={0, 100, 320, 330, 500, 900, 0};

		struct TTEntry
		{
			internal ulong key;
			internal int move;
			internal short score;
			internal sbyte depth;
			internal byte flag;
		}
		/// <summary>
		/// EXACT means the score fell inside the window, LOWER a fail-high (at least the score),
		/// UPPER a fail-low (at most the score).
		/// </summary>
		const byte TT_EXACT=1, TT_LOWER=2, TT_UPPER=3;
		/// <summary>
		/// Its length is a power of two, so hash&amp;(Length-1) gives the slot.
		/// </summary>
		TTEntry[] tt;
		int ttSizeKB;

		Game game;
		bool fAbort;
		int nodes;
		/// <summary>
		/// Triangular: pv[ply] holds the line from ply on, at indices ply..pvLen[ply]-1.
		/// </summary>
		int[][] pv=new int[MAXPLY+1][];
		int[] pvLen=new int[MAXPLY+1];
		/// <summary>
		/// Two quiet moves per ply that caused a cutoff, slot 0 the newest.
		/// </summary>
		int[,] killers=new int[MAXPLY+1, 2];
		int[] rootMoves=new int[0];
		/// <summary>
		/// Two buffers per ply (moves at 2*ply, keys at 2*ply+1), so a child never overwrites its
		/// parent's list.
		/// </summary>
		int[][] moveBuf=new int[2*(MAXPLY+1)][];
		Random rnd=new Random();

		/// <summary>
		/// Depth of the current iteration.
		/// </summary>
		public int ReachedPly;
		/// <summary>
		/// Index of the root move being searched.
		/// </summary>
		public int CurrMoveNumber;

		public int MoveCount
		{
			get { return rootMoves.Length; }
		}

		public string getUCIMoveString(int index)
		{
			// The local copy makes the bounds check and the read use the same array; out of range
			// gives "".
			int[] rm=rootMoves;
			return index>=0 && index<rm.Length ? uci(rm[index]) : "";
		}

		/// <summary>
		/// Material and piece-square terms, for the side to move.
		/// </summary>
		int eval()
		{
			// Non-pawn, non-king material of both sides: 6400 at the start, so a queen each (1800)
			// is an endgame, and a queen and rook each (2800) is not.
			int heavy=0;
			for(int sq=0;sq<64;sq++)
				if(Math.Abs(b[sq])>1 && Math.Abs(b[sq])<6)
					heavy+=pieceValue[Math.Abs(b[sq])];
			bool endgame=heavy<=2600;
			int score=0;
			for(int sq=0;sq<64;sq++)
			{
				int p=b[sq];
				if(p==0)
					continue;
				int t=Math.Abs(p);
				// r counts ranks from the owner's side; center is 12 on d4 or e5 and 0 in a
				// corner.
				int r=p>0 ? sq>>3 : 7-(sq>>3), c=sq&7;
				int center=14-Math.Abs(2*c-7)-Math.Abs(2*r-7);
				int v=pieceValue[t];
				switch(t)
				{
					// A white e4 pawn in the middlegame: r=3 gives 6*2 plus 12 for the centre, 24.
					case 1: v+=(endgame ? 12 : 6)*(r-1)+((c==3 || c==4) && r>=3 ? 12 : 0); break;
					case 2: v+=4*center-20; break;
					case 3: v+=2*center; break;
					case 4: v+=r==6 ? 20 : 0; break;
					case 5: v+=center; break;
					case 6: v+=endgame ? 4*center : (r==0 ? (c==6 || c<=2 ? 20 : 0) : -15*r); break;
				}
				score+=p>0 ? v : -v;
			}
			// The sum is white minus black; side turns it into the mover's view that negamax
			// needs.
			return score*side;
		}

		bool checkTime()
		{
			// The low 12 bits of the count are zero once per 4096 nodes; with no game, only
			// stopThinking ends the search.
			if((++nodes&4095)==0 && game!=null && game.isTimeOver(ref nodes))
				fAbort=true;
			return fAbort;
		}

		void orderMoves(int[] list, int n, int[] keys, int ttMove, int ply)
		{
			for(int i=0;i<n;i++)
			{
				int m=list[i];
				int cap=Math.Abs(b[moveTo(m)]);
				// Captures rank by victim, then by the cheaper attacker: pawn takes queen gives
				// 108999, queen takes pawn 100995.
				if(m==ttMove) keys[i]=1000000;
				else if(cap!=0) keys[i]=100000+10*pieceValue[cap]-Math.Abs(b[moveFrom(m)]);
				else if(movePromo(m)!=0) keys[i]=90000+movePromo(m);
				else if(m==killers[ply, 0] || m==killers[ply, 1]) keys[i]=80000;
				else keys[i]=0;
			}
		}

		/// <summary>
		/// Brings the best-keyed of the moves from i on to place i.
		/// </summary>
		static void pickNext(int[] list, int[] keys, int i, int n)
		{
			// One selection step per pick, so moves after a cutoff are never sorted; on equal keys
			// the earlier move wins.
			int best=i;
			for(int j=i+1;j<n;j++)
				if(keys[j]>keys[best])
					best=j;
			int t=list[i]; list[i]=list[best]; list[best]=t;
			t=keys[i]; keys[i]=keys[best]; keys[best]=t;
		}

		int[] buffer(int i)
		{
			if(moveBuf[i]==null)
				moveBuf[i]=new int[256];
			return moveBuf[i];
		}

		internal int Nodes
		{
			get { return nodes; }
		}

		internal bool isLegal(FromTo ft)
		{
			return findLegal(ft)!=0;
		}

		void updatePV(int ply, int m)
		{
			if(pv[ply]==null)
				pv[ply]=new int[MAXPLY+1];
			pv[ply][ply]=m;
			// pvLen[ply+1] is the end index of the child's line; an empty child line leaves only
			// m, with pvLen[ply]=ply+1.
			for(int i=ply+1;i<pvLen[ply+1];i++)
				pv[ply][i]=pv[ply+1][i];
			pvLen[ply]=Math.Max(pvLen[ply+1], ply+1);
		}

		int quiesce(int alpha, int beta, int ply)
		{
			// Reset on entry so a node that improves nothing reports no line.
			pvLen[ply]=ply;
			if(checkTime())
				return 0;
			int stand=eval();
			// Stand pat: the mover may decline every move; MAXPLY bounds the recursion and the pv
			// arrays.
			if(stand>=beta || ply>=MAXPLY)
				return stand;
			if(stand>alpha)
				alpha=stand;
			int[] list=buffer(2*ply), keys=buffer(2*ply+1);
			int n=generate(list, true);
			orderMoves(list, n, keys, 0, ply);
			for(int i=0;i<n;i++)
			{
				pickNext(list, keys, i, n);
				int m=list[i];
				if(!tryMove(m))
					continue;
				int v=-quiesce(-beta, -alpha, ply+1);
				unmakeMove(m);
				// After an abort v is meaningless, so it must not reach alpha or the PV.
				if(fAbort)
					return 0;
				if(v>alpha)
				{
					if(v>=beta)
						return v;
					alpha=v;
					updatePV(ply, m);
				}
			}
			return alpha;
		}

		int negamax(int depth, int alpha, int beta, int ply)
		{
			pvLen[ply]=ply;
			if(checkTime())
				return 0;
			// A draw scores 0 before the table is probed, so no stored score overrides it.
			if(halfmove>=100 || repetitions()>0)
				return 0;
			bool inCheck=isInCheck();
			// In check the depth does not fall this ply, so a node in check never drops into
			// quiesce before MAXPLY.
			if(inCheck)
				depth++;
			if(depth<=0 || ply>=MAXPLY)
				return quiesce(alpha, beta, ply);

			int ttMove=0;
			// The key check rejects other positions sharing the slot; a too-shallow hit still
			// supplies the move tried first.
			int ti=(int)(hash&(ulong)(tt.Length-1));
			if(tt[ti].key==hash)
			{
				ttMove=tt[ti].move;
				if(tt[ti].depth>=depth)
				{
					int s=tt[ti].score;
					// Stored mates count from the storing node; subtracting ply makes them count
					// from the root: stored MATE-3 read at ply 4 gives MATE-7.
					if(s>MATE-MAXPLY) s-=ply;
					if(s<-MATE+MAXPLY) s+=ply;
					// A bound cuts only when it settles the result: a lower bound at or above
					// beta, an upper bound at or below alpha.
					if(tt[ti].flag==TT_EXACT || (tt[ti].flag==TT_LOWER && s>=beta) || (tt[ti].flag==TT_UPPER && s<=alpha))
						return s;
				}
			}

			int[] list=buffer(2*ply), keys=buffer(2*ply+1);
			int n=generate(list, false);
			orderMoves(list, n, keys, ttMove, ply);
			int best=-INF, bestMove=0, legal=0, oldAlpha=alpha;
			for(int i=0;i<n;i++)
			{
				pickNext(list, keys, i, n);
				int m=list[i];
				if(!tryMove(m))
					continue;
				legal++;
				int v=-negamax(depth-1, -beta, -alpha, ply+1);
				unmakeMove(m);
				// Returning here also keeps an aborted node out of the table.
				if(fAbort)
					return 0;
				if(v>best)
				{
					best=v;
					bestMove=m;
					if(v>alpha)
					{
						alpha=v;
						updatePV(ply, m);
						if(v>=beta)
						{
							// The test runs after unmakeMove, so an empty target means a quiet
							// move; the inequality keeps the two slots different.
							if(b[moveTo(m)]==0 && killers[ply, 0]!=m)
							{
								killers[ply, 1]=killers[ply, 0];
								killers[ply, 0]=m;
							}
							break;
						}
					}
				}
			}
			if(legal==0)
				return inCheck ? -MATE+ply : 0;

			int st=best;
			// Node at ply 2 with best MATE-5 stores MATE-3, undone by the shift when the entry is
			// read.
			if(st>MATE-MAXPLY) st+=ply;
			if(st<-MATE+MAXPLY) st-=ply;
			tt[ti].key=hash;
			tt[ti].move=bestMove;
			tt[ti].score=(short)st;
			tt[ti].depth=(sbyte)depth;
			// oldAlpha tells a real improvement from a fail-low.
			tt[ti].flag=best>=beta ? TT_LOWER : (best>oldAlpha ? TT_EXACT : TT_UPPER);
			return best;
		}

		/// <summary>
		/// Searches this position to maxDepth or until game.isTimeOver says so, keeping the
		/// pvCount best root lines in mr and notifying game when they change. EasyMode adds up to
		/// EasyValue centipawns of noise to each root move's score.
		/// </summary>
		public void think(Game game, int maxDepth, int pvCount, EngineParameter ep, MoveRecorder mr)
		{
			this.game=game;
			fAbort=false;
			nodes=0;
			ReachedPly=0;
			CurrMoveNumber=0;
			if(tt==null || ttSizeKB!=ep.HashTableSizeKB)
			{
				int entries=1;
				// Largest power of two not above KB*1024/16: 1024 KB gives 65536 entries; an
				// unchanged size keeps the table and its entries across calls.
				while(entries*2<=Math.Max(1, ep.HashTableSizeKB)*1024/16)
					entries*=2;
				tt=new TTEntry[entries];
				ttSizeKB=ep.HashTableSizeKB;
			}
			int[] root=legalMoves();
			int[] noise=new int[root.Length];
			int[] score=new int[root.Length];
			for(int i=0;i<root.Length;i++)
				noise[i]=ep.EasyMode ? rnd.Next(ep.EasyValue+1) : 0;
			rootMoves=root;
			for(int depth=1;depth<=maxDepth && root.Length>0;depth++)
			{
				ReachedPly=depth;
				int[] found=new int[root.Length];
				int nFound=0;
				for(int i=0;i<root.Length;i++)
				{
					CurrMoveNumber=i;
					// Only a score above the pvCount-th best so far (less this move's noise)
					// enters the lines.
					int alpha=-INF;
					// found holds noisy scores in ascending order after the sort, so with pvCount
					// 3 and {-5,10,25,40}, found[1]=10 must be beaten.
					if(nFound>=pvCount)
					{
						Array.Sort(found, 0, nFound);
						alpha=found[nFound-pvCount]-noise[i];
					}
					int m=root[i];
					makeMove(m);
					// With INF as the upper bound, any v above alpha is exact.
					int v=-negamax(depth-1, -INF, -alpha, 1);
					unmakeMove(m);
					if(fAbort)
						break;
					if(v>alpha)
					{
						score[i]=v+noise[i];
						found[nFound++]=score[i];
						StringBuilder sb=new StringBuilder(uci(m));
						// pv[1] holds the line after m, from index 1.
						for(int j=1;j<pvLen[1];j++)
							sb.Append(' ').Append(uci(pv[1][j]));
						mr.record(uci(m), score[i], sb.ToString(), pvCount);
					}
					else
					{
						// Below any real score, so the move sorts last.
						score[i]=-INF-1;
						mr.remove(uci(m));
					}
					if(game!=null)
						game.notify(NotificationTypeEnum.SEARCH_IN_PROGRESS, mr);
				}
				if(fAbort)
					break;
				// The best moves of this iteration are searched first in the next.
				for(int i=1;i<root.Length;i++)
				{
					// Stable insertion sort, best first; root is the same array rootMoves points
					// to.
					for(int j=i;j>0 && score[j]>score[j-1];j--)
					{
						int t=score[j]; score[j]=score[j-1]; score[j-1]=t;
						t=root[j]; root[j]=root[j-1]; root[j-1]=t;
					}
				}
				// A mate within depth plies needs no deeper search.
				if(score[0]>=MATE-depth)
					break;
			}
		}

		public void stopThinking()
		{
			// checkTime returns the flag on every node, not only on every 4096th.
			fAbort=true;
		}
	}
}

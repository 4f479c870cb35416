using System;
using System.Collections;
using System.Threading;
using brivalio.db;

namespace brivalio.engine
{
	/// <summary>
	/// A game: the position shown (iEng), the tree of its moves and variations, and the search,
	/// which runs on its own Engine in a thread of the game's. Subclasses receive the search's
	/// notifications.
	/// </summary>
	public class Game
	{
		public enum VariantType
		{
			MainLine, StrongVariant
		}
		public delegate PieceEnum PromoteQueryDelegate();
		public delegate VariantType QueryVariantDelegate();
		/// <summary>
		/// Returns the index of the chosen move.
		/// </summary>
		public delegate int QueryMoveDelegate(MoveNode[] moves);

		public Engine iEng=new Engine();
		public EngineParameter EngineParams=new EngineParameter();
		public QueryVariantDelegate qvDelegate;

		protected Engine engine=new Engine();
		protected TimeControl timeControl;
		protected bool fAbort;
		/// <summary>
		/// Ply index of the next move, counted as MoveNode.PlyIndex.
		/// </summary>
		protected int curPlyIdx;

		MoveNode root;
		MoveNode cur;
		string startFen;

		Thread thread;
		object sync=new object();
		bool fComputing;
		bool fEndThread;
		bool fAnalysis;
		int maxDepth;
		MoveRecorder recorder=new MoveRecorder();

		public Game()
		{
			init();
		}

		#region game tree
		public void init()
		{
			init((string)null);
		}

		public void init(string fen)
		{
			iEng.init(fen);
			reset();
		}

		public void init(string fen, int moveNumber)
		{
			iEng.init(fen);
			iEng.MoveNumber=moveNumber;
			reset();
		}

		/// <summary>
		/// The game from its FEN tag (the standard position without one) with its moves, shown at
		/// its start.
		/// </summary>
		public void init(GameInfo gi)
		{
			init(gi.getTag("FEN"));
			root=gi.Root;
		}

		void reset()
		{
			startFen=iEng.getFenString();
			root=null;
			cur=null;
			updatePly();
		}

		void updatePly()
		{
			curPlyIdx=(iEng.MoveNumber-1)*2+(iEng.SideToMove==ColorEnum.BLACK ? 1 : 0);
		}

		public MoveNode Root
		{
			get { return root; }
		}

		/// <summary>
		/// The position the game started from.
		/// </summary>
		public string StartFen
		{
			get { return startFen; }
		}

		public ColorEnum SideToMove
		{
			get { return iEng.SideToMove; }
		}

		public int MoveNumber
		{
			get { return iEng.MoveNumber; }
		}

		public string getFenString()
		{
			return iEng.getFenString();
		}

		static void collect(MoveNode mn, ArrayList list)
		{
			list.Add(mn);
			foreach(MoveNode v in mn.variants)
				collect(v, list);
		}

		/// <summary>
		/// The moves that may follow the position after mn (null: the start), main line first.
		/// </summary>
		MoveNode[] continuations(MoveNode mn)
		{
			MoveNode main=mn==null ? root : mn.NextPV;
			ArrayList list=new ArrayList();
			if(main!=null)
				collect(main, list);
			return (MoveNode[])list.ToArray(typeof(MoveNode));
		}

		void play(MoveNode mn)
		{
			iEng.checkAndMakeMove(mn.Move);
			cur=mn;
			updatePly();
		}

		/// <summary>
		/// The engine's move, in UCI notation.
		/// </summary>
		public void move(string uci)
		{
			move(uci, null);
		}

		/// <summary>
		/// Plays a UCI move; pq is asked for the piece when a pawn reaches the last rank without
		/// one. False, and nothing changes, for an illegal move. A move that is not the game's
		/// continuation becomes the new main line or a variation, as qvDelegate says.
		/// </summary>
		public bool move(string uci, PromoteQueryDelegate pq)
		{
			FromTo ft=Engine.parseUci(uci);
			if(ft==null || !iEng.isLegal(new FromTo(ft.From, ft.To, iEng.needsPromotion(ft) ? PieceEnum.Queen : ft.Promote)))
				return false;
			if(iEng.needsPromotion(ft))
			{
				if(pq==null)
					return false;
				ft.Promote=(PieceEnum)Math.Abs((int)pq());
				if(!iEng.isLegal(ft))
					return false;
			}
			foreach(MoveNode c in continuations(cur))
			{
				if(c.Move.Equals(ft))
				{
					play(c);
					return true;
				}
			}
			MoveNode mn=new MoveNode();
			mn.Move=ft;
			mn.SanString=iEng.convertMoveToSan(ft.ToString());
			mn.PlyIndex=curPlyIdx;
			mn.Prev=cur;
			MoveNode main=cur==null ? root : cur.NextPV;
			if(main!=null && qvDelegate!=null && qvDelegate()==VariantType.StrongVariant)
				main.addVariant(mn);
			else
			{
				// The new move leads; the old main line becomes its first variation.
				if(main!=null)
				{
					mn.variants.Add(main);
					mn.variants.AddRange(main.variants);
					main.variants.Clear();
				}
				if(cur==null)
					root=mn;
				else
					cur.NextPV=mn;
			}
			play(mn);
			return true;
		}

		public void undo()
		{
			if(cur!=null)
				jump(cur.Prev);
		}

		/// <summary>
		/// Plays the next move; with several continuations qmd picks one.
		/// </summary>
		public void redo(QueryMoveDelegate qmd)
		{
			MoveNode[] c=continuations(cur);
			if(c.Length==0)
				return;
			int i=c.Length>1 && qmd!=null ? qmd(c) : 0;
			if(i>=0 && i<c.Length)
				play(c[i]);
		}

		/// <summary>
		/// Shows the position after mn; null is the start position.
		/// </summary>
		public void jump(MoveNode mn)
		{
			iEng.init(startFen);
			if(mn!=null)
				foreach(MoveNode m in mn.getMoveList(mn.Depth))
					iEng.checkAndMakeMove(m.Move);
			cur=mn;
			updatePly();
		}

		/// <summary>
		/// The last move of the line shown, or null for a game without moves.
		/// </summary>
		public MoveNode findLast()
		{
			MoveNode mn=cur;
			for(MoveNode next=cur==null ? root : cur.NextPV;next!=null;next=next.NextPV)
				mn=next;
			return mn;
		}

		public MoveStringBuilder getGameString()
		{
			if(root==null)
				return null;
			return new MoveStringBuilder(root, cur);
		}

		public GameEndStatus EndStatus
		{
			get { return iEng.getEndStatus(); }
		}

		/// <summary>
		/// null while the game goes on, else what ended it.
		/// </summary>
		public string LocalEndStatusString
		{
			get
			{
				switch(EndStatus)
				{
					case GameEndStatus.Checkmate:
						return SideToMove==ColorEnum.WHITE ? loc.L.format("Checkmate, Black wins§de:Matt, Schwarz gewinnt") : loc.L.format("Checkmate, White wins§de:Matt, Weiß gewinnt");
					case GameEndStatus.Stalemate:
						return loc.L.format("Stalemate§de:Patt");
					case GameEndStatus.FiftyMoves:
						return loc.L.format("Draw by the fifty-move rule§de:Remis nach der 50-Züge-Regel");
					case GameEndStatus.Repetition:
						return loc.L.format("Draw by repetition§de:Remis durch Stellungswiederholung");
					case GameEndStatus.Material:
						return loc.L.format("Draw, insufficient material§de:Remis, ungenügendes Material");
				}
				return null;
			}
		}
		#endregion

		#region search
		public bool isComputing
		{
			get { return fComputing; }
		}

		/// <summary>
		/// Starts the search on the position shown. null is analysis: no clock, and it runs until
		/// stopped without giving a move.
		/// </summary>
		public void go(TimeControl tc)
		{
			stop();
			fAnalysis=tc==null;
			if(tc==null)
			{
				tc=new TimeControl();
				tc.MoveTime=int.MaxValue;
				tc.start(SideToMove, MoveNumber);
			}
			timeControl=tc;
			maxDepth=tc.Type==TimeControlTypeEnum.PLYCONTROLLER ? Math.Max(1, tc.SearchPly) : Engine.MAXPLY;
			engine.copyFrom(iEng);
			recorder=new MoveRecorder();
			fAbort=false;
			lock(sync)
			{
				if(thread==null)
				{
					thread=new Thread(new ThreadStart(run));
					thread.IsBackground=true;
					thread.Start();
				}
				fComputing=true;
				Monitor.PulseAll(sync);
			}
		}

		void run()
		{
			while(true)
			{
				lock(sync)
				{
					while(!fComputing && !fEndThread)
						Monitor.Wait(sync);
					if(fEndThread)
						return;
				}
				int start=Environment.TickCount;
				engine.think(this, maxDepth, fAnalysis ? EngineParams.AnalyzePVCount : 1, EngineParams, recorder);
				while(fAnalysis && !fAbort)
					Thread.Sleep(20);
				notifyCalcReady(engine.ReachedPly, Environment.TickCount-start, engine.Nodes);
				lock(sync)
				{
					fComputing=false;
					Monitor.PulseAll(sync);
				}
			}
		}

		/// <summary>
		/// Ends the search; returns once the search thread has posted its notifications.
		/// </summary>
		public void stop()
		{
			lock(sync)
			{
				if(!fComputing)
					return;
				fAbort=true;
				while(fComputing)
					Monitor.Wait(sync);
			}
		}

		public void endThread()
		{
			stop();
			lock(sync)
			{
				fEndThread=true;
				Monitor.PulseAll(sync);
			}
		}

		/// <summary>
		/// The best move of the last search in UCI notation; null after analysis or without a
		/// legal move.
		/// </summary>
		public string getBestMove()
		{
			if(fAnalysis)
				return null;
			RecordedMove[] rm=recorder.getMoveList();
			if(rm.Length>0)
				return rm[0].PV.Split(' ')[0];
			return engine.MoveCount>0 ? engine.getUCIMoveString(0) : null;
		}

		/// <summary>
		/// Asked by the search every few thousand nodes; true stops it.
		/// </summary>
		public virtual bool isTimeOver(ref int nodes)
		{
			return fAbort || !timeControl.timeControl(ref nodes, SideToMove, curPlyIdx/2+1);
		}

		/// <summary>
		/// SEARCH_IN_PROGRESS comes with the MoveRecorder when the root lines change. The base
		/// class drops the notifications.
		/// </summary>
		public virtual void notify(NotificationTypeEnum ne, params object[] args)
		{
		}

		/// <summary>
		/// The search has ended, by itself or by stop(); getBestMove() gives its move.
		/// </summary>
		public virtual void notifyCalcReady(int ply, int time, int nodes)
		{
		}
		#endregion
	}
}

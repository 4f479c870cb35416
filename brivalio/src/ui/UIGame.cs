/*
 * Subclass of Game that passes search events to the main form through its EventSystem. The form's
 * handlers then run when the form's timer ticks, not on the thread that reported the event. INFO
 * notices are dropped, and the statistics strings are formatted before queuing.
 */
using brivalio.engine;
using lorlemex;

namespace brivalio.ui {
    public class UIGame : brivalio.engine.Game {

        private MainForm mf;

        public UIGame(MainForm form) : base() {
            mf = form;
        }


        /// <summary>
        /// INFO is ignored and SEARCH_IN_PROGRESS is queued to notifyPVS. Every other type goes to
        /// the base class.
        /// </summary>
        public override void notify(NotificationTypeEnum ne, params object[] args) {
            switch (ne) {
                case NotificationTypeEnum.INFO:
                    break;
                case NotificationTypeEnum.SEARCH_IN_PROGRESS:
                    mf.Evs.invokeAsync(new AsyncCall(mf.notifyPVS), args);
                    break;
                default:
                    base.notify(ne, args);
                    break;
            }
        }


        /// <summary>
        /// Queues the statistics first and then the best move. When getBestMove returns null, only
        /// the statistics are sent.
        /// </summary>
        public override void notifyCalcReady(int ply, int time, int nodes) {
            // 1000L makes the product long, so large node counts do not overflow int. A search
            // ending within a millisecond counts as 1 ms. 50000 nodes in 250 ms gives nps = 200000.
            string s = string.Format("ply={0} nodes={1} nps={2}", ply, nodes, (nodes * 1000L / System.Math.Max(time, 1)));
            mf.Evs.invokeAsync(new AsyncCall(mf.notifyThinking), s);
            s = this.getBestMove();
            if(s == null) {
                return;
            }
            mf.Evs.invokeAsync(new AsyncCall(mf.notifyBestMove), s);
        }


        /// <summary>
        /// The +1 keeps the divisor positive: 50000 nodes after 249 ms gives 200000 nps. The move
        /// number is curPlyIdx / 2 + 1, so plies 0 and 1 are move 1. In analyze or show-thinking
        /// mode, each call also queues a notice and sleeps 10 ms in invokeAsync.
        /// </summary>
        public override bool isTimeOver(ref int nodes) {
            if (fAbort) return true;
            int nps = (int)(nodes * 1000L / (timeControl.MillisecondsSinceStart + 1));
            if(BrivalioApp.Options.fAnalyze || BrivalioApp.Options.ShowThinking) {
                mf.Evs.invokeAsync(new AsyncCall(mf.notifySearchInfo),
                    engine.ReachedPly, (engine.CurrMoveNumber + 1), engine.MoveCount, 
                    engine.getUCIMoveString(engine.CurrMoveNumber), nps);
            }
            return !timeControl.timeControl(ref nodes, SideToMove, curPlyIdx / 2 + 1);
        }
    }
}

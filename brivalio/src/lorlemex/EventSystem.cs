/*
 * Queues delegate calls from any thread and runs them when a Windows Forms timer ticks, which puts
 * them on the timer's thread. invokeAsync adds a call to a locked queue. processCalls empties the
 * queue on each tick, running ordinary calls in arrival order. Calls marked unimportant are held
 * back by delegate, so of equal delegates only the last queued one runs, after the queue is empty.
 * When a tick finds the queue empty, IdleFunc runs instead. stop clears the queue and unhooks the
 * tick handler.
 */
using System;
using System.Threading;
using System.Collections;
using System.Windows.Forms;

namespace lorlemex
{
    public class EventSystem
    {
        /// <summary>
        /// Called with a null argument at the start of a pass, and only when the queue is empty at
        /// that moment.
        /// </summary>
        public AsyncCall IdleFunc;
        private Queue evQueue = new Queue();
        /// <summary>
        /// Filled during one pass and cleared in the finally block, so unimportant calls never
        /// carry over to the next pass.
        /// </summary>
        private Hashtable htUimp = new Hashtable();

        private EventHandler ehTick;
        private System.Windows.Forms.Timer timer;

        private void timerTick(Object sender, EventArgs e) {
            processCalls();
        }
        
        
        public EventSystem(System.Windows.Forms.Timer timer) {
            this.timer = timer;
            ehTick = new EventHandler(this.timerTick);
            timer.Tick += ehTick;
        }


        /// <summary>
        /// One queued call. fDeleted makes processCalls drop it without taking it out of the queue.
        /// </summary>
        class CallDelegate
        {
            internal AsyncCall call;
            internal object[] args;
            internal bool fUnimportant;
            internal bool fDeleted;
        }

        /// <summary>
        /// A tick that arrives while a pass is running returns at once. This can happen if a call
        /// pumps messages, as MessageBox.Show does.
        /// </summary>
        private bool fInPrCall;


        public void processCalls() {
            object o = null;
            if(fInPrCall) {
                return;
            }
            fInPrCall = true;
            bool fIdle = false;
            lock (evQueue) {
                if(evQueue.Count == 0 && IdleFunc != null) {
                    fIdle = true;
                }
            }
            try {
                if(fIdle) {
                    IdleFunc(null);
                }
                while (true) {
                    // Items are taken one at a time under the lock and run outside it. Other
                    // threads can keep enqueuing, and calls added during a pass run in that same
                    // pass.
                    lock (evQueue) {
                        if(evQueue.Count == 0) {
                            break;
                        }
                        o = evQueue.Dequeue();
                    }
                    CallDelegate c = o as CallDelegate;
                    if(c != null) {
                        if(!c.fDeleted) {
                            if(c.fUnimportant) {
                                htUimp[c.call] = c;
                            }
                            else {
                                c.call(c.args);
                            }
                        }
                    }
                }
                // Hashtable order is not queue order, so the held-back calls run in no fixed
                // sequence.
                foreach (CallDelegate c in htUimp.Values) {
                    c.call(c.args);
                }
            }
            // A failing call is shown; the calls still queued run on the next pass.
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
            finally {
                htUimp.Clear();
                fInPrCall = false;
            }
        }

        public void stop() {
            lock (evQueue) {
                evQueue.Clear();
            }
            timer.Tick -= ehTick;
        }


        /// <summary>
        /// Queue cannot remove from the middle, so matching items are only flagged. The foreach
        /// casts every element to CallDelegate, which is the only type invokeAsync enqueues.
        /// </summary>
        public void removeUnimportant() {
            lock (evQueue) {
                foreach (CallDelegate c in evQueue) {
                    if(c.fUnimportant) {
                        c.fDeleted = true;
                    }
                }
            }
        }


        public void invokeAsync(AsyncCall call, params object [] args) {
            invokeAsync(call, args, false);
        }


        /// <summary>
        /// With fUnimportant true, repeated calls of an equal delegate within one pass run once,
        /// with the arguments of the last one.
        /// </summary>
        public void invokeAsync(AsyncCall call, object[] args, bool fUnimportant) {
            CallDelegate c = new CallDelegate();
            c.call = call;
            c.args = args;
            c.fUnimportant = fUnimportant;
            lock (evQueue) {
                evQueue.Enqueue(c);
            }
            // Every enqueue blocks the calling thread for 10 ms, even when the caller is the UI
            // thread itself.
            Thread.Sleep(10);
        }
    }
}

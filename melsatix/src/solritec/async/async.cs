/*
 * Runs work on a background thread and delivers completion on whichever thread polls
 * checkOperations. BaseAsynOp.call hands its func and finished methods to AsyncManager.asynCall.
 * asynCall starts func with BeginInvoke and queues the pending operation in one shared manager.
 * Each checkOperations call finishes at most one completed operation and then runs its finish
 * delegate.
 */
using System;
using System.Collections;

namespace solritec.async
{
	public class BaseAsynOp
	{
		public void call(object[] funcArgs, object[] finArgs)
		{
			AsyncManager.asynCall(new AsynExDel(func), funcArgs, new AsynExDel(finished), finArgs);
		}

		public virtual void func(object[] args){}
		public virtual void finished(object[] args){}

	}

	class AsyncOperation
	{
		public IAsyncResult Result;
		public AsynExDel OnReady;
		public AsynExDel Call;
		public object[] finArgs;
	}

    public class AsyncManager
    {
        static AsyncManager theManager;
        /// <summary>
        /// Synchronized wrapper, so each Add and RemoveAt runs under the list's lock.
        /// </summary>
        ArrayList operations = ArrayList.Synchronized(new ArrayList());
        bool fInCheck;

        private AsyncManager()
        {
        }

        private void _asynCall(AsynExDel del, object[] delArgs, AsynExDel finishFunc, object[] finArgs)
        {
			AsyncOperation op = new AsyncOperation();
			op.OnReady = finishFunc;
			op.Call = del;
			op.finArgs = finArgs;
            op.Result = del.BeginInvoke(delArgs, null, null);
			operations.Add(op);
        }

        /// <summary>
        /// The manager is created on first use and shared by all callers.
        /// </summary>
        public static void asynCall(AsynExDel del, object[] delArgs, AsynExDel finishFunc, object[] finArgs)
        {
            if(theManager == null) theManager = new AsyncManager();
            theManager._asynCall(del, delArgs, finishFunc, finArgs);
        }

        public static void checkOperations()
        {
            if(theManager == null) return;
            theManager._checkOperations();
        }

        private void _checkOperations()
        {
            // A nested call made from inside a finish delegate returns at once instead of handling
            // another operation.
            if(fInCheck) return;
            fInCheck = true;
            // If EndInvoke rethrows an exception from the work delegate, the operation is already
            // out of the list and its finish delegate is skipped; finally still clears fInCheck so
            // later polls work.
            try
            {
                // find complete (eventually more than one, but at least one... ;-)
                int opFound = -1;
                AsyncOperation op=null;
                // Takes the first completed operation in start order; other completed ones wait
                // for later polls.
                for(int i=0; i<operations.Count; i++)
                {
                    op = operations[i] as AsyncOperation;
                    if(!op.Result.IsCompleted) 
                        continue;
					opFound = i;
					break;
                }
                // none found:
                if(opFound<0) return;

                // remove from list, as function may reenter:
                operations.RemoveAt(opFound);
                // really complete:
                op.Call.EndInvoke(op.Result);
                // execute callback, if none, never nind...
                if(op.OnReady!=null) op.OnReady(op.finArgs);
            }
            finally
            {
                fInCheck = false;
            }
        }
    }
}

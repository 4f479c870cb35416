/*
 * Keeps up to MaxEntries key-value pairs with least-recently-used eviction. A Hashtable maps keys
 * to entries, and the entries also form a doubly linked list, least recent at lruHead and most
 * recent at lruTail. lookup and store move a hit to the tail. store evicts the head when full and
 * raises EntryMovedOut with the evicted pair.
 */
using System.Collections;

namespace solritec.cache
{
	public class Cache
	{
		public int MaxEntries=100;
		Hashtable htKey2Entry = new Hashtable();
		CacheEntry lruHead, lruTail;
		public delegate void EntryMovedOutHandler(object key, object val);
		event EntryMovedOutHandler entryMovedOutHandlers;

		private class CacheEntry
		{
			public CacheEntry prev, next;
			public object key, val;
		}

		/// <summary>
		/// Unlinks and returns the oldest entry, or null when the list is empty.
		/// </summary>
		CacheEntry removeHead() 
		{
			CacheEntry ce = lruHead;
			if(ce==null) lruTail = null; else lruHead = lruHead.next; 
			if(lruHead!=null) lruHead.prev = null; else lruTail = null;
			return ce; 
		}
		void addTail(CacheEntry ce) 
		{
			ce.prev = null; ce.next = null;
			if(lruHead==null) 
			{ 
				lruHead = ce; 
				lruTail = ce; 
			} 
			else 
			{
				lruTail.next = ce; 
				ce.prev = lruTail; 
				lruTail = ce; 
			} 
		}
		/// <summary>
		/// Unlinks the entry from its current place and re-appends it, marking it most recently
		/// used.
		/// </summary>
		void moveTail(CacheEntry ce) 
		{
			if(ce==lruTail) return;
			if(ce==lruHead) lruHead = ce.next;
			if(ce.prev!=null) ce.prev.next = ce.next;
			if(ce.next!=null) ce.next.prev = ce.prev;
			addTail(ce);
		}

		/// <summary>
		/// A miss and a stored null value both return null.
		/// </summary>
		public object lookup(object key)
		{
			CacheEntry ce = htKey2Entry[key] as CacheEntry;
			if(ce==null) return null;
			moveTail(ce);
			return ce.val;
		}

		public void store(object key, object val)
		{
			CacheEntry ce = htKey2Entry[key] as CacheEntry;
			if(ce!=null)
			{
				ce.val = val;
				moveTail(ce);
				return;
			}
			// With MaxEntries 2, the sequence store a, store b, lookup a, store c evicts b,
			// because a was used more recently. The evicted entry object is reused for the new
			// pair.
			if(htKey2Entry.Count>=MaxEntries)
			{
				ce = removeHead();
				OnMovedOut(ce);
			}
			if(ce==null) ce = new CacheEntry();
			ce.key = key; ce.val = val;
			htKey2Entry[key] = ce;
			addTail(ce);
		}

		public event EntryMovedOutHandler EntryMovedOut
		{
			add { entryMovedOutHandlers += value; }
			remove { entryMovedOutHandlers -= value; }
		}

		void OnMovedOut(CacheEntry ce)
		{
			htKey2Entry.Remove(ce.key);
			if(entryMovedOutHandlers!=null)
				entryMovedOutHandlers(ce.key, ce.val);
		}
	}
}

/*
 * Provides threading helpers and an in-process messaging system. WinTimer runs a background thread
 * that calls its handlers every Period milliseconds, while PeriodTimer and NewObjectMonitor are
 * polling helpers that report when a period has passed or a value has changed. Each LocMessanger
 * registers with the static PostOffice when built; SendAsync wraps text in a D_Mess tagged with
 * the sender, and Dispatch enqueues it in the SafeQueue of every other registered messenger. Each
 * SafeQueue has its own background thread that waits on an event and delivers queued items through
 * QueNotEmptyEvent, which LocMessanger forwards to MessageOut, so handlers run on the receiver's
 * queue thread rather than the sender's. Disposing a messenger unregisters it and stops its queue
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GenericSaveForm
{
    public delegate void TickDelegate();

    public class WinTimer
    {
        private System.Threading.Thread _TimerThread;
        private int _Period = 10000;
        /// <summary>
        /// Start and Stop set this to wake ThreadProc early; a tick comes only from a wait that
        /// times out.
        /// </summary>
        private System.Threading.AutoResetEvent _WaiterEvent = new System.Threading.AutoResetEvent(false);
        private bool _Stop = false;

        public int Period
        {
            get { return _Period; }
            set { _Period = value; }
        }
        private TickDelegate _tickHandlers;
        /// <summary>
        /// Handlers are combined and swapped in without a lock: if another thread changes
        /// _tickHandlers between the read and CompareExchange, the loop retries with the new value.
        /// </summary>
        public event TickDelegate _Tick
        {
            add
            {
                TickDelegate oldValue;
                TickDelegate newValue;
                do
                {
                    oldValue = _tickHandlers;
                    newValue = (TickDelegate)Delegate.Combine(oldValue, value);
                }
                while (System.Threading.Interlocked.CompareExchange(
                    ref _tickHandlers, newValue, oldValue) != oldValue);
            }
            remove
            {
                TickDelegate oldValue;
                TickDelegate newValue;
                do
                {
                    oldValue = _tickHandlers;
                    newValue = (TickDelegate)Delegate.Remove(oldValue, value);
                }
                while (System.Threading.Interlocked.CompareExchange(
                    ref _tickHandlers, newValue, oldValue) != oldValue);
            }
        }

        private bool _WithEventNow;
        public void Start(bool WithEventNow)
        {
            // The event is set after the thread starts, so the thread's first WaitOne returns true
            // at once and no tick fires; the first tick comes one Period later. With WithEventNow
            // true, the handlers also run once immediately before that wait.
            _WithEventNow = WithEventNow;
            _WaiterEvent.Reset();
            _Stop = false;
            _TimerThread = new System.Threading.Thread(new System.Threading.ThreadStart(ThreadProc));
            _TimerThread.IsBackground = true;
            _TimerThread.Start();
            _WaiterEvent.Set();
        }
        public void Start()
        {
            Start(false);
        }

        public void Stop()
        {
            _Stop = true;
            _WaiterEvent.Set();//Fire the event to wake inThread   
        }

        private void ThreadProc()
        {
            while (!_Stop)
            {
                if (_WithEventNow)
                {
                    _WithEventNow = false;
                    if (_tickHandlers != null)
                        _tickHandlers();
                    continue;
                }
                // _Period is read on each pass, so a new Period applies from the next wait;
                // handlers run on this background thread.
                bool Signal = _WaiterEvent.WaitOne(_Period, false);
                // Checked right after the wait, so a Stop that woke the thread ends it without a
                // tick.
                if (_Stop) return;
                if (!Signal)
                    if (_tickHandlers != null)
                    {
                        _tickHandlers();
                    }
            }
        }
        public void Dispose()
        {
            Stop();
            // Gives the thread 100 ms to leave its loop after Stop before aborting it.
            System.Threading.Thread.Sleep(100);
            if (_TimerThread != null)
                _TimerThread.Abort();
        }
    }



    /// <summary>
    /// Polling gate: Now is true at most once per MsPeriod milliseconds.
    /// </summary>
    public class PeriodTimer
    {
        private int _MsPeriod = 500;
        private DateTime _WhenChecked = DateTime.MinValue;
        public PeriodTimer()
        {
        }
        public PeriodTimer(int Prd)
        {
            _MsPeriod = Prd;
        }
        public int MsPeriod
        {
            get { return _MsPeriod; }
            set { _MsPeriod = value; }
        }

        public bool Now
        {
            get
            {
                // _WhenChecked starts at DateTime.MinValue, so the first read is true. Example
                // with 500 ms: reads at 0, 300 and 600 ms give true, false and true, and only a
                // true read restarts the period.
                if ((DateTime.Now - _WhenChecked).TotalMilliseconds < _MsPeriod)
                    return false;
                _WhenChecked = DateTime.Now;
                return true;
            }
        }
    }

    public class NewObjectMonitor<T>
    {
        private T previous;
        private bool _first_time = true;
        public NewObjectMonitor()
        {
        }

        /// <summary>
        /// Reports true on the first call and whenever obj differs from the previous value by
        /// Equals; null equals only null.
        /// </summary>
        public bool IsNew(T obj)
        {
            // The first value is stored even if it is null, so IsNew(null) followed by IsNew(null)
            // gives true, then false.
            if (_first_time)
            {
                _first_time = false;
                previous = obj;
                return true;
            }

            if (Equals(previous, obj))
                return false;

            previous = obj;
            return true;
        }
    }


    /// <summary>
    /// Passed between LocMessanger instances; SendAsync(MessClass, string) sets SourceMessanger,
    /// and PostOffice.Dispatch uses it to skip the sender.
    /// </summary>
    public class D_Mess
    {
        public MessClass _MessClass;
        public string Message;
        public LocMessanger SourceMessanger;
        public object Tag;
        public override string ToString()
        {
            return _MessClass.ToString() + "," + Message + "," + SourceMessanger.Name;
        }
    }


    public delegate void MessDel(D_Mess m);
    /// <summary>
    /// Static registry of live LocMessanger instances; the private constructor keeps it from being
    /// created.
    /// </summary>
    public class PostOffice
    {
        private PostOffice()
        {
        }
        private class MessHolder
        {
            public LocMessanger M;
        }

        private static List<MessHolder> Messangers =
           new List<MessHolder>();
        public static void AddMessager(LocMessanger m)
        {
            MessHolder h = new MessHolder();
            h.M = m;
            lock (Messangers)
                Messangers.Add(h);
        }
        public static void RemoveMessager(LocMessanger m)
        {
            // Compares by reference and removes every registration of m.
            lock (Messangers)
                Messangers.RemoveAll(h => h.M == m);
        }

        /// <summary>
        /// The lock is held only while messages are enqueued; receivers handle them later on their
        /// own queue threads. The sender is recognised by hash code and skipped.
        /// </summary>
        internal static void Dispatch(D_Mess dm)
        {
            lock (Messangers)
            for (int i = 0; i < Messangers.Count; i++)
            {
                MessHolder mess = Messangers[i];
                if (mess.M.GetHashCode() ==
                    dm.SourceMessanger.GetHashCode()) //do not sent to itself
                    continue;
                mess.M.AddMess(dm);
            }
        }
    }

    public class LocMessanger : IDisposable
    {
        private MessDel _MessageOut;
        public event MessDel MessageOut
        {
            add
            {
                MessDel oldValue;
                MessDel newValue;
                do
                {
                    oldValue = _MessageOut;
                    newValue = (MessDel)Delegate.Combine(oldValue, value);
                }
                while (System.Threading.Interlocked.CompareExchange(
                    ref _MessageOut, newValue, oldValue) != oldValue);
            }
            remove
            {
                MessDel oldValue;
                MessDel newValue;
                do
                {
                    oldValue = _MessageOut;
                    newValue = (MessDel)Delegate.Remove(oldValue, value);
                }
                while (System.Threading.Interlocked.CompareExchange(
                    ref _MessageOut, newValue, oldValue) != oldValue);
            }
        }

        private string _Name;
        private SafeQueue _SafeQueue = new SafeQueue();
        /// <summary>
        /// Registration happens here, so an instance receives dispatched messages as soon as it is
        /// built, even before anything subscribes to MessageOut.
        /// </summary>
        public LocMessanger(string name)
        {
            _Name = name;
            PostOffice.AddMessager(this);
            _SafeQueue.QueNotEmptyEvent += new MessDel(_SafeQueue_QueNotEmptyEvent);
        }
        public LocMessanger():this(null)
        {
        }
        public string Name
        {
            get { return _Name; }
            set { _Name = value;}
        }

        /// <summary>
        /// Runs on the SafeQueue's thread, so MessageOut handlers run there too.
        /// </summary>
        private void _SafeQueue_QueNotEmptyEvent(D_Mess dm)
        {
            if (_MessageOut != null)
            {
                _MessageOut(dm);
            }
        }
        internal void AddMess(D_Mess dm)
        {
            _SafeQueue.EnQue(dm);
        }
        /// <summary>
        /// Returns once the message has been queued at each receiver, before any of them handles
        /// it.
        /// </summary>
        public void SendAsync(MessClass mcc, string mes)
        {
            D_Mess dm = new D_Mess();
            dm._MessClass = mcc;
            dm.Message = mes;
            dm.SourceMessanger = this;
            SendAsync(dm);
        }
        public void SendAsync(D_Mess m)
        {
            PostOffice.Dispatch(m);
        }
        public override string ToString()
        {
            return "LocMessanger," + Name + "," + _SafeQueue.Count.ToString();
        }
        /// <summary>
        /// Unregisters first so no new messages reach the queue, then stops its thread.
        /// </summary>
        public void Dispose()
        {
            PostOffice.RemoveMessager(this);
            _SafeQueue.Dispose();
        }
    }

    /// <summary>
    /// Queue drained by its own background thread, which hands each item to QueNotEmptyEvent.
    /// </summary>
    public class SafeQueue: IDisposable
    {
        Queue<D_Mess> Q_in;
        System.Threading.Thread fThread;

        /// <summary>
        /// Started is false on entry, since field initializers run before this body, so each
        /// instance starts its own thread here.
        /// </summary>
        public SafeQueue()
        {
            Q_in = new Queue<D_Mess>();
            fThread = new System.Threading.Thread(RunQ);
            fThread.IsBackground = true;
            if (!Started)
            {
                fThread.Start();
                Started = true;
            }
        }
        private MessDel _QueNotEmptyEvent;
        private bool Stop = false;
        private bool Started = false;
        public event MessDel QueNotEmptyEvent
        {
            add
            {
                MessDel oldValue;
                MessDel newValue;
                do
                {
                    oldValue = _QueNotEmptyEvent;
                    newValue = (MessDel)Delegate.Combine(oldValue, value);
                }
                while (System.Threading.Interlocked.CompareExchange(
                    ref _QueNotEmptyEvent, newValue, oldValue) != oldValue);
            }
            remove
            {
                MessDel oldValue;
                MessDel newValue;
                do
                {
                    oldValue = _QueNotEmptyEvent;
                    newValue = (MessDel)Delegate.Remove(oldValue, value);
                }
                while (System.Threading.Interlocked.CompareExchange(
                    ref _QueNotEmptyEvent, newValue, oldValue) != oldValue);
            }
        }
        System.Threading.AutoResetEvent _NotEmptyEvent = new System.Threading.AutoResetEvent(false);
        /// <summary>
        /// _locker guards Q_in between EnQue and the drain loop's Dequeue, and the drain loop holds
        /// _drainLocker.
        /// </summary>
        readonly object _locker = new object();
        readonly object _drainLocker = new object();
        public void EnQue(D_Mess obj)
        {
            // Several EnQue calls before the thread wakes leave the AutoResetEvent set only once,
            // but the drain loop empties the whole queue, so three items queued together are
            // delivered in one pass.
            lock (_locker)
            {
                try
                {
                    Q_in.Enqueue(obj);
                    _NotEmptyEvent.Set();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Read without taking _locker.
        /// </summary>
        public int Count  { get { return Q_in.Count; } }
        private void RunQ()
        {
            D_Mess mess = null;
            while (!Stop)
            {
                try
                {
                    _NotEmptyEvent.WaitOne();
                    lock(_drainLocker)
                    // Items are dequeued only while a handler is subscribed; with none, they
                    // wait in the queue until the next one arrives.
                    while (Q_in.Count > 0 && _QueNotEmptyEvent != null)
                    {
                        lock (_locker)
                            mess = Q_in.Dequeue();
                        // The handler runs outside _locker, so EnQue from other threads is not
                        // blocked while it works. If it throws, the catch ends this pass and the
                        // remaining items wait for the next EnQue.
                        _QueNotEmptyEvent(mess);
                    }
                }
                catch
                {
                }

            }
        }
        public override string ToString()
        {
            return this.GetType().ToString() + "," + Count.ToString();
        }
        public void Dispose()
        {
            // RunQ checks Stop at the head of its loop, so the thread leaves after the current
            // pass, and Set wakes it if it is waiting. Join then waits up to 3 s, and Abort runs
            // only if Join itself throws.
            Stop = true;
            _NotEmptyEvent.Set();
            System.Threading.Thread.Sleep(50);
            Q_in.Clear();
            if (fThread != null)
            {
                try
                {
                    fThread.Join(3000);
                }
                catch (Exception t)
                {
                    if(fThread != null)
                        fThread.Abort();
                }
                finally
                {
                    fThread = null;
                }
            }
        }

    }
}

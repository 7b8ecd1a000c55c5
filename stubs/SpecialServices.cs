// Stand-in for SpecialServices.SingleProgramInstance: a lock on a file in the temporary folder
// marks the running instance (a named Mutex does not reach other processes under Mono).
using System;
using System.IO;

namespace SpecialServices
{
    public class SingleProgramInstance : IDisposable
    {
        private FileStream _Lock;

        public SingleProgramInstance(string id)
        {
            try
            {
                _Lock = new FileStream(Path.Combine(Path.GetTempPath(), id + ".instance"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                _Lock.Lock(0, 1);
            }
            catch (IOException)
            {
                if (_Lock != null) _Lock.Dispose();
                _Lock = null;
            }
        }

        /// <summary>
        /// True only for the first running instance on this machine.
        /// </summary>
        public bool IsSingleInstance
        {
            get { return _Lock != null; }
        }

        /// <summary>
        /// Raising the other instance's window needs the window system: this only says that one
        /// is running.
        /// </summary>
        public void RaiseOtherProcess()
        {
            Console.WriteLine("Another instance is already running.");
        }

        public void Dispose()
        {
            if (_Lock == null) return;
            _Lock.Unlock(0, 1);
            _Lock.Dispose();
            _Lock = null;
        }
    }
}

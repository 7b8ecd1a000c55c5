/*
 * Appends text lines to a file that the first Log(string) call opens, in append mode with
 * read/write sharing and through a synchronized writer. Opening is tried only once: if it fails,
 * every later Log(string) returns silently, and changing FileName after that first call does not
 * move the output. Every method swallows its exceptions.
 */
using System;
using System.IO;

namespace GenericSaveForm
{
    public class Logger
    {
        private bool AttemptedWriterCreatinon = false;
        private TextWriter log;
        private string fileName;
        public Logger(string fileName)
        {
            this.fileName = fileName;
        }

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        //Virtual so this can be overwritten by child classes:
        public virtual void Log(string msg)
        {
            try
            {
                FileStream fs;
                if (AttemptedWriterCreatinon)
                {
                    if (log == null)
                        return;
                }
                else //we haven't tried to create the writer yet
                {
                    AttemptedWriterCreatinon = true;
                    try
                    {
                        fs = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                        log = TextWriter.Synchronized(new StreamWriter(fs));
                    }
                    //This error will happen if another application is accessing the log...
                    catch
                    {
                    }
                }

                DateTime now = DateTime.Now;
                // Example: a message at 14:03:07.005 becomes "14:03:07+5ms,msg"; milliseconds are
                // not zero-padded.
                log.WriteLine(now.ToString("HH:mm:ss+") + "" + now.Millisecond.ToString()
                    + "ms," + msg);
                log.Flush();
            }
            catch
            {
            }
        }


        /// <summary>
        /// Writes only through a writer already opened by Log(string); without one the call fails
        /// inside the try and nothing is written.
        /// </summary>
        public virtual void Log(Exception t)
        {
            try
            {
                log.WriteLine(t.GetType().FullName + ": " + t.Message);
                log.WriteLine(t.StackTrace.ToString());
                log.Flush();
            }
            catch
            {
            }
        }
        public virtual void Close()
        {
            try
            {
                log.Flush();
                log.Close();
            }
            catch
            {
            }

        }

    }
}

namespace SolriNor
{
    /// <summary>
    /// Most severe first.
    /// </summary>
    public enum ErrorLevel
    {
        FATAL_ERROR,
        WARNING,
        INFORMATIONAL,
        VERBOSE
    }

    /// <summary>
    /// The program's log: every message goes to the log window, and with WriteToFile those at
    /// least as severe as FileErrorLevel also go to SerialModule.log in the working directory.
    /// </summary>
    public static class Logger
    {
        public static bool WriteToFile;
        public static ErrorLevel FileErrorLevel = ErrorLevel.FATAL_ERROR;
        private static LogForm _LogForm;
        private static GenericSaveForm.Logger _File;

        public static void SetLoggerHolder(LogForm logForm)
        {
            _LogForm = logForm;
        }

        public static void Log(ErrorLevel level, string message)
        {
            LogForm logForm = _LogForm;
            if (logForm != null)
                logForm.AddMessage(level, message);
            if (WriteToFile && level <= FileErrorLevel)
            {
                if (_File == null)
                    _File = new GenericSaveForm.Logger("SerialModule.log");
                _File.Log(level + "," + message);
            }
        }
    }
}

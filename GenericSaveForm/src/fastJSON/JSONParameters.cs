namespace fastJSON
{
    public sealed class JSONParameters
    {
        /// <summary>
        /// Use the optimized fast Dataset Schema format (smaller output)
        /// </summary>
        public bool UseOptimizedDatasetSchema = true;
        public bool UseFastGuid = true;
        /// <summary>
        /// Serialize null values
        /// </summary>
        public bool SerializeNullValues = true;
        public bool UseUTCDateTime = true;
        /// <summary>
        /// Show readonly properties
        /// </summary>
        public bool ShowReadOnlyProperties = false;
        public bool UsingGlobalTypes = true;
        /// <summary>
        /// Ignore case when deserializing
        /// </summary>
        public bool IgnoreCaseOnDeserialize = false;


        public bool EnableAnonymousTypes = false;
        /// <summary>
        /// possible name clashes with some class names 
        /// </summary>
        public bool UseExtensions = true;
        /// <summary>
        /// Turn on escaping of non ascii chars if you need to limit the output charset
        /// uses more space due to \udddd encoding
        /// default = true
        /// </summary>
        public bool UseEscapedUnicode = true;

        /// <summary>
        /// When UseExtensions is false, this forces UsingGlobalTypes to false. It never turns a
        /// flag back on, so it has to run after every flag has its final value.
        /// </summary>
        public void FixValues()
        {
            if (UseExtensions == false) // disable conflicting params
            {
                UsingGlobalTypes = false;
            }
        }
    }
}

/*
 * Serializable container holding one public string field, LastConfigPath.
 */
using System;

namespace SolriNor
{
    [Serializable]
   public class ConfigVerifyHolder
    {
        public string LastConfigPath;

       public ConfigVerifyHolder()
       {
       }
    }
}

/*
 * Carries a name and a list of strings, each exposed through a plain get-and-set property.
 */
using System.Collections.Generic;

namespace fastJSON
{
    public sealed class DatasetSchema
    {
        private List<string> _Info;

        public List<string> Info { get { return _Info; } set { _Info = value; } }

        private string _Name;

        public string Name { get { return _Name; } set { _Name = value; } }
    }
}

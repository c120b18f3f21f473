/*
 * Holds a resource's name, hash bytes and URI, and formats all three as one line for logging.
 */
using System;

using JalroTo.Logging;

namespace JalroTo
{
    public class DownloadableResource
    {
        public string Name;
        public byte[] Hash;
        public string Uri;

        public override string ToString()
        {
            return String.Format("Name: {0}; Hash: {1}; Uri: {2}", Name, Hash.Log("", "", ""), Uri);
        }
    }
}

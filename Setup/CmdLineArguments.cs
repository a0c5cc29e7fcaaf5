/*
 * Parses command-line arguments once, when the object is built, into a map from name to value, and
 * then answers read-only lookups by name. A name may start with one or two dashes or a slash. Its
 * value is either joined by '=' or ':' or given as the next argument, and a name with no value is
 * stored as "true". The first time a name appears, its value wins.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Setup
{
    class CmdLineArguments
    {
        /// <summary>
        /// Keys use the default case-sensitive comparer, so "/Updater" and "/updater" are different
        /// names.
        /// </summary>
        IDictionary<string, string> parameters = new Dictionary<string, string>();

        public CmdLineArguments(string[] args)
        {
            parseArguments(args);
        }

        private void parseArguments(string[] args)
        {
            // Split is limited to 3 parts, which gives 1 part for a bare value, 2 for a name alone
            // ("/flag" gives "", "flag") and 3 for a name with a value. For example,
            // "/updater=C:\x.exe" gives "", "updater", "C:\x.exe", because splitting stops after
            // the second delimiter.
            Regex spliter = new Regex(@"^-{1,2}|^/|=|:", RegexOptions.Compiled);
            // Strips at most one quote character from each end of a value, so "\"a b\"" becomes "a
            // b".
            Regex remover = new Regex(@"^['""]?(.*?)['""]?$", RegexOptions.Compiled);
            string currentParameter = null;
            string[] parts;

            foreach (var arg in args)
            {
                parts = spliter.Split(arg, 3);
                switch (parts.Length)
                {
                    // Found a value (for the last parameter found (space separator))
                    case 1:
                        // A value with no pending name before it is dropped.
                        if (currentParameter == null)
                        {
                            continue;
                        }

                        if (!parameters.ContainsKey(currentParameter))
                        {
                            parts[0] = remover.Replace(parts[0], "$1");
                            parameters.Add(currentParameter, parts[0]);
                        }

                        // Cleared even when the value was thrown away as a duplicate, so the next
                        // value is not attached to the same name.
                        currentParameter = null;
                        break;

                    // Found a parameter (for the last parameter found (space separator))
                    case 2:
                        // The previous name got no value, so it is stored as a switch set to
                        // "true".
                        if (currentParameter != null &&  !parameters.ContainsKey(currentParameter))
                        {
                            parameters.Add(currentParameter, "true");
                        }

                        currentParameter = parts[1];
                        break;

                    // Parameter with enclosed value
                    case 3:
                        if (currentParameter != null && !parameters.ContainsKey(currentParameter))
                        {
                            parameters.Add(currentParameter, "true");
                        }

                        currentParameter = parts[1];
                        if (!parameters.ContainsKey(currentParameter))
                        {
                            parts[2] = remover.Replace(parts[2], "$1");
                            parameters.Add(currentParameter, parts[2]);
                        }

                        currentParameter = null;
                        break;
                }
            }

            // In case a parameter is still waiting
            if (currentParameter != null && !parameters.ContainsKey(currentParameter))
            {
                parameters.Add(currentParameter, "true");
            }
        }

        public string this[string key]
        {
            // A missing name yields null instead of an exception.
            get { string result; return parameters.TryGetValue(key, out result) ? result : null; }
        }

        public int Count { get { return parameters.Count; } }

        public bool IsEmpty { get { return Count == 0; } }

        public bool Contains(string key) { return this[key] != null; }
    }
}

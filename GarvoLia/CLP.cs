using System;
using System.Collections;
using System.Collections.Generic;

namespace GarvoLia
{
    /// <summary>
    /// Parses switches of the form "-name", "/name", "-name:value" or "-name+value" and checks each
    /// name against a fixed list of accepted names.
    /// </summary>
    public class CLP
    {
        /// <summary>
        /// Shared by every instance. Both the constructor and the parser can add "features", so it
        /// may be listed more than once; IndexOf lookups are unaffected.
        /// </summary>
        private static List<string> argumentMap = new List<string>();

        public CLP()
        {
            argumentMap.Add("features");
        }

        // returns true if an unrecognized argument was found
        public static bool ParseArgumentList(string[] args, ref Hashtable destination)
        {
            // Lets parsing work even when no CLP instance was ever constructed.
            if (argumentMap.Count == 0)
                argumentMap.Add("features");

            bool hasError = false;
            if (args != null)
            {
                foreach (string arg in args)
                {
                    // Empty strings and arguments without a '-' or '/' prefix are skipped silently
                    // and are not counted as errors.
                    if (arg.Length > 0)
                    {
                        char prefix = arg[0];
                        if (prefix == '-' || prefix == '/')
                        {
                            // The search starts at index 1 so the leading '-' prefix is not taken
                            // as the separator. For "-features:abc" the separator is at 9, so the
                            // name is "features".
                            int separator = arg.IndexOfAny(new char[] { ':', '+', '-' }, 1);
                            string name = arg.Substring(1, separator == -1 ? arg.Length - 1 : separator - 1);
                            string value;
                            // Examples: "-features" gives null; "-features:abc" gives "abc";
                            // "-features+x" gives "+x", because only ':' is dropped from the
                            // value.
                            if (name.Length + 1 == arg.Length)
                                value = null;
                            else if (arg.Length > 1 + name.Length && arg[1 + name.Length] == ':')
                                value = arg.Substring(name.Length + 2);
                            else
                                value = arg.Substring(name.Length + 1);

                            // Names are matched case-sensitively.
                            if (argumentMap.IndexOf(name) < 0)
                            {
                                hasError = true;
                                Console.WriteLine(string.Format("ERROR: Unrecognized command line argument '{0}'!", arg));
                            }
                            else if (destination.ContainsKey(name))
                            {
                                // A switch given twice is an error, as Hashtable.Add would throw.
                                hasError = true;
                                Console.WriteLine(string.Format("ERROR: Duplicate command line argument '{0}'!", arg));
                            }
                            else
                            {
                                destination.Add(name, value);
                            }
                        }
                    }
                }
            }
            return hasError;
        }
    }
}

/*
 * Replaces tokens written between a marker character, '#' by default, with values from resolver
 * functions. Resolvers are tried in the order added, and the first one that reports success
 * supplies the value. Resolve first scans the whole string and resolves each key, then substitutes
 * every occurrence, so an unresolvable token throws before any substitution is made.
 */
using System.Collections.Generic;

namespace iXProcess.Utils
{
    public class TokenizedString
    {
        /// <summary>
        /// A resolver returns true with the value when it knows the key, or false to let the next
        /// resolver try.
        /// </summary>
        public delegate (bool, string) ResolveTokenFunction(string inputToken);

        private string mTokenString;
        private char mTokenCharacter;

        public TokenizedString(string tokenString, char tokenCharacter = '#')
        {
            mTokenString = tokenString;
            mTokenCharacter = tokenCharacter;
        }

        public void AddResolveFunction(ResolveTokenFunction function)
        {
            mTokenResolvers.Add(function);
        }

        private IList<ResolveTokenFunction> mTokenResolvers = new List<ResolveTokenFunction>();

        public (bool, string) ResolveSingleToken(string key)
        {
            foreach (var resolver in mTokenResolvers)
            {
                var (valid, s) = resolver(key);
                if (valid)
                {
                    return (valid, s);
                }
            }

            return (false, null);
        }

        public string Resolve(ResolveTokenFunction resolveTokenCallback = null)
        {
            if (resolveTokenCallback != null)
            {
                // The callback is appended to the resolver list and stays there for later calls.
                mTokenResolvers.Add(resolveTokenCallback);
            }

            // find tokens
            var collection = new Dictionary<string, string>();
            var searchStart = 0;

            while (mTokenString.IndexOf(mTokenCharacter, searchStart) != -1)
            {
                // Example with "Run #date#_x": the first marker is at 4, so the key starts at 5,
                // the closing marker is at 9, the key is "date" and scanning resumes at 10. A
                // marker with no partner throws, and "##" yields an empty key.
                var firstIndex = mTokenString.IndexOf(mTokenCharacter, searchStart) + 1;
                var lastIndex = mTokenString.IndexOf(mTokenCharacter, firstIndex);
                if (lastIndex == -1)
                {
                    throw new System.Exception($"No matching end-token for begin-token at index: {firstIndex}");
                }
                searchStart = lastIndex + 1; // continue after token


                var key = mTokenString.Substring(firstIndex, lastIndex - firstIndex);

                var (valid, s) = ResolveSingleToken(key);
                if (!valid)
                {
                    throw new System.Exception($"Failed to resolve value for token key {key}");
                }
                // A key used several times is resolved again but stored once; the Replace below
                // then swaps every occurrence of it.
                collection[key] = s;
            }

            // replace tokens
            var response = mTokenString;
            foreach (var (key, value) in collection)
            {
                response = response.Replace($"{mTokenCharacter}{key}{mTokenCharacter}", value);
            }

            return response;
        }


        /// <summary>
        /// Built-in resolver for date and time keys, matched case-insensitively; the local and UTC
        /// variants use the current culture's short date, short time and general formats, or the
        /// round-trip "O" format for the iso keys.
        /// </summary>
        public static ResolveTokenFunction DateTimeResolvers = key =>
        {
            switch (key.ToLower())
            {
                case "date":
                    return (true, System.DateTime.Now.ToString("d"));
                case "time":
                    return (true, System.DateTime.Now.ToString("t"));
                case "datetime":
                    return (true, System.DateTime.Now.ToString("g"));
                case "isodatetime":
                    return (true, System.DateTime.Now.ToString("O"));
                case "utcdate":
                    return (true, System.DateTime.UtcNow.ToString("d"));
                case "utctime":
                    return (true, System.DateTime.UtcNow.ToString("t"));
                case "utcdatetime":
                    return (true, System.DateTime.UtcNow.ToString("g"));
                case "utcisodatetime":
                    return (true, System.DateTime.UtcNow.ToString("O"));
                default:
                    return (false, null);
            }
        };
    }
}

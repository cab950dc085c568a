/*
 * Parses startup arguments into a name-to-value dictionary in two passes. The first pass replaces
 * each "@path" argument with the file's lines, skipping empty lines and those starting with '#',
 * and keeps other arguments in order. The second pass turns "-name=value", "-name value" and a
 * bare "-name" into entries. Tokens that do not start with "-" and are not consumed as a value are
 * ignored. A later occurrence of a name overwrites an earlier one. The query methods only read the
 * finished dictionary.
 */
namespace P1WindowsFoundation.Utils {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using DalveRix.Logging;

    public class ProgramArguments {
        /// <summary>
        /// Keys keep their leading "-" and use the default case-sensitive comparison, so lookups
        /// must pass names such as "-demoFile".
        /// </summary>
        private readonly Dictionary<string, string> _parameters = new();

        public ProgramArguments(StartupEventArgs e) {
            try {
                var allCommands = new List<string>();
                var length = e.Args.Length;
                for (var i = 0; i < length; ++i) {
                    var cmd = e.Args[i];

                    // Each file line becomes one whole token, so a line "-x 5" is stored as key
                    // "-x 5" with an empty value. Inside a file, use "-x=5" or put the name and
                    // value on separate lines.
                    if (cmd.StartsWith("@")) {
                        var filename = cmd.Substring(1);
                        // A missing file is skipped without logging.
                        if (File.Exists(filename)) {
                            var lines = File.ReadAllLines(filename);
                            foreach (var line in lines) {
                                if (line != "" && !line.StartsWith('#')) {
                                    allCommands.Add(line);
                                }
                            }
                        }
                    }
                    else {
                        allCommands.Add(cmd);
                    }
                }

                length = allCommands.Count;
                for (var i = 0; i < length; ++i) {
                    var cmd = allCommands[i];
                    if (cmd.StartsWith("-")) {
                        if (cmd.Contains("=")) {
                            // Splits only at the first "=", so "-a=b=c" gives key "-a" and value
                            // "b=c".
                            var splitted = cmd.Split("=", 2);
                            if (splitted.Length > 1) {
                                //case: -demoFile = "test.txt"
                                if (splitted[1].StartsWith("\"") && splitted[1].EndsWith("\"")) {
                                    // Trim removes every leading and trailing quote, so
                                    // "\"test.txt\"" becomes test.txt and a lone quote becomes "".
                                    splitted[1] = splitted[1].Trim('"').TrimEnd('"');
                                }

                                // A later occurrence of a name overwrites the earlier value.
                                if (_parameters.ContainsKey(splitted[0])) {
                                    _parameters[splitted[0]] = splitted[1];
                                }
                                else {
                                    _parameters.Add(splitted[0], splitted[1]);
                                }
                            }
                        }
                        else if (i + 1 < length) {
                            var nextCmd = allCommands[i + 1];

                            //case: -demoFile "test.txt"
                            if (!nextCmd.StartsWith("-")) {
                                if (_parameters.ContainsKey(cmd)) {
                                    _parameters[cmd] = nextCmd;
                                }
                                else {
                                    _parameters.Add(cmd, nextCmd);
                                }

                                // Skips the token just consumed as the value.
                                i++;
                            }
                            else {
                                //case: -demoEstimation -demoSomething..
                                if (_parameters.ContainsKey(cmd)) {
                                    _parameters[cmd] = "";
                                }
                                else {
                                    _parameters.Add(cmd, "");
                                }
                            }
                        }
                        else {
                            //last record
                            if (_parameters.ContainsKey(cmd)) {
                                _parameters[cmd] = "";
                            }
                            else {
                                _parameters.Add(cmd, "");
                            }
                        }
                    }
                }
            }
            catch (Exception exc) {
                // Failures such as an unreadable argument file are logged as warnings and
                // rethrown, so construction fails.
                Logger.LogWarning(exc.Message);
                throw;
            }
        }

        /// <summary>
        /// Differs from IsNamedParameter only by logging a debug hint when the name is absent.
        /// </summary>
        public bool CheckCommandLineArgument(string parameterName) {
            if (!IsNamedParameter(parameterName)) {
                Logger.LogDebug($"{parameterName} not specified in command line arguments. Specify {parameterName} followed by the desired value.");
                return false;
            }

            return true;
        }

        public bool IsNamedParameter(string name) {
            return _parameters.ContainsKey(name);
        }

        public string GetNamedParameter(string name) {
            if (_parameters.ContainsKey(name)) {
                return _parameters[name];
            }

            // Returns null for an absent name, while a bare flag returns "".
            return null;
        }

        public bool TryGetNamedParameter(string name, out string value) {
            if (_parameters.ContainsKey(name)) {
                value = _parameters[name];
                return true;
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Falls back to defaultValue both for a missing name and for a value that is not an
        /// integer, such as a bare flag's "".
        /// </summary>
        public int GetNamedParameterAsInt(string name, int defaultValue) {
            if (_parameters.ContainsKey(name)) {
                if (int.TryParse(_parameters[name], out var val)) {
                    return val;
                }

                return defaultValue;
            }

            return defaultValue;
        }
    }
}

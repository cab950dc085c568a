/*
 * Turns WPF startup arguments into a map of dash-prefixed option names to values, first expanding
 * each "@file" argument into that file's non-empty lines that don't start with '#'. A second pass
 * reads "-name=value", "-name value" and bare "-name" forms, storing bare flags as an empty string
 * and letting a later occurrence of a name overwrite an earlier one. Arguments that don't start
 * with '-' and aren't taken as a value are ignored. The accessor methods only look names up in the
 * finished map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using DalveRix.Logging;

namespace iXFlight;

public class ProgramArguments
{

    /// <summary>
    /// Keys keep their leading dash and are matched case-sensitively, so "-port=80" and "-port 80"
    /// both store under "-port".
    /// </summary>
    private Dictionary<string, string> _parameters = new();

    public ProgramArguments(StartupEventArgs e)
    {
        try
        {
            List<string> _args = new();

            int count = e.Args.Length;
            for (int i = 0; i < count; i++)
            {
                string arg = e.Args[i];

                // check to see if this argument string actually refers to a file containing
                // a list of arguments
                if (arg.StartsWith("@"))
                {
                    // A missing file is skipped silently. Each line becomes one whole argument
                    // without splitting on spaces, and a line that itself starts with '@' is not
                    // expanded again; the second pass ignores it because it lacks a leading '-'.
                    var filename = arg.Substring(1);

                    if (File.Exists(filename))
                    {
                        foreach (string addArg in File.ReadAllLines(filename))
                        {
                            if (addArg != "" && !addArg.StartsWith('#'))
                            {
                                _args.Add(addArg);
                            }
                        }
                    }
                }
                else
                {
                    _args.Add(arg);
                }
            }

            count = _args.Count;
            for (int i = 0; i < count; i++)
            {
                string arg = _args[i];
                if (arg.StartsWith("-"))
                {
                    // is this argument an assignment?
                    if (arg.Contains("="))
                    {
                        // The limit of 2 keeps later '=' characters in the value, so "-a=b=c"
                        // gives key "-a" and value "b=c".
                        var assignment = arg.Split("=", 2, StringSplitOptions.None);

                        if (assignment.Length > 1)
                        {
                            // if the assigned value is enclosed in quotes, remove them
                            if (assignment[1].StartsWith("\"") && assignment[ 1 ].EndsWith("\"") )
                            {
                                // Trim removes every leading and trailing quote, so "-name=\"a
                                // b\"" stores a b, and a value that is a single quote character
                                // becomes "".
                                assignment[1] = assignment[1].Trim('"').TrimEnd('\"');
                            } 
                            
                            if (_parameters.ContainsKey(assignment[0]))
                            {
                                _parameters[assignment[0]] = assignment[1];
                            }
                            else
                            {
                                _parameters.Add(assignment[0], assignment[1]);
                            }
                        }
                    }
                    // maybe there's a subsequent argument...
                    else if (i + 1 < count)
                    {
                        // get the next argument
                        string valueStr = _args[i + 1];

                        // if it doesn't start with a '-', it's the value for this parameter
                        if (!valueStr.StartsWith("-"))
                        {
                            // For "-out file.txt", "-out" maps to "file.txt" and the i++ below
                            // stops "file.txt" from being read again as an argument.
                            if (_parameters.ContainsKey(arg))
                            {
                                _parameters[arg] = valueStr;
                            }
                            else
                            {
                                _parameters.Add(arg, valueStr);
                            }

                            // skip over this argument in the next iteration
                            i++;
                        }
                        // Otherwise we just assume this is a flag
                        else
                        {
                            // A following dash argument makes this one a flag, so "-n -5" stores
                            // "-n" as "" and then treats "-5" as its own flag.
                            if (_parameters.ContainsKey(arg))
                            {
                                _parameters[arg] = "";
                            }
                            else
                            {
                                _parameters.Add(arg, "");
                            }
                        }
                    }
                    // if it's the last argument, we just assume it's a flag
                    else
                    {
                        if (_parameters.ContainsKey(arg))
                        {
                            _parameters[arg] = "";
                        }
                        else
                        {
                            _parameters.Add(arg, "");
                        }
                    }
                }
            }
        }
        catch (Exception x)
        {
            // The exception is rethrown after logging, so the caller still sees the failure.
            Logger.LogWarning(x.Message);
            throw;
        }

    }

    /// <summary>
    /// Also true for flags, whose value is "".
    /// </summary>
    public bool IsNamedParameter(string name)
    {
        return _parameters.ContainsKey(name );
    }

    /// <summary>
    /// null means the name never appeared, while "" means it appeared as a flag without a value.
    /// </summary>
    public string GetNamedParameter(string name)
    {
        if (_parameters.ContainsKey(name))
        {
            return _parameters[name];
        }

        return null;
    }

    /// <summary>
    /// An absent name and a value that doesn't parse both give defaultValue, e.g. "-port=abc" or a
    /// bare "-port" flag.
    /// </summary>
    public int GetNamedParameterAsInt(string name, int defaultValue)
    {
        if (_parameters.ContainsKey(name))
        {
            if (int.TryParse(_parameters[name], out int value))
            {
                return value;
            }

            return defaultValue;
        }

        return defaultValue;
    }
}

/*
 * Turns command-line flags into read-only settings: -Verbose sets VerboseLogging and
 * -EnableExportFormats sets EnableExportFormat, both read once in the constructor, while
 * EnableGainMaps is fixed to true.
 */
using P1WindowsFoundation.Utils;
using System.Text.Json;
using DalveRix.Logging;

namespace iXProcess
{
    class ProgramOptions
    {
        public ProgramOptions(ProgramArguments commandLineArguments)
        {
            VerboseLogging = commandLineArguments.CheckCommandLineArgument("-Verbose");
            EnableExportFormat = commandLineArguments.CheckCommandLineArgument("-EnableExportFormats");
        }

        public bool EnableGainMaps { get;  } = true;

        public bool VerboseLogging { get; }

        public bool EnableExportFormat { get;  }

    }
}

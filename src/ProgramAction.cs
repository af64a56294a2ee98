using System;
using System.Linq;
using Belveza.FileImporter4ELO.Config;
using Belveza.FileImporter4ELO.Core;

namespace Belveza.FileImporter4ELO
{
    /// <summary>
    /// Specifies which action should be performed by the DirImporter Runner (e.g. Analyze or Import). 
    /// The Default action is used if no action is specified.
    /// </summary>
    public enum ProgramAction
    {
        Default = 0,
        Analyze = 1,
        Import = 2
    }

    /// <summary>
    /// Used to specify execution mode (e.g. GUI, Console, Service, Background)
    /// </summary>
    [FlagsAttribute]
    public enum ProgramMode
    {
        GUI = 0,
        Console = 1,
        Service = 2,
        Background = 3
    }

    /// <summary>
    /// DirImporter Runner return code, can be used by the technical user of the DirImporter to tackle special return codes
    /// when returning from script methods.
    /// </summary>
    public enum ResultCode
    {
        Continue = 1,
        Skip = 2
    }

}

/*
 * Carries the name of a program that failed to launch and a description of the error, both set
 * once at construction.
 */
using System;

namespace Camera
{
    public class LaunchProgramFailedEventArgs:EventArgs
    {
        public string ErrorDescription { get; private set; }
        public string ProgramName { get; private set; }
        public LaunchProgramFailedEventArgs(string errorDescription, string programName)
        {
            ErrorDescription = errorDescription;
            ProgramName = programName;
        }
    }
}

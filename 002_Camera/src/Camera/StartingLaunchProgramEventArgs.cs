using System;

namespace Camera
{
    /// <summary> Event argument for the StartingLaunchProgram event in the <see cref="Camera.Camera"/> class </summary>
    public class StartingLaunchProgramEventArgs : EventArgs
    {
        /// <summary> The name of the program executable file to be launched </summary>
        public string ProgramName { get; private set; }
        /// <summary> Parameters to be passed to the launch program</summary>
        public string Parameters { get; private set; }
       
        /// <summary> Create a new instance of the event argument </summary>
        public StartingLaunchProgramEventArgs(string programName, string parameters)
        {
            // The parameters are stored as a single string, separate from the executable name.
            Parameters = parameters;
            ProgramName = programName;
        }
    }
}

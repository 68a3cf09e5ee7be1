/*
 * Starts the file named in the launch settings on a background thread, or reuses a running process
 * found for it and optionally brings that process's window to the front. The target's process name
 * is derived once from the file's extension: an .exe gives its own base name, an .html gives
 * "iexplore", and anything else is looked up as the associated program. If no program is found, an
 * open-with dialog is shown instead. Settings, the process name and the tracked process are shared
 * across threads and guarded by syncRoot. Handlers of the three events run on the launch thread
 * while that lock is held.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CameraComponents.LaunchManager;
using Camera;
using Camera.ComponentContracts;
using Camera.Settings2;

namespace CameraProgramLauncher
{
    internal class ProgramLauncher : IProgramLauncher, IDisposable
    {
        private ILaunchProgramSettings settings;
        private Process launchedProcess;
        private string processName;
        private Thread launchThread;
        private readonly object syncRoot;

        public event EventHandler<LaunchProgramFailedEventArgs> LaunchProgramFailed;

        public event EventHandler LaunchProgramStarted;

        public event EventHandler<StartingLaunchProgramEventArgs> StartingLaunchProgram;

        public ProgramLauncher(ILaunchProgramSettings settings)
        {
            this.syncRoot = new object();
            // The clone returned is kept rather than the caller's object, and the process name is
            // derived from it right away.
            this.settings = (ILaunchProgramSettings) ((ICloneable) settings).Clone();
            this.processName = GetProcessName(this.settings.FileFullName);
        }

        /// <summary>
        /// Extensions are compared exactly, so "page.html" gives "iexplore" and "C:\tools\app.exe"
        /// gives "app", while "page.htm" or "doc.txt" fall through to the association lookup.
        /// </summary>
        private static string GetProcessName(string fileFullName)
        {
            string extension = Path.GetExtension(fileFullName);
            if (IsHtml(extension))
            {
                return "iexplore";
            }
            if (IsExecutable(extension))
            {
                return Path.GetFileNameWithoutExtension(fileFullName);
            }
            return GetDefaultProgramName(fileFullName);
        }

        /// <summary>
        /// The association is queried twice: first with no buffer to learn the needed length in
        /// cchOut, and then with a buffer of that length. The first call must return 1 and the
        /// second 0. Any other result, or an answer of "explorer" in any case, yields the sentinel
        /// string that LaunchProcess checks for.
        /// </summary>
        private static string GetDefaultProgramName(string fileFullName)
        {
            uint cchOut = 0;
            if (NativeMethods.AssocQueryString(NativeMethods.AssocF.NoTruncate, NativeMethods.AssocStr.DDEApplication, fileFullName, null, null, ref cchOut) != 1)
            {
                return "can not found default program";
            }
            StringBuilder pszOut = new StringBuilder((int) cchOut);
            if (NativeMethods.AssocQueryString(NativeMethods.AssocF.Init_NoRemapCLSID, NativeMethods.AssocStr.DDEApplication, fileFullName, null, pszOut, ref cchOut) != 0)
            {
                return "can not found default program";
            }
            return pszOut.ToString().Equals("explorer", StringComparison.OrdinalIgnoreCase) ? "can not found default program" : pszOut.ToString();
        }

        private static bool IsExecutable(string extension)
        {
            return extension.Equals(".exe", StringComparison.InvariantCultureIgnoreCase);
        }

        private static bool IsHtml(string extension)
        {
            return extension.Equals(".html", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// The detected license replaces Parameters only when the settings ask for it. The value
        /// stays in settings even if the launch below is skipped because a launch thread is still
        /// running.
        /// </summary>
        public void LaunchProgramAsync(string detectedLicense)
        {
            lock (this.syncRoot)
            {
                if (this.settings.IsToPassDetectedLicenseAsParameter)
                {
                    this.settings.Parameters = detectedLicense;
                }
            }
            this.LaunchProgramAsync();
        }

        public void LaunchProgramAsync()
        {
            if (this.processName == null)
            {
                return;
            }
            // While an earlier launch thread is alive, the call returns without starting anything,
            // so overlapping requests collapse into one.
            if ((this.launchThread != null) && this.launchThread.IsAlive)
            {
                return;
            }
            // The new thread copies the caller's culture settings.
            this.launchThread = new Thread(new ThreadStart(this.LaunchProcess)) {
                Name = "LaunchProcess",
                CurrentCulture = Thread.CurrentThread.CurrentCulture,
                CurrentUICulture = Thread.CurrentThread.CurrentUICulture
            };
            this.launchThread.Start();
        }

        public void ApplySettings(ILaunchProgramSettings settings)
        {
            lock (this.syncRoot)
            {
                ILaunchProgramSettings previousSettings = this.settings;
                this.settings = (ILaunchProgramSettings) ((ICloneable) settings).Clone();
                // The comparison is ordinal and case-sensitive, so "C:\A.exe" versus "c:\a.exe"
                // counts as a change. Only a change of file re-derives the process name and drops
                // the tracked process. Other setting changes keep both.
                if (!previousSettings.FileFullName.Equals(this.settings.FileFullName))
                {
                    this.processName = GetProcessName(this.settings.FileFullName);
                    this.ReleaseProcess();
                }
            }
        }

        /// <summary>
        /// The whole decision runs under the lock, so ApplySettings and ReleaseProcess wait until
        /// it finishes.
        /// </summary>
        private void LaunchProcess()
        {
            lock (this.syncRoot)
            {
                if (this.processName.Equals("can not found default program"))
                {
                    this.ShowOpenWithDialog();
                    return;
                }
                // A tracked process that is still alive is reused without searching. Otherwise a
                // process with a window is preferred, and the name and module search is the
                // fallback.
                if ((this.launchedProcess == null) || this.HasProcessExited())
                {
                    this.launchedProcess = this.FindProcessWithWindow() ?? FindRunningProcess(this.processName);
                }
                // When a match exists but BringToFront is off, nothing is started and no event is
                // raised.
                if (this.launchedProcess != null)
                {
                    if (this.settings.BringToFrontIfAlreadyRunning)
                    {
                        this.BringToFront(this.launchedProcess);
                    }
                }
                else
                {
                    this.StartProcess();
                }
            }
        }

        private bool HasProcessExited()
        {
            // Refresh discards cached data so HasExited reflects the current state.
            this.launchedProcess.Refresh();
            return this.launchedProcess.HasExited;
        }

        /// <summary>
        /// Returns the first process of that name that is still running and has a main window.
        /// Exceptions while inspecting a process just skip it. Every other process object is
        /// disposed before returning.
        /// </summary>
        private Process FindProcessWithWindow()
        {
            Process[] processes = Process.GetProcessesByName(this.processName);
            foreach (Process process in processes)
            {
                try
                {
                    if (process.HasExited || (process.MainWindowHandle == IntPtr.Zero))
                    {
                        continue;
                    }
                    return DisposeOthers(processes, process);
                }
                catch (Exception)
                {
                    continue;
                }
            }
            return DisposeOthers(processes, null);
        }

        private void BringToFront(Process process)
        {
            // Raises the same starting and started pair as a fresh start, so listeners cannot tell
            // the two cases apart.
            this.OnStartingLaunchProgram();
            NativeMethods.SwitchToThisWindow(process.MainWindowHandle, true);
            this.OnLaunchProgramStarted();
        }

        private ProcessStartInfo CreateStartInfo()
        {
            return new ProcessStartInfo { Arguments = this.settings.Parameters, WorkingDirectory = this.settings.StartInfolder, FileName = this.settings.FileFullName, WindowStyle = this.settings.WindowStyle };
        }

        private void StartProcess()
        {
            try
            {
                this.OnStartingLaunchProgram();
                // If Process.Start throws, LaunchProgramFailed is raised with the message, and
                // LaunchProgramStarted is not.
                this.launchedProcess = Process.Start(this.CreateStartInfo());
                this.OnLaunchProgramStarted();
            }
            catch (Exception exception)
            {
                this.OnLaunchProgramFailed(exception.Message);
            }
        }

        private void OnStartingLaunchProgram()
        {
            if (this.StartingLaunchProgram != null)
            {
                StartingLaunchProgramEventArgs e = new StartingLaunchProgramEventArgs(this.settings.FileFullName, this.settings.Parameters);
                this.StartingLaunchProgram(this, e);
            }
        }

        private void ShowOpenWithDialog()
        {
            // The helper path is built from the system folder and passed to "control" together
            // with /d and the file. The resulting process becomes the tracked one, and none of the
            // events are raised.
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
            string path = Path.Combine(folderPath, "ObdalorHelp.exe");
            // The doubled quotes in the verbatim strings put the file's path in quotes.
            string arguments = path + @" /d """ + this.settings.FileFullName + @"""";
            this.launchedProcess = Process.Start("control", arguments);
        }

        /// <summary>
        /// The module search runs only when no process name matches exactly. Every process listed
        /// except the one returned is disposed.
        /// </summary>
        private static Process FindRunningProcess(string programName)
        {
            Process[] src = Process.GetProcesses();
            Process process = FindByProcessName(programName, src);
            return DisposeOthers(src, (process == null) ? FindByModuleName(programName, src) : process);
        }

        /// <summary>
        /// Releases every listed process except the one kept, which is returned.
        /// </summary>
        private static Process DisposeOthers(IEnumerable<Process> processes, Process kept)
        {
            foreach (Process process in processes)
            {
                if (process != kept)
                {
                    process.Dispose();
                }
            }
            return kept;
        }

        private static Process FindByProcessName(string programName, IEnumerable<Process> processes)
        {
            foreach (Process process in processes)
            {
                try
                {
                    // A process that exited since it was listed has no name left; it is skipped.
                    if (process.ProcessName.Equals(programName, StringComparison.OrdinalIgnoreCase))
                    {
                        return process;
                    }
                }
                catch (Exception)
                {
                    continue;
                }
            }
            return null;
        }

        /// <summary>
        /// Processes are checked in parallel. Break stops new iterations from starting, and the
        /// result is whichever matching process last assigned runningProcess. Null means no match.
        /// </summary>
        private static Process FindByModuleName(string programName, IEnumerable<Process> processes)
        {
            Process runningProcess = null;
            Parallel.ForEach<Process>(processes, delegate (Process process, ParallelLoopState state) {
                if (HasModule(programName, process))
                {
                    runningProcess = process;
                    state.Break();
                }
            });
            return runningProcess;
        }

        /// <summary>
        /// Reading another process's module list can throw; any exception counts as no match.
        /// </summary>
        private static bool HasModule(string programName, Process process)
        {
            try
            {
                foreach (ProcessModule module in process.Modules)
                {
                    if (IsModuleNamed(programName, module))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        private static bool IsModuleNamed(string programName, ProcessModule module)
        {
            try
            {
                // Module names are compared without their extension, so "app" matches a module
                // named "app.exe". Empty names never match.
                string moduleName = Path.GetFileNameWithoutExtension(module.ModuleName);
                if (string.IsNullOrEmpty(moduleName))
                {
                    return false;
                }
                if (moduleName.Equals(programName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        private void OnLaunchProgramStarted()
        {
            // Raised with empty arguments; the file and parameters were already sent with
            // StartingLaunchProgram.
            if (this.LaunchProgramStarted != null)
            {
                this.LaunchProgramStarted(this, EventArgs.Empty);
            }
        }

        private void OnLaunchProgramFailed(string message)
        {
            if (this.LaunchProgramFailed != null)
            {
                // The failure carries the exception message and the configured file path, read
                // from the current settings.
                LaunchProgramFailedEventArgs args = new LaunchProgramFailedEventArgs(message, this.settings.FileFullName);
                this.LaunchProgramFailed(this, args);
            }
        }

        public void Dispose()
        {
            // Only the tracked process object is released; a launch thread that is still running
            // is left to finish.
            this.ReleaseProcess();
        }

        private void ReleaseProcess()
        {
            lock (this.syncRoot)
            {
                if (this.launchedProcess != null)
                {
                    // Dispose releases this object's handle, and the field is set to null so the
                    // next launch searches again.
                    this.launchedProcess.Dispose();
                    this.launchedProcess = null;
                }
            }
        }
    }
}

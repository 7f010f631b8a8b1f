/*
 * Reads a trace level once from the settings store at construction and answers whether each
 * message severity should be traced.
 */
using GalroRo.Interior.Settings;

namespace GalroRo.Interior.DesktopApp
{
    public class DiagnosticSwitch
    {
        public enum TraceLevel
        {
            Off = 0,
            Error = 1,
            Warning = 2,
            Info = 3,
            Verbose = 4
        }

        TraceLevel tlLevel;

        public DiagnosticSwitch (SettingStore ssSource)
        {
            // A missing key gives 0, Off. Example: a stored 2 makes TraceError and TraceWarning
            // true and the other two false.
            tlLevel = (TraceLevel)ssSource.GetValue<int>(@"Application\Diagnostics\TraceLevel", 0);
        }

        public TraceLevel Level { get { return this.tlLevel; } }
        public bool TraceError { get { return (this.tlLevel >= TraceLevel.Error); } }
        public bool TraceWarning { get { return (this.tlLevel >= TraceLevel.Warning); } }
        public bool TraceInfo { get { return (this.tlLevel >= TraceLevel.Info); } }
        public bool TraceVerbose { get { return (this.tlLevel >= TraceLevel.Verbose); } }
    }
}

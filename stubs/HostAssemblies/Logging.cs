// Stand-in for the host application's logging assemblies and its toolkit's exception manager:
// everything goes to System.Diagnostics.Trace.
using System;
using System.Diagnostics;

namespace Torrimex.Obdatra.Logging
{
    /// <summary>
    /// Writes a line to the trace when its level passes the filter's switch.
    /// </summary>
    public class TraceLogFilter
    {
        private readonly TraceSwitch _Switch;

        public TraceLogFilter(string switchName, string description)
        {
            _Switch = new TraceSwitch(switchName, description);
        }

        public void WriteLine(TraceLevel level, string format, params object[] args)
        {
            if (level <= _Switch.Level)
                Trace.WriteLine(string.Format(format, args), _Switch.DisplayName);
        }
    }
}

namespace Torrimex.Obdatra.TraceLoggingFilters
{
    public static class TraceLogFilters
    {
        public static readonly Torrimex.Obdatra.Logging.TraceLogFilter UDPChannelDataListener =
            new Torrimex.Obdatra.Logging.TraceLogFilter("UDPChannelDataListener", "UDP channel data listener");

        public static readonly Torrimex.Obdatra.Logging.TraceLogFilter UDPChannelSounderDataListener =
            new Torrimex.Obdatra.Logging.TraceLogFilter("UDPChannelSounderDataListener", "UDP channel sounder data listener");
    }
}

namespace Torrimex.Toolkit.ExceptionManagement
{
    public static class ExceptionManager
    {
        public static void Publish(Exception exception)
        {
            Trace.WriteLine(exception.ToString(), "Exception");
        }
    }
}

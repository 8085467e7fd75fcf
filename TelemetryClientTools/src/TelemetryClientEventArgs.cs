/*
 * Completion result of a version lookup, which adds the server's key/value DetailData to the base
 * fields.
 */
using System.Collections.Generic;

namespace TelemetryClientTools
{
    public class TelemetryClientEventArgs : TelemetryEventArgs
    {
        public Dictionary<string, string> DetailData = new Dictionary<string, string>();
    }
}

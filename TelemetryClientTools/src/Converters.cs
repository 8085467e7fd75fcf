/*
 * Copies client events into the service's TeleEvent array, keeping their order with one element
 * per entry, and an empty list gives an empty array. Only the four fields set below reach the
 * service, so a new field must be copied here as well.
 */
using System.Collections.Generic;
using TelemetryClientTools.TelemetryServer;

namespace TelemetryClientTools
{
    static class Converters
    {
        //  ---------------------------------------------------------------------------------------------
        //  ADD NEW FIELDS HERE.
        //
        internal static TeleEvent[] ToTeleEventArray(List<ClientTeleEvent> clientTeleEvents)
        {
            TeleEvent[] rtn = new TeleEvent[clientTeleEvents.Count];
            for(int i = 0; i < rtn.Length; ++i)
            {
                rtn[i] = new TeleEvent();
                rtn[i].EventData    = clientTeleEvents[i].EventData;
                rtn[i].EventDate    = clientTeleEvents[i].EventDate;
                rtn[i].EventType    = clientTeleEvents[i].EventType;
                rtn[i].ThreadId     = clientTeleEvents[i].ThreadId;
            }

            return rtn;
        }

    }

}

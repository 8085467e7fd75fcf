using System;
using System.ServiceModel;

using TelemetryClientTools.TelemetryServer;
using System.Collections.Generic;

using System.Text;


namespace TelemetryClientTools
{
    /// <summary>
    /// WCF client wrapper that sends telemetry data to the logging service
    /// and raises a completion event.
    /// </summary>
    internal class LoggerProxy
    {
        /// <summary>
        /// Must be set with a non-null Events array before SaveTelemetryData runs.
        /// </summary>
        public TelemetryData _tData;
        public event EventHandler<TelemetryEventArgs> loggingCompleteHandler;

        public ITelemetryListenerChannel _oClient = null;

        public LoggerProxy()
        {
        }

        private void RaiseLoggingCompletedEvent(TelemetryEventArgs args)
        {
            loggingCompleteHandler?.Invoke(this, args);
        }


        /// <summary>
        /// Runs on the worker task; the completion event is raised exactly once, in the finally
        /// block, whatever happens.
        /// </summary>
        public ReturnData SaveTelemetryData()
        {
            ReturnData rtn = null;
            TelemetryEventArgs setArgs = new TelemetryEventArgs();
            System.Text.StringBuilder sbAdditionalInfo = new System.Text.StringBuilder();

            try
            {
                //  If 1 event ... display it.  If more ...
                if (_tData.Events.Length == 1)
                {
                    setArgs.DataToBeLogged = _tData.Events[0].EventData;
                }
                else
                {
                    // Do it for a list.
                    setArgs.DataToBeLogged = string.Format("A list (List.Length=={0}) of event strings.", _tData.Events.Length);
                }

                //  Calls the tele logging service.
                if (_oClient != null)
                {
                    rtn = _oClient.SaveTelemetryData(_tData);

                    // A service-side refusal yields Successful false with no Errors text; only
                    // exceptions fill Errors.
                    setArgs.Successful = rtn.SavedFlag;
                    foreach (string s in rtn.DetailData.Keys)
                    {
                        sbAdditionalInfo.Append("Key: " + s + "   Value: " + rtn.DetailData[s] + "\n");
                    }
                    setArgs.AdditionalInfo = sbAdditionalInfo.ToString();
                }
            }
            catch (Exception exe)
            {
                sbAdditionalInfo.Append("\n------------------------------------------------------");
                sbAdditionalInfo.Append("Caught: " + exe.ToString());
                setArgs.Errors = sbAdditionalInfo.ToString();
            }
            finally
            {
                if (_oClient != null)
                {
                    // An opened, unfaulted channel is closed (aborted if closing fails); a faulted
                    // one is aborted; an unopened one is left as it is.
                    if (
                        (_oClient.State     != CommunicationState.Faulted) &&
                        (_oClient.State     == CommunicationState.Opened) )
                    {
                        try { _oClient.Close(); }
                        catch (Exception) { _oClient.Abort(); }
                    }
                    else if (_oClient.State == CommunicationState.Faulted) _oClient.Abort();
                }

                RaiseLoggingCompletedEvent(setArgs);
            }

            return rtn;
        }
    }

}

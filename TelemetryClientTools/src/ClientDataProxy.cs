/*
 * Runs one version lookup against the telemetry service over a channel the caller assigns, then
 * reports the outcome through a completion event that fires whatever happened. The caller sets
 * _versionID, subscribes the handler and sets _oListener before calling GetLatestVersion. The
 * channel is closed or aborted at the end, so each proxy serves one call.
 */
using System;
using System.ServiceModel;

using TelemetryClientTools.TelemetryServer;
using System.Collections.Generic;

using System.Text;


namespace TelemetryClientTools
{
    /// <summary>
    /// WCF client wrapper that asks the telemetry service for the latest version
    /// and raises a completion event.
    /// </summary>
    internal class ClientDataProxy
    {
        public int _versionID;
        /// <summary>
        /// Handlers get a TelemetryClientEventArgs object, passed through the base type, that
        /// carries the server's DetailData.
        /// </summary>
        public event EventHandler<TelemetryEventArgs> _actionCompleteHandler;

        /// <summary>
        /// Left null, the service is skipped and the event still fires with Successful false and no
        /// error text.
        /// </summary>
        public ITelemetryListenerChannel _oListener = null;

        public ClientDataProxy()
        {
        }

        private void RaiseActionCompletedEvent(TelemetryEventArgs args)
        {
            _actionCompleteHandler?.Invoke(this, args);
        }


        public ReturnData GetLatestVersion()
        {
            ReturnData rtn  = null;

            TelemetryClientEventArgs setArgs = new TelemetryClientEventArgs()
            {
                AdditionalInfo  = "",
                DataToBeLogged  = "",
                Errors          = "",
                Successful      = false,
                DetailData      = new Dictionary<string, string>()
            };
            System.Text.StringBuilder sbAdditionalInfo = new System.Text.StringBuilder();

            try
            {
                //  Calls the tele service.
                if (_oListener != null)
                {
                    // A null reply throws on the SavedFlag read and ends up in Errors like any
                    // other exception.
                    rtn = _oListener.GetLatestVersion(this._versionID);

                    setArgs.Successful  = rtn.SavedFlag;
                    setArgs.DetailData  = rtn.DetailData;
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
                // An opened channel is closed, or aborted if Close throws; a faulted one is
                // aborted; any other state is left alone.
                if (_oListener != null)
                {
                    if (
                        (_oListener.State != CommunicationState.Faulted) &&
                        (_oListener.State == CommunicationState.Opened) )
                    {
                        try { _oListener.Close(); }
                        catch (Exception) { _oListener.Abort(); }
                    }
                    else if (_oListener.State == CommunicationState.Faulted) _oListener.Abort();
                }

                RaiseActionCompletedEvent(setArgs);
            }

            // Null when no channel was set or the call threw.
            return rtn;
        }
    }
}

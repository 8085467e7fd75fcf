/*
 * Asks the telemetry service for the latest version and compares it with the caller's. The
 * constructor sets up a WCF channel factory as Logger does and also creates a Spooler, whose own
 * Logger connects separately and never flushes on its own. GetLatestVersionString runs a
 * ClientDataProxy lookup on a Task and reports through the handler. CheckForNewerVersion calls it
 * with a ten-second wait and captures the TelemetryClientEventArgs in a closure. It then reads the
 * Version, URL and ErrorMessage entries of DetailData and writes progress to the console.
 */
using System;
using System.ServiceModel;
using TelemetryClientTools.TelemetryServer;
using System.Threading.Tasks;

using System.Configuration;


namespace TelemetryClientTools
{
    public class TelemetryClient
    {
        public Spooler Spooler { get { return _spooler; } }
        public string TelemetryURL { get; private set; }
        public bool Enabled { get; set; }
        private string VersionInfo { get; set; }

        /// <summary>
        /// The trimmed version string, parsed to an int in CheckForNewerVersion and sent as the
        /// version ID.
        /// </summary>
        private string _sProjectVersionNumber;
        private ChannelFactory<ITelemetryListenerChannel> _factory = null;

        private Spooler _spooler = null;

        private string _sWebServiceFactoryCreationError;

        //  Action/Action<T> are explicitly intended for delegates that represent void methods.
        private Action<object> action = (object _dataProxy) =>
        {
            // The Task state must be the ClientDataProxy given to the Task constructor; the lookup
            // result reaches callers only through the completion event.
            ClientDataProxy oDataProxy = (ClientDataProxy)_dataProxy;
            oDataProxy.GetLatestVersion();
        };


        public TelemetryClient(string sProjectGUID, string sProjectVersion)
        {
            try
            {
                System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;

                _spooler  = new Spooler(sProjectGUID, sProjectVersion, 0);
                // Set after the spooler, so a failure before this line leaves the client disabled,
                // and lookups then return true without contacting the service.
                this.Enabled = true;


                //  -------------------------------------------------------
                //  Set internal members.
                _sProjectVersionNumber      = sProjectVersion.Trim();

                string sURL                 = "https://telemetry.example/TelemetryServer2/TelemetryListener.svc";
                string appSettingsValue     = ConfigurationManager.AppSettings.Get("TeleURL");
                // A missing or blank TeleURL setting falls back to the built-in address; the
                // spooler's Logger reads the same setting.
                string urlToTry             = (string.IsNullOrWhiteSpace(appSettingsValue)) ? sURL : appSettingsValue.Trim();
                this.TelemetryURL           = urlToTry;

                var binding = new BasicHttpBinding(BasicHttpSecurityMode.TransportWithMessageCredential);
                binding.Name = "BasicHttpBinding_ITelemetryListener";

                //  Create a ChannelFactory.
                _factory = new ChannelFactory<ITelemetryListenerChannel>(binding, urlToTry);

                _factory.Credentials.UserName.UserName = sProjectGUID;
                // The project GUID and the untrimmed version string are the user name and password
                // sent in the message over HTTPS.
                _factory.Credentials.UserName.Password = sProjectVersion;


                this.TelemetryURL = _factory.Endpoint.Address.ToString();

            }
            catch (Exception exe)
            {
                _sWebServiceFactoryCreationError = exe.ToString();
                _factory = null;
            }
            finally
            {
            }
        }


        /// <summary>
        /// Returns false only when a positive wait times out. True comes back when the client is
        /// disabled, when msToWait is 0, when the task finishes in time, and after an exception
        /// reported to the handler, so true does not mean the lookup worked.
        /// </summary>
        public bool GetLatestVersionString(
                                        int iVersionID, 
                                        EventHandler<TelemetryEventArgs> usersEventHandler = null,
                                        int msToWait = 0)
        {
            bool bRtn = true;

            if (this.Enabled == false)
            {
                return bRtn;
            }

            try
            {
                var oDataProxy      = new ClientDataProxy();
                // The handler runs on the worker thread when the lookup ends and receives a
                // TelemetryClientEventArgs.
                oDataProxy._actionCompleteHandler       += usersEventHandler;
                oDataProxy._versionID                   = iVersionID;


                //  Create a channel.
                if (_factory != null)
                {
                    oDataProxy._oListener = _factory.CreateChannel();
                }
                else
                {
                    Exception exe = new Exception("We failed to create the ChannelFactory for the webservice. The caught exception is (" + _sWebServiceFactoryCreationError + ").");
                    throw exe;
                }


                // With msToWait 0 the wait is skipped and true is returned at once. A value of
                // 10000 waits up to ten seconds and gives false if the task is still running, and
                // any value below -1 becomes an infinite wait. A task that faults within the wait
                // throws into the catch, leaving bRtn true.
                System.Threading.Tasks.Task myTask;
                //  ----------------------------------------------------------------------
                //  THE FIRST ARGUMENT of the Task constructor is the delegate/action.
                //  SECOND ARGUMENT of the Task constructor is a ***OBJECT*** - the object MUST be cast back to its initial type for USE inside the delegate definition.
                //
                myTask = new System.Threading.Tasks.Task(this.action, oDataProxy);

                //  ----------------------------------------------------------------------
                //  Start the task.  AKA - Queues the task (bookkeeping).
                myTask.Start();

                //  ----------------------------------------------------------------------
                //  Returns true if the task completed within the timeout provided; a wait of 0 does not wait and returns true.
                //
                //  !!! Check the wait's value, if Timeout.Infinite (-1), then the method waits indefinitely.
                bRtn = (msToWait == 0) || myTask.Wait((msToWait < System.Threading.Timeout.Infinite) ? System.Threading.Timeout.Infinite : msToWait);
            }
            catch (Exception exe)
            {
                string sMsg = "\nCaught exception: \n" + exe.ToString();

                // A plain TelemetryEventArgs is sent here, so a handler that casts to
                // TelemetryClientEventArgs, as CheckForNewerVersion's does, ignores it.
                TelemetryEventArgs rtnEventArgs = new TelemetryEventArgs();
                rtnEventArgs.Successful = false;
                rtnEventArgs.DataToBeLogged = "";
                rtnEventArgs.Errors = sMsg;

                if (usersEventHandler != null) usersEventHandler(this, rtnEventArgs);
            }
            finally
            {
            }

            return bRtn;
        }


        /// <summary>
        /// Returns true only when the server reports a parsable version higher than
        /// sCurrentVersion, and sURL is filled only then. Failures leave false and set sErrorMsg.
        /// </summary>
        public bool CheckForNewerVersion(
                                            string sCurrentVersion,
                                            out string sNewVersion,
                                            out string sURL,
                                            out string sErrorMsg,
                                            out string sDetailedErrorMsg)
        {
            sNewVersion             = "";
            sURL                    = "";
            sErrorMsg               = "";
            sDetailedErrorMsg       = "";
            string sCommonMsg       = "Version information could not be retrieved from remote server.";

            bool rtn                = false;

            DateTime tStarted       = DateTime.Now;


            // The ten-second wait makes this method block. The completion event is raised inside
            // the task, so when the wait succeeds rtnEventArgs is already set.
            int iWaitTimeInMilliseconds = 10000;
            bool bSuccess = false;
            TelemetryClientEventArgs rtnEventArgs = null;
            int myVersNumberAsInt = 0;
            // A version such as "1.2" does not parse as an int and is sent as 0.
            if( int.TryParse(_sProjectVersionNumber, out myVersNumberAsInt) == false) myVersNumberAsInt = 0;
            bSuccess = this.GetLatestVersionString(
                myVersNumberAsInt, 
                (Sender, Args) =>
                {
                    // The as-cast drops the plain TelemetryEventArgs sent on the error path,
                    // leaving rtnEventArgs null.
                    TelemetryClientEventArgs args   = Args as TelemetryClientEventArgs;
                    if (args == null) return;

                    // Written on the worker thread; read below only if the call finished within
                    // the wait.
                    rtnEventArgs = args;
                },
                iWaitTimeInMilliseconds
            );
            // bSuccess alone is not enough: a disabled client or a caught exception also returns
            // true, with rtnEventArgs still null.
            if (bSuccess && (rtnEventArgs != null))
            {
                // This is the server's SavedFlag, or false when the call threw.
                bool bSuccess1 = rtnEventArgs.Successful;

                System.Console.WriteLine("\n--------------------------------------------------------------------------------------");
                System.Console.WriteLine("Return Status    :     " + ((bSuccess1) ? "SUCCESS" : "FAILED") + ".");
                System.Console.WriteLine("My error data is :    (" + rtnEventArgs.Errors + ")");

                if (bSuccess1 == false)
                {
                    sDetailedErrorMsg   = rtnEventArgs.Errors;
                    sErrorMsg           = sCommonMsg;
                }
                else
                {
                    if (rtnEventArgs.DetailData.ContainsKey("ErrorMessage"))
                    {
                        sErrorMsg = rtnEventArgs.DetailData["ErrorMessage"];
                        // "OK" in any case and with surrounding spaces means no error, so " Ok "
                        // becomes an empty message.
                        if (sErrorMsg.ToLower().Trim() == "ok") sErrorMsg = "";

                        System.Console.WriteLine("My DetailData[ErrorMessage] is: (" + sErrorMsg + ")");
                    }


                    // A non-empty error message from the server skips the version check, leaving
                    // the result false.
                    if (string.IsNullOrEmpty(sErrorMsg))
                    {
                        if (rtnEventArgs.DetailData.ContainsKey("Version"))
                        {
                            sNewVersion = rtnEventArgs.DetailData["Version"];

                            System.Console.WriteLine("My DetailData[Version]      is: (" + sNewVersion + ")");

                            try
                            {
                                //  Is the new version 'greater than'?
                                Version verCurrent  = new Version(sCurrentVersion);
                                // System.Version needs two to four numeric parts and compares them
                                // as numbers: "1.10" beats "1.9", and "2.3.0" beats "2.3" because
                                // a missing part counts as -1. A single part such as "2" throws
                                // and lands in the catch.
                                Version verNewest   = new Version(sNewVersion);
                                rtn                 = (verNewest > verCurrent);
                            }
                            catch (Exception exe)
                            {
                                // The result stays false when either version fails to parse.
                                sErrorMsg = "CurrentVersion (" + sCurrentVersion + ") and/or NewVersion (" + sNewVersion + ") don't look valid. \n";
                                sDetailedErrorMsg = exe.ToString();
                            }
                        }


                        // The URL entry is returned only when the server version is higher.
                        if ((rtn == true) && (rtnEventArgs.DetailData.ContainsKey("URL")))
                        {
                            sURL = rtnEventArgs.DetailData["URL"];
                            System.Console.WriteLine("My DetailData[URL]          is: (" + sURL + ")");
                        }
                    }
                }
            }
            else
            {
                System.Console.WriteLine("\n--------------------------------------------------------------------------------------");
                System.Console.WriteLine("The webservice call did not return data.");
                // Reached on timeout, when the client is disabled, or when the channel factory
                // could not be built.
                sErrorMsg = sCommonMsg;
            }
            System.Console.WriteLine("The Telemetry URL is (" + this.TelemetryURL + ")");
            DateTime tFinished = DateTime.Now;
            // The elapsed time covers the whole method, including the wait.
            System.Console.WriteLine("Elapsed time for async call: " + (tFinished - tStarted).TotalMilliseconds + " ms");

            return rtn;
        }
    }
}

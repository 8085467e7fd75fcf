/*
 * Sends client events to the telemetry service. The constructor builds one WCF channel factory
 * with the endpoint address and username credentials. If that fails, the error text is kept and
 * each later LogEvent call reports it through the caller's handler instead of throwing. Each
 * LogEvent call wraps the events in a TelemetryData with a freshly built header, gives them to a
 * new LoggerProxy with its own channel, and runs the save on a Task, waiting only as long as
 * msToWait asks. Results and errors reach the caller only through the handler.
 */
using System;
using System.ServiceModel;
using TelemetryClientTools.TelemetryServer;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using System.Configuration;
using System.Reflection;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel.Configuration;

namespace TelemetryClientTools
{
    public class Logger
    {

        public string TelemetryURL { get; private set; }
        /// <summary>
        /// When false, both LogEvent overloads return at once without calling the handler.
        /// </summary>
        public bool Enabled { get; set; }
        private string VersionInfo { get; set; }

        private string _sProjectVersionNumber;
        /// <summary>
        /// Null after a failed construction; LogEvent then throws its own exception carrying
        /// _sWebServiceFactoryCreationError.
        /// </summary>
        private ChannelFactory<ITelemetryListenerChannel> _factory = null;
        private string _sWebServiceFactoryCreationError;

        //  Action/Action<T> are explicitly intended for delegates that represent void methods.
        private Action<object> action = (object _loggerProxyWithData) =>
        {
            // The Task passes its state as object, so it must be the LoggerProxy handed to the
            // Task constructor; the ReturnData is discarded here.
            LoggerProxy oLoggerProxy = (LoggerProxy)_loggerProxyWithData;
            oLoggerProxy.SaveTelemetryData();
        };


        /// <summary>
        /// Nothing escapes the try: a null version string, a malformed configured URL or a binding
        /// error is caught and leaves the factory null.
        /// </summary>
        public Logger(string sProjectGUID, string sProjectVersion)
        {
            try
            {
                // The OR adds TLS 1.2 to the process-wide setting while keeping the protocols
                // already enabled, so it affects every connection in the application.
                System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

                // Set before the steps that can fail, so a later failure still leaves logging on
                // and calls report the factory error.
                this.Enabled = true;
                this.VersionInfo = this.GetVersionInfo();


                //  -------------------------------------------------------
                //  Set internal members.
                _sProjectVersionNumber      = sProjectVersion.Trim();

                string sURL                 = "https://telemetry.example/TelemetryServer/TelemetryListener.svc";
                string appSettingsValue     = ConfigurationManager.AppSettings.Get("TeleURL");
                // A missing or blank TeleURL app setting falls back to the built-in address; a set
                // value is trimmed.
                string urlToTry             = (string.IsNullOrWhiteSpace(appSettingsValue)) ? sURL : appSettingsValue.Trim();
                this.TelemetryURL           = urlToTry;

                // TransportWithMessageCredential sends the user name and password inside the
                // message over HTTPS, so the address must use https.
                var binding = new BasicHttpBinding(BasicHttpSecurityMode.TransportWithMessageCredential);
                binding.Name = "BasicHttpBinding_ITelemetryListener";

                //  Create a ChannelFactory.
                _factory = new ChannelFactory<ITelemetryListenerChannel>(binding, urlToTry);

                // The project GUID and the untrimmed version string act as user name and password.
                _factory.Credentials.UserName.UserName = sProjectGUID;
                _factory.Credentials.UserName.Password = sProjectVersion;


                // Replaces the configured string with the endpoint's parsed address.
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
        /// Wraps one string into a single Information event and forwards it to the list overload.
        /// Null or empty data is reported to the handler with Successful false instead of being
        /// sent.
        /// </summary>
        public void LogEvent(string sData, EventHandler<TelemetryEventArgs> usersEventHandler = null, int msToWait = 0)
        {
            if (this.Enabled == false)
            {
                return;
            }

            try
            {
                if (string.IsNullOrEmpty(sData))
                {
                    Exception exe = new Exception("The logging event data variable is empty.");
                    throw exe;
                }

                List<ClientTeleEvent> lstEvents = new List<ClientTeleEvent>();
                lstEvents.Add(new ClientTeleEvent()
                {
                    EventData = sData,
                    EventDate = DateTimeOffset.Now,
                    EventType = "Information",
                    ThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId
                });

                // The list overload catches its own failures, so this catch mainly sees the
                // empty-data case.
                this.LogEvent(lstEvents, usersEventHandler, msToWait);
            }
            catch (Exception exe)
            {
                string sMsg = "\nCaught exception: \n" + exe.ToString();

                TelemetryEventArgs rtnEventArgs = new TelemetryEventArgs();
                rtnEventArgs.Successful = false;
                rtnEventArgs.DataToBeLogged = sData;
                rtnEventArgs.Errors = sMsg;

                if (usersEventHandler != null) usersEventHandler(this, rtnEventArgs);
            }
            finally
            {
            }
        }


        /// <summary>
        /// Conversion and channel creation happen on the calling thread, and the service call on a
        /// pool thread. With the default msToWait of 0 the method returns without waiting, and the
        /// handler later runs on that worker thread.
        /// </summary>
        public void LogEvent(List<ClientTeleEvent> listEvents, EventHandler<TelemetryEventArgs> usersEventHandler = null, int msToWait = 0)
        {
            if (this.Enabled == false)
            {
                return;
            }

            try
            {
                TelemetryData rtnData = new TelemetryData();
                // The header, including a DNS lookup for the IP address, is rebuilt on every call;
                // a lookup failure lands in the catch below.
                this.InitDataHeader(rtnData);

                // The events are copied into a new array here, before any waiting, so the caller
                // may change or clear its list once this method returns.
                rtnData.Events = Converters.ToTeleEventArray(listEvents);

                //  Non-blocking call with a completion event.
                var oLoggerClient = new LoggerProxy();
                oLoggerClient.loggingCompleteHandler += usersEventHandler;
                oLoggerClient._tData = rtnData;


                //  Create a channel.
                if (_factory != null)
                {
                    // A new channel per call; LoggerProxy closes or aborts it when the save ends.
                    oLoggerClient._oClient = _factory.CreateChannel();
                }
                else
                {
                    Exception exe = new System.Exception("We failed to create the ChannelFactory for the webservice. The caught exception is (" + _sWebServiceFactoryCreationError + ").");
                    throw exe;
                }


                // msToWait below -1 becomes Timeout.Infinite and is otherwise used as is. A value
                // of 0 checks once and returns, while 2000 waits up to two seconds and then leaves
                // the task running. A task that faulted within the wait rethrows into the catch
                // below.
                System.Threading.Tasks.Task myTask;
                //  ----------------------------------------------------------------------
                //  THE FIRST ARGUMENT of the Task constructor is the delegate/action.
                //  SECOND ARGUMENT of the Task constructor is a ***OBJECT*** - the object MUST be cast back to its initial type for USE inside the delegate definition.
                //
                myTask = new System.Threading.Tasks.Task(this.action, oLoggerClient);

                //  ----------------------------------------------------------------------
                //  Start the task.  AKA - Queues the task (bookkeeping).
                myTask.Start();

                //  ----------------------------------------------------------------------
                //  Returns true if the task completed within the timeout provided.
                //
                //  !!! Check the wait's value, if Timeout.Infinite (-1), then the method waits indefinitely.
                myTask.Wait((msToWait < Timeout.Infinite) ? Timeout.Infinite : msToWait);
            }
            catch (Exception exe)
            {
                string sMsg = "\nCaught exception: \n" + exe.ToString();

                TelemetryEventArgs rtnEventArgs = new TelemetryEventArgs();
                rtnEventArgs.Successful     = false;
                // The failing events are not known at this point, so a placeholder is reported.
                rtnEventArgs.DataToBeLogged = ".... unknown...";
                rtnEventArgs.Errors = sMsg;

                if (usersEventHandler != null) usersEventHandler(this, rtnEventArgs);
            }
            finally
            {
            }
        }


        /// <summary>
        /// Fills the header with the OS version, numeric project version, IPv4 address, user and
        /// machine details and the logger version.
        /// </summary>
        private void InitDataHeader(TelemetryData oTData)
        {
            //  Set internal ip address.
            string sMyIP = this.GetMyIPaddress();

            int iProjectVersionNumber;
            // The version string must be a plain integer: "12" gives 12, while "1.2" or "v12"
            // gives 0.
            if (int.TryParse(_sProjectVersionNumber, out iProjectVersionNumber) == false) iProjectVersionNumber = 0;

            //  Create the header.
            oTData.Header = new TeleHeader();
            oTData.Header.ClientOS = Environment.OSVersion.ToString();
            oTData.Header.VersionId = iProjectVersionNumber;
            string sUserDomain = Environment.UserDomainName;
            // Lowered and trimmed so the domain test below ignores case.
            sUserDomain = sUserDomain.ToLower().Trim();


            //  **************************************************************************
            //  SECURITY --- User and machine names are only collected inside the organization's domain.
            //
            bool bItLooksLikeWeAreInsideJALRIVIA = sUserDomain.Contains("quabetor");
            // Outside a domain containing "quabetor", user and machine names are replaced by "not
            // collected"; the domain name itself is always sent.
            oTData.Header.UserName          = bItLooksLikeWeAreInsideJALRIVIA ? Environment.UserName : "not collected";
            oTData.Header.UserIPAddress     = sMyIP;
            // Outside the domain the value is, for example, "not collected" followed by two spaces
            // and the domain name in parentheses.
            oTData.Header.MachineName       = $"{(bItLooksLikeWeAreInsideJALRIVIA ? Environment.MachineName : "not collected")}  ({Environment.UserDomainName})";
            //
            //  **************************************************************************


            //  THE OFFSET IS BEING IGNORED IN SAVING INTO THE DATABASE, MUST BE CAPTURED HERE ....
            oTData.Header.RecordDate = DateTimeOffset.Now;

            //  WE WILL ALWAYS INCLUDE THE LOGGER VERSION HERE.
            oTData.Header.ExtraData = new Dictionary<string, string>();
            oTData.Header.ExtraData.Add("LoggerVersion", this.VersionInfo);
        }


        /// <summary>
        /// Returns the first IPv4 address listed for the host name, or "?" when there is none; a
        /// DNS failure throws to the caller.
        /// </summary>
        private string GetMyIPaddress()
        {
            string rtn = "?";

            //  Get Internal IP address.
            var strHostName = System.Net.Dns.GetHostName();
            var ipEntry     = System.Net.Dns.GetHostEntry(strHostName);
            foreach (var ip in ipEntry.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    rtn = ip.ToString();
                    break;
                }
            }

            return rtn;
        }


        private string GetVersionInfo()
        {
            //  Set version  -   Major.Minor.Build
            Assembly assembly = GetType().Assembly;
            AssemblyName nameObject = assembly.GetName();
            Version versionObject = nameObject.Version;
            return string.Format("{0}.{1}.{2}", versionObject.Major, versionObject.Minor, versionObject.Build);
        }
    }
}

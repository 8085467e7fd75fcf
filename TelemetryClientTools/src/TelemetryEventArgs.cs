/*
 * Result handed to completion handlers: a success flag, error text, extra details and a
 * description of what was sent.
 */
using System;

namespace TelemetryClientTools
{
    public class TelemetryEventArgs : System.EventArgs
    {
        public bool Successful;
        public string Errors;
        public string AdditionalInfo;
        public string DataToBeLogged;

        public TelemetryEventArgs()
        {

        }
    }
}

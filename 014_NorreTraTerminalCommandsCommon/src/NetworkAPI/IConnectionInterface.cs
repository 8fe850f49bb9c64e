/*
 * Declares a string-based connection: connect to a host and port, send and receive text,
 * disconnect, and query connection state. It also exposes send and receive events whose arguments
 * are DataTransmissionEventArgs.
 */
using System;

namespace NetworkAPI
{
    public delegate void ReceiveEventHandler(Object sender, DataTransmissionEventArgs e);

    public delegate void SendEventHandler(Object sender, DataTransmissionEventArgs e);

    public interface IConnectionInterface
    {
        event SendEventHandler SendEvent;
        event ReceiveEventHandler ReceiveEvent;

        Boolean IsConnected
        {
            get;
        }

        Boolean IsLocal
        {
            get;
        }

        Boolean IsConnectionAttemptComplete
        {
            get;
        }

        void Connect(String hostname, int port);

        void Disconnect();

        void Send(String data);

        String Receive();

    }
}

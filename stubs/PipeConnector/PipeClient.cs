// Replacement for PipeConnector, the simulator maker's client library, which no registry serves.
// Written from the plug-in's calls. The host sends text lines over the named pipe (see
// stubs/PipeHost/Program.cs); the client sends its name, then its subscriptions.
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace PipeConnector
{
    public class PipeClient
    {
        public const string PipeName = "PipeConnector";
        private NamedPipeClientStream pipe;
        private StreamWriter writer;
        internal ClientDataHandler.MainHandler Handler;

        /// <summary>
        /// Connects to the host's pipe. False when no host answers within two seconds.
        /// </summary>
        public bool Start(string clientName)
        {
            pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            try
            {
                pipe.Connect(2000);
            }
            catch (TimeoutException)
            {
                return false;
            }
            writer = new StreamWriter(pipe) { AutoFlush = true };
            Send(clientName);
            return true;
        }

        /// <summary>
        /// Hands each line of the host to the main handler, once there is one, until the pipe closes.
        /// </summary>
        public void ReadData()
        {
            StreamReader reader = new StreamReader(pipe);
            SpinWait.SpinUntil(() => Handler != null);
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                    Handler.Handle(line);
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Drops the line when the pipe is closed or the host has gone.
        /// </summary>
        internal void Send(string line)
        {
            try
            {
                lock (writer)
                    writer.WriteLine(line);
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Tells the host first, when connected: a read that is still waiting keeps the pipe open
        /// until the host ends it.
        /// </summary>
        public void Close()
        {
            if (writer != null)
                Send("close");
            pipe.Close();
        }
    }
}

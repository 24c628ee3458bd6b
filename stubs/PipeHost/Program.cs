// Stand-in for the simulator host program (a device and its program, which are not rebuilt). It
// serves the pipe that PipeConnector connects to and replays a text file to one client, line by
// line as it stands:
//   rate 100                            the host's sample rate (samples per second)
//   channels AirwayPressure TotalFlow   the channels of the samples that follow
//   sample 5.2 -30                      one sample, a value per channel, sent at the file's rate
//   breath BreathNumber 1               a breath event, a value per name
//   param (lung_model) r_trachea_in 5   a parameter's new value
// A sample or breath waits until the client has subscribed to one of its names. A parameter goes
// out when the client has subscribed to it, and "get" answers with the values replayed so far.
// It computes nothing of its own. Usage: PipeHost.exe FILE; it ends when the client leaves or
// sends "close".
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using PipeConnector;

namespace PipeHost
{
    public class Program
    {
        private readonly StreamWriter writer;
        private readonly HashSet<string> subscribed = new HashSet<string>();
        private readonly Dictionary<string, string> parameters = new Dictionary<string, string>();
        private bool clientLeft;

        private Program(StreamWriter writer)
        {
            this.writer = writer;
        }

        public static void Main(string[] args)
        {
            string[] lines = File.ReadAllLines(args[0]);
            using (NamedPipeServerStream server = new NamedPipeServerStream(PipeClient.PipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                Console.WriteLine("Waiting for a client on pipe " + PipeClient.PipeName);
                server.WaitForConnection();
                StreamReader reader = new StreamReader(server);
                Program host = new Program(new StreamWriter(server) { AutoFlush = true });
                Console.WriteLine("Client connected: " + reader.ReadLine());
                Thread requests = new Thread(() => host.ReadRequests(reader));
                requests.Start();
                try
                {
                    host.Replay(lines);
                }
                catch (IOException)
                {
                }
                requests.Join();
                Console.WriteLine("Client left");
            }
        }

        private void ReadRequests(StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null && line != "close")
                {
                    string[] words = line.Split(' ');
                    lock (subscribed)
                    {
                        subscribed.UnionWith(words.Skip(1));
                        Monitor.PulseAll(subscribed);
                        if (words[0] == "get")
                            foreach (string name in words.Where(parameters.ContainsKey))
                                writer.WriteLine(parameters[name]);
                    }
                }
            }
            catch (IOException)
            {
            }
            lock (subscribed)
            {
                clientLeft = true;
                Monitor.PulseAll(subscribed);
            }
        }

        private void Replay(string[] lines)
        {
            int rate = 50;
            string[] channels = new string[0];
            long samples = 0;
            Stopwatch clock = new Stopwatch();
            foreach (string line in lines)
            {
                string[] words = line.Split(' ');
                lock (subscribed)
                {
                    if (words[0] == "rate")
                        rate = int.Parse(words[1]);
                    else if (words[0] == "channels")
                        channels = words;
                    else if (words[0] == "param")
                    {
                        parameters[words[2]] = line;
                        if (!subscribed.Contains(words[2]))
                            continue;
                    }
                    else
                        while (!clientLeft && !(words[0] == "sample" ? channels : words).Any(subscribed.Contains))
                            Monitor.Wait(subscribed);
                    if (clientLeft)
                        return;
                    writer.WriteLine(line);
                }
                if (words[0] == "sample")
                {
                    clock.Start();
                    Thread.Sleep((int)Math.Max(0, ++samples * 1000 / rate - clock.ElapsedMilliseconds));
                }
            }
        }
    }
}

// Part of the PipeConnector replacement (see PipeClient.cs): the handlers that turn the host's
// lines into events and values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PipeConnector
{
    public delegate void NumericEventHandler(object sender, NumericEventArgs e);

    public class NumericEventArgs : EventArgs
    {
        public int NewValues { get; set; }
        public Dictionary<string, double[]> Data { get; set; }
    }

    public class Logger
    {
        public void Log(string source, string message)
        {
            Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {source}: {message}");
        }
    }

    public static class ClientDataHandler
    {
        /// <summary>
        /// Keeps the host's sample rate and channel names, and passes every other line on to the
        /// handlers created on it.
        /// </summary>
        public class MainHandler
        {
            internal readonly PipeClient Pipe;
            internal int Rate = Settings.DisplayRate;
            internal string[] Channels = new string[0];
            internal event Action<string[]> LineReceived;
            public Logger MainLogger { get; } = new Logger();
            public LaerdalHandler SpecificHandler { get; private set; }

            public MainHandler(PipeClient pipe)
            {
                Pipe = pipe;
                pipe.Handler = this;
            }

            public void AssignSpecificHandler(LaerdalHandler handler)
            {
                SpecificHandler = handler;
            }

            internal void Handle(string line)
            {
                string[] words = line.Split(' ');
                if (words[0] == "rate")
                    Rate = int.Parse(words[1]);
                else if (words[0] == "channels")
                    Channels = words.Skip(1).ToArray();
                else
                    LineReceived?.Invoke(words);
            }
        }

        public abstract class DataHandler
        {
            protected readonly MainHandler Main;
            private readonly List<string> subscribed = new List<string>();
            public event NumericEventHandler NewDataEvent;

            protected DataHandler(MainHandler main)
            {
                Main = main;
                main.LineReceived += Handle;
            }

            public void Subscribe(string[] channels)
            {
                subscribed.AddRange(channels);
                Main.Pipe.Send("subscribe " + string.Join(" ", channels));
            }

            protected abstract void Handle(string[] words);

            /// <summary>
            /// Raises one value per subscribed channel: values[offset + i] for names[i], NaN for a
            /// channel that names lacks.
            /// </summary>
            protected void Raise(string[] names, string[] values, int offset)
            {
                NumericEventArgs e = new NumericEventArgs { NewValues = 1, Data = new Dictionary<string, double[]>() };
                foreach (string channel in subscribed)
                {
                    int i = Array.IndexOf(names, channel);
                    e.Data[channel] = new double[] { i < 0 ? double.NaN : double.Parse(values[offset + i], CultureInfo.InvariantCulture) };
                }
                NewDataEvent?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Keeps the samples of the host's rate that fall on Settings.DisplayRate and raises each as
        /// a block.
        /// </summary>
        public class FilteredHandler : DataHandler
        {
            private long samples;
            private double nextSample;

            public FilteredHandler(MainHandler main) : base(main)
            {
            }

            protected override void Handle(string[] words)
            {
                if (words[0] != "sample" || samples++ < nextSample)
                    return;
                nextSample += (double)Main.Rate / Settings.DisplayRate;
                Raise(Main.Channels, words, 1);
            }
        }

        public class BreathByBreathHandler : DataHandler
        {
            public BreathByBreathHandler(MainHandler main) : base(main)
            {
            }

            protected override void Handle(string[] words)
            {
                if (words[0] == "breath")
                    Raise(words, words, 1);
            }
        }

        public class ParameterHandler
        {
            private readonly MainHandler main;
            public Dictionary<string, Module> Modules { get; } = new Dictionary<string, Module>();

            public ParameterHandler(MainHandler main)
            {
                this.main = main;
                main.LineReceived += Handle;
            }

            /// <summary>
            /// Creates the entries, then asks the host for their changes, and with getValues also
            /// for their current values now.
            /// </summary>
            public void Subscribe(string module, string[] variables, bool getValues)
            {
                if (!Modules.ContainsKey(module))
                    Modules[module] = new Module();
                foreach (string name in variables)
                    Modules[module].Variables[name] = new Variable();
                main.Pipe.Send((getValues ? "get " : "subscribe ") + string.Join(" ", variables));
            }

            private void Handle(string[] words)
            {
                Module module;
                Variable variable;
                if (words[0] == "param" && Modules.TryGetValue(words[1], out module) && module.Variables.TryGetValue(words[2], out variable))
                    variable.Value = words[3];
            }
        }

        public class Module
        {
            public Dictionary<string, Variable> Variables { get; } = new Dictionary<string, Variable>();
        }

        public class Variable
        {
            public string Value { get; set; }
        }

        /// <summary>
        /// Stand-in: the connection to another simulator environment is not rebuilt. It only logs
        /// that it was invoked.
        /// </summary>
        public class LaerdalHandler
        {
            public void InvokeConnection()
            {
                new Logger().Log("LaerdalHandler", "InvokeConnection: no other simulator environment in this stand-in");
            }
        }
    }
}

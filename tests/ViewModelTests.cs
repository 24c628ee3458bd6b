using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using PipeConnector;
using Xunit;

namespace Plugin_ASLEquationOfMotion.Tests
{
    /// <summary>
    /// Runs the view model as the control builds it, against the host stand-in replaying a file that
    /// each test writes. The files hold no samples: under Mono those would reach WPF's Application in
    /// UpdateData.
    /// </summary>
    public class ViewModelTests : IDisposable
    {
        private Thread host;
        private ASLEquationOfMotionViewModel viewModel;

        /// <summary>
        /// Starts the host on the file, builds the view model and waits for the file's breath event.
        /// </summary>
        private void Connect(string breathNumber)
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "breath BreathNumber " + breathNumber });
            host = new Thread(() => PipeHost.Program.Main(new[] { file }));
            host.Start();
            viewModel = new ASLEquationOfMotionViewModel();
            Assert.True(SpinWait.SpinUntil(() => viewModel.BreathByBreathValues.BreathNumber != 0, 5000));
        }

        /// <summary>
        /// Sets the breath's start and end in the ring, as the dispatcher's writes leave them, and
        /// copies the breath as a breath event does.
        /// </summary>
        private void CopyBreath(int start, int end)
        {
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(ASLEquationOfMotionViewModel).GetField("newBreathID", flags).SetValue(viewModel, start);
            typeof(ASLEquationOfMotionViewModel).GetField("eom_current_index", flags).SetValue(viewModel, end);
            typeof(ASLEquationOfMotionViewModel).GetMethod("UpdateLastBreath", flags).Invoke(viewModel, null);
        }

        public void Dispose()
        {
            if (host.IsAlive)
                viewModel.EndViewModel(null, EventArgs.Empty);
            host.Join(5000);
        }

        [Fact]
        public void BreathEventGivesRoundedBreathNumber()
        {
            Connect("2.345");
            Assert.Equal(2.35, viewModel.BreathByBreathValues.BreathNumber);
        }

        [Fact]
        public void LastBreathCommandSwitchesBetweenCopyAndLiveRing()
        {
            Connect("1");
            List<string> changed = new List<string>();
            viewModel.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            for (int i = 0; i < viewModel.EquationValues.Count; i++)
                viewModel.EquationValues[i].Volume = i;

            viewModel.LastBreathCommand.Execute(null);
            Assert.True(viewModel.LastBreathState);
            Assert.Empty(viewModel.EquationValues);
            Assert.Contains("EquationValues", changed);

            // Each breath is longer than the copy before it: the copy ends as the ring slots it spans.
            CopyBreath(100, 200);
            CopyBreath(300, 420);
            Assert.Equal(Enumerable.Range(300, 120).Select(i => (double)i), viewModel.EquationValues.Select(item => item.Volume));
            CopyBreath(450, 80);
            Assert.Equal(Enumerable.Range(450, 50).Concat(Enumerable.Range(0, 80)).Select(i => (double)i), viewModel.EquationValues.Select(item => item.Volume));

            changed.Clear();
            viewModel.LastBreathCommand.Execute(null);
            Assert.False(viewModel.LastBreathState);
            Assert.Equal(Settings.DisplayRate * Settings.WindowLenght, viewModel.EquationValues.Count);
            Assert.Contains("EquationValues", changed);
        }

        [Fact]
        public void EndViewModelClosesThePipe()
        {
            Connect("1");
            Assert.False(host.Join(500));
            viewModel.EndViewModel(null, EventArgs.Empty);
            Assert.True(host.Join(5000));
        }
    }
}

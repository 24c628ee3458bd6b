// Example host: stands in for the simulator host program that loads the plug-in, and does only its
// part: a window holding the control, with the host's toggle for the last breath and check box for
// freezing the monitor. Start the host stand-in (stubs/PipeHost) first. Windows only.
// Usage: ExampleHost.exe [LaerdalEnvironment]
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Plugin_ASLEquationOfMotion;

namespace ExampleHost
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application application = new Application();
            ASLEquationOfMotion plugin = new ASLEquationOfMotion(args.Contains("LaerdalEnvironment"));
            ToggleButton lastBreath = new ToggleButton { Content = "Last breath" };
            lastBreath.SetBinding(ButtonBase.CommandProperty, "viewModel.LastBreathCommand");
            CheckBox freeze = new CheckBox { Content = "Freeze monitor" };
            freeze.SetBinding(ToggleButton.IsCheckedProperty, "viewModel.FreezeMonitor");
            StackPanel options = new StackPanel { Orientation = Orientation.Horizontal, DataContext = plugin };
            options.Children.Add(lastBreath);
            options.Children.Add(freeze);
            DockPanel layout = new DockPanel();
            DockPanel.SetDock(options, Dock.Top);
            layout.Children.Add(options);
            layout.Children.Add(plugin);
            application.Run(new Window { Title = "Equation of motion", Width = 900, Height = 700, Content = layout });
        }
    }
}

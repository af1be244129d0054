using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace BL3675
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        /// <summary>
        /// Names both the mutex that marks the running instance and the pipe a second start
        /// sends its arguments through.
        /// </summary>
        private const string InstanceName = "BL3675.LoggerConfig";

        // Held for the life of the process so the mutex stays owned.
        private static Mutex instanceMutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            bool isFirst;
            instanceMutex = new Mutex(true, InstanceName, out isFirst);
            if (!isFirst)
            {
                // Hands the arguments, one per line, to the running instance and exits.
                try
                {
                    using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", InstanceName, PipeDirection.Out))
                    {
                        pipe.Connect(1000);
                        StreamWriter writer = new StreamWriter(pipe);
                        writer.Write(string.Join("\n", e.Args));
                        writer.Flush();
                    }
                }
                catch (TimeoutException)
                { }
                Shutdown();
                return;
            }

            Thread thListen = new Thread(ListenForArgs);
            thListen.IsBackground = true;
            thListen.Start();

            base.OnStartup(e);
            new MainWindow().Show();
        }

        /// <summary>
        /// Waits for later starts of the program and passes their arguments on the UI thread.
        /// </summary>
        private void ListenForArgs()
        {
            while (true)
            {
                using (NamedPipeServerStream pipe = new NamedPipeServerStream(InstanceName, PipeDirection.In))
                {
                    pipe.WaitForConnection();
                    string text = new StreamReader(pipe).ReadToEnd();
                    IList<string> args = text.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    this.Dispatcher.BeginInvoke(new Action(() => SignalExternalCommandLineArgs(args)));
                }
            }
        }

        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            Window window = this.MainWindow;
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }
            window.Activate();
            return true;
        }

        /// <summary>
        /// Swaps the merged language dictionary, so later FindResource calls return this
        /// culture's text. Only "zh-CN" selects Chinese; any other value selects English.
        /// </summary>
        public static void UpdateCulture(string culture)
        {
            string name = culture == "zh-CN" ? "zh-CN" : "en-US";
            ResourceDictionary dict = new ResourceDictionary();
            dict.Source = new Uri("Lang/" + name + ".xaml", UriKind.Relative);
            Current.Resources.MergedDictionaries[0] = dict;
        }
    }
}

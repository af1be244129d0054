/*
 * Drives a window that talks to one USB HID device whose path contains StrPIDVID. It opens the
 * first matching device at startup and again when a WMI insertion event reports it, then sends the
 * device a time-setting command. Sends go through WriteCMD on a Task thread, which resets
 * ResponseEvent, writes the bytes and waits up to one second. usbHID_DataReceived sets that event
 * when it sees a complete frame and appends the frame to dataParse.byteBuff, which a separate
 * thread, ThDataParse, polls until IsClosing is set. isConnect, cmdType and usbHID are shared by
 * the UI thread, the receive handler and the worker threads, and the worker threads reach UI
 * controls through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Security.Cryptography;
using System.Management;
using System.Threading;
using System.Diagnostics;
using System.Threading.Tasks;

namespace BL3675
{
    /// <summary>
    /// Records which command is waiting for a reply. Only SetTime is assigned and matched in this
    /// window, and WriteCMD puts the value back to None after every wait, whether it succeeded or
    /// not.
    /// </summary>
    public enum CmdType
    {
        None,
        GetTempUnit,
        SetTempUnit,
        SetSamplingRate,
        SetSamplingTime,
        GetAlarm,
        SetAlarm,
        GetAlarmMode,
        SetAlarmMode,
        SetTime,
    }

    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Static, so every MainWindow instance shares these two timers, and each run of the
        /// constructor adds one more Tick handler to them.
        /// </summary>
        public static DispatcherTimer TempTimer = new DispatcherTimer();
        public static DispatcherTimer TimeOutTimer = new DispatcherTimer();

        /// <summary>
        /// Handlers for DataReceived and DeviceRemoved are attached only after OpenUSBHid succeeds;
        /// usbInsert swaps in a fresh object only while isConnect is false.
        /// </summary>
        public USBHID usbHID = null;
        /// <summary>
        /// Its byteBuff is filled by usbHID_DataReceived under a lock on the list and read by
        /// ThDataParse on its own thread.
        /// </summary>
        private DataParse dataParse = new DataParse();

        //最后发送命令标志
        public AutoResetEvent ResponseEvent = new AutoResetEvent(false);
        /// <summary>
        /// Written on the UI thread and on WriteCMD's task thread, and read in usbHID_DataReceived.
        /// </summary>
        public CmdType cmdType = CmdType.None;

        /// <summary>
        /// Bound in the constructor to MsgCallBack, so these messages go only to the Debug output.
        /// </summary>
        public MessageCallBack msgCallBack;
        private USBMonitor myUsb = new USBMonitor();
        /// <summary>
        /// Compared with Contains, which is case-sensitive. USBEventHandler lower-cases Dependent
        /// before the test, so this value must stay lower-case for insertions and removals to be
        /// recognised.
        /// </summary>
        private string StrPIDVID = "vid_246c&pid_2022";

        public delegate void MessageCallBack(string msg);

        //建立句柄
        public bool isConnect = false;

        public bool IsRealTime = true;

        /// <summary>
        /// Only hidden here, by TimeOutTimer_Tick.
        /// </summary>
        private ProgressWindow mainProgressWindow = null;

        /// <summary>
        /// Bounds saved just before btn_Max_Click fills the work area and restored on the next
        /// click. While MaxNormalFlag is true the window is at its own size.
        /// </summary>
        public Rect rcnormal;
        public bool MaxNormalFlag = true;
        /// <summary>
        /// Set by btn_Close_Click; ThDataParse keeps looping until it turns true.
        /// </summary>
        public bool IsClosing = false;

        public MainWindow()
        {
            InitializeComponent();

            lblSetTime.Content = "";

            lblSoftName.Content = lblSoftName.Content?.ToString() + "  V" + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
            // Prefilled with the current stamp; btnSetTime later parses this text with
            // Int32.TryParse.
            txtTimeStamp.Text = Tools.GetTimeStamp(Tools.TimeStampType.T10);

            mainProgressWindow = new ProgressWindow();
            dataParse.dataCallBack += new DataParse.DataCallBack(dataCallBackFun);

            // 新建USB设备监视器实例
            myUsb.AddUSBEventWatcher(USBEventHandler, USBEventHandler, new TimeSpan(0, 0, 1));
            //建立HID缓存
            msgCallBack = new MessageCallBack(MsgCallBack);
            usbHID = new USBHID();

            // ThDataParse stops and starts this timer after each parsed frame, so with a 10 s
            // interval it ticks only after 10 s without one.
            TempTimer.Tick += new EventHandler(TempTimer_Tick);
            TempTimer.Interval = new TimeSpan(0, 0, 10);

            TimeOutTimer.Tick += new EventHandler(TimeOutTimer_Tick);
            TimeOutTimer.Interval = new TimeSpan(0, 0, 10);




            // i runs from -12 to 12, so the list has 25 items, "UTC -12" through "UTC +12". Zero
            // gives "UTC 0".
            for (int i = -12; i < 13; i++)
            {
                // Positives get an explicit "+" so the combo text always has the form "UTC n".
                // After btnSetTime strips "UTC ", strings such as "+8", "-5" and "0" all parse
                // with Int32.Parse.
                if (i > 0)
                {
                    cboTimeZone.Items.Add("UTC +" + i);
                }
                else
                {
                    cboTimeZone.Items.Add("UTC " + i);
                }
            }
            // Index 20 is i = -12 + 20 = 8, so "UTC +8" is preselected.
            cboTimeZone.SelectedIndex = 20;

            // This is a foreground thread. It leaves its loop once IsClosing is set, and
            // Window_Closing ends the whole process with Environment.Exit in any case.
            Thread thDataParse = new Thread(ThDataParse);
            thDataParse.Start();


            #region 设备连接
            // The first path containing StrPIDVID is the only one tried: the break runs whether
            // the open succeeded or not.
            var devs = usbHID.GetDeviceList();
            foreach (var d in devs)
            {
                Console.WriteLine(d);
                if (!isConnect && d.Contains(StrPIDVID))
                {
                    if (usbHID.OpenUSBHid(d))
                    {
                        usbHID.DataReceived += new EventHandler(usbHID_DataReceived);
                        usbHID.DeviceRemoved += new EventHandler(usbHID_DeviceRemoved);
                        isConnect = true;
                        msgCallBack("Open Success!");

                        StatusItem.Content = this.FindResource("devStatus2");

                        // The host time is pushed as soon as the device opens, so lblSetTime
                        // reports the result without any user action.
                        SetTime();
                    }
                    else
                    {

                        isConnect = false;
                        msgCallBack("Open Fail!");

                        StatusItem.Content = this.FindResource("devStatus3");
                    }
                    break;
                }

            }

            #endregion


        }

        private void TimeOutTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes each Start show the message box once, not every 10 s.
            TimeOutTimer.Stop();

            mainProgressWindow.Visibility = System.Windows.Visibility.Hidden;

            string msg = (string)this.FindResource("msgTimeOut");

            MessageBox.Show(msg);
        }

        private void TempTimer_Tick(object sender, EventArgs e)
        {
        }

        public void dataCallBackFun(object o)
        {
        }

        /// <summary>
        /// Sleeps 50 ms whenever byteBuff is empty. When it holds bytes, they are handed to
        /// dataParse.dataParse; the ref values it fills are dropped here, and a true result only
        /// restarts TempTimer.
        /// </summary>
        public void ThDataParse()
        {
            while (!IsClosing)
            {
                if (dataParse.byteBuff.Count != 0)
                {
                    string temp = "0";
                    string curTempUnit = "";
                    int alarmType = 0;
                    int alarmModeType = 0;
                    if (dataParse.dataParse(ref temp, ref curTempUnit, ref alarmType, ref alarmModeType))
                    {
                        // This loop runs on its own thread, not the UI thread, so the timer
                        // restart is queued with BeginInvoke and the loop does not wait for it.
                        if (!this.Dispatcher.CheckAccess())
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                TempTimer.Stop();
                                TempTimer.Start();
                            }));
                        }
                    }
                }
                else
                {
                    Thread.Sleep(50);
                }
            }

        }

        public void MsgCallBack(string msg)
        {
            Debug.WriteLine(msg);
        }

        //设备拔出
        private void usbHID_DeviceRemoved(object sender, EventArgs e)
        {
            // Invoke runs the update on the UI thread and blocks the caller until it is done.
            // isConnect is cleared here, so the next insertion event can open the device again.
            this.Dispatcher.Invoke(new Action(() =>
            {
                isConnect = false;

                StatusItem.Content = this.FindResource("devStatus1");
            }));
        }

        //数据响应
        private void usbHID_DataReceived(object sender, EventArgs e)
        {
            // The event arguments must be a report, or the cast throws InvalidCastException.
            report rep = (report)e;

            msgCallBack("数据获取触发!");
            string temp = "";
            // Frame layout checked here: byte 0 is 0xd5, byte 5 holds the payload length len, and
            // byte 6 + len must be 0x0d. With len = 3 the terminator sits at index 9, and 10 bytes
            // (len + 7) are copied. Frames that fail either test are still logged below but are
            // neither queued nor treated as a reply.
            if (rep.reportBuff[0] == 0xd5)
            {
                int len = rep.reportBuff[5];
                if (rep.reportBuff[6 + len] == 0x0d)
                {
                    // Wakes WriteCMD's WaitOne. Because the event is an AutoResetEvent, it lets
                    // one waiter through and then resets itself.
                    ResponseEvent.Set();

                    byte[] buff = new byte[len + 7];
                    Array.Copy(rep.reportBuff, buff, buff.Length);
                    lock (dataParse.byteBuff)
                    {
                        dataParse.byteBuff.AddRange(buff);
                    }
                    switch (cmdType)
                    {
                        case CmdType.SetTime:
                            {
                                temp = "设置时间成功";
                            }
                            break;
                    }
                }
            }

            // Logs the first 20 bytes as dash-separated hex such as "D5-01-…", so reportBuff must
            // be at least 20 bytes long.
            string msg = BitConverter.ToString(rep.reportBuff, 0, 20);

            this.Dispatcher.Invoke(new Action(() =>
            {
                txtMsg.AppendText(string.Format("接收：{0}", msg) + Environment.NewLine);
                if (temp != "")
                {
                    txtMsg.AppendText(temp + Environment.NewLine);
                }
            }));

        }

        private void New_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {

        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

            // Ends the process at once with the current exit code. This also stops ThDataParse,
            // and menuExit reaches the same exit by calling this method directly.
            System.Environment.Exit(System.Environment.ExitCode);

        }

        // 设备插入或拔出事件触发执行的方法：委托
        private void USBEventHandler(Object sender, EventArrivedEventArgs e)
        {
            // The WMI event class tells the two cases apart. An insertion must mention both
            // StrPIDVID and "hid" in the lower-cased Dependent string, while a removal needs only
            // StrPIDVID.
            if (e.NewEvent.ClassPath.ClassName == "__InstanceCreationEvent")
            {

                Debug.WriteLine("插入");
                // 使用API获取连接USB设备信息，Vid，Pid，序列号等信息。
                List<USBControllerDevice> usbControllerDeviceCollection = USBMonitor.WhoUSBControllerDevice(e);

                foreach (USBControllerDevice device in usbControllerDeviceCollection)
                {

                    if (device.Dependent.ToLower().Contains(StrPIDVID) && device.Dependent.ToLower().Contains("hid"))
                    {
                        // BeginInvoke queues usbInsert on the UI thread without waiting. If
                        // several entries match, usbInsert is queued several times, and each later
                        // call finds isConnect already true.
                        this.Dispatcher.BeginInvoke(new USBMonitorBeginInvokeDelegate(usbInsert));
                    }

                }

            }
            else if (e.NewEvent.ClassPath.ClassName == "__InstanceDeletionEvent")
            {
                // 使用API获取连接USB设备信息，Vid，Pid，序列号等信息。
                List<USBControllerDevice> usbControllerDeviceCollection = USBMonitor.WhoUSBControllerDevice(e);

                foreach (USBControllerDevice device in usbControllerDeviceCollection)
                {
                    Debug.WriteLine("删除");
                    if (device.Dependent.ToLower().Contains(StrPIDVID))
                    {
                        this.Dispatcher.BeginInvoke(new USBMonitorBeginInvokeDelegate(usbRemove));
                    }

                }
            }
        }

        private delegate void USBMonitorBeginInvokeDelegate();

        private void usbInsert()
        {

            Debug.WriteLine("-----------------usbinsert----------------------------");

            // Replaced only when no device is open; if isConnect is still true, the loop opens
            // nothing and the open object is kept.
            if (!isConnect)
            {
                usbHID = new USBHID();
            }

            // Same scan as in the constructor: only the first matching path is tried, and the loop
            // breaks after it.
            var devs = usbHID.GetDeviceList();
            foreach (var d in devs)
            {
                if (!isConnect && d.Contains(StrPIDVID))
                {
                    if (usbHID.OpenUSBHid(d))
                    {
                        usbHID.DataReceived += new EventHandler(usbHID_DataReceived);
                        usbHID.DeviceRemoved += new EventHandler(usbHID_DeviceRemoved);
                        isConnect = true;
                        msgCallBack("Open Success!");

                        StatusItem.Content = this.FindResource("devStatus2");

                        lblSetTime.Content = "";

                        SetTime();
                    }
                    else
                    {
                        lblSetTime.Content = "";
                        isConnect = false;
                        msgCallBack("Open Fail!");
                        StatusItem.Content = this.FindResource("devStatus3");
                    }
                    break;
                }

            }

        }

        private void usbRemove()
        {
            // Only clears the time result. The connection flag and status text are reset by
            // usbHID_DeviceRemoved.
            lblSetTime.Content = "";
        }
        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close so ThDataParse's loop ends.
            IsClosing = true;
            this.Close();
        }

        private void btn_Max_Click(object sender, RoutedEventArgs e)
        {
            // Sizes the window to SystemParameters.WorkArea instead of setting
            // WindowState.Maximized, so the work area's edges, such as the taskbar, stay
            // uncovered. The button style is swapped to match.
            if (MaxNormalFlag)
            {
                rcnormal = new Rect(this.Left, this.Top, this.Width, this.Height);
                this.Top = 0;
                this.Left = 0;
                this.Width = System.Windows.SystemParameters.WorkArea.Width;
                this.Height = System.Windows.SystemParameters.WorkArea.Height;


                btn_Max.SetResourceReference(FrameworkElement.StyleProperty, "maxButton");
                MaxNormalFlag = false;
            }
            else
            {
                this.Left = rcnormal.Left;
                this.Top = rcnormal.Top;
                this.Width = rcnormal.Width;
                this.Height = rcnormal.Height;
                btn_Max.SetResourceReference(FrameworkElement.StyleProperty, "normalButton");
                MaxNormalFlag = true;
            }
        }

        private void btn_Min_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Label_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the label act as a title bar. DragMove needs the left button held down, which
            // this handler guarantees.
            this.DragMove();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's Name picks the action. A sender that is not a MenuItem makes mi
            // null, and mi.Name then throws.
            MenuItem mi = sender as MenuItem;
            switch (mi.Name)
            {
                case "menuNew":
                    New_Click(null, new RoutedEventArgs());
                    break;
                case "menuSave":
                    Save_Click(null, new RoutedEventArgs());
                    break;
                case "menuExit":
                    Window_Closing(null, new System.ComponentModel.CancelEventArgs());
                    break;

                case "menuEN":
                    {
                        xmlConfig iniCfg = new xmlConfig();
                        // The language choice is saved through xmlConfig and then applied.
                        // StatusItem is fetched again because FindResource returns the value at
                        // call time, and the earlier assignment would not follow the culture
                        // change.
                        iniCfg.WriteConfig("Language", "en-US");
                        App.UpdateCulture("en-US");

                        if (isConnect)
                        {
                            StatusItem.Content = this.FindResource("devStatus2");
                        }
                        else
                        {
                            StatusItem.Content = this.FindResource("devStatus1");
                        }

                    }
                    break;
                case "menuCN":
                    {
                        xmlConfig iniCfg = new xmlConfig();
                        iniCfg.WriteConfig("Language", "zh-CN");
                        App.UpdateCulture("zh-CN");

                        if (isConnect)
                        {
                            StatusItem.Content = this.FindResource("devStatus2");
                        }
                        else
                        {
                            StatusItem.Content = this.FindResource("devStatus1");
                        }
                    }
                    break;
                case "menuAbout":
                    {
                        AboutWindow aboutWindow = new AboutWindow();
                        aboutWindow.Owner = this;
                        aboutWindow.ShowInTaskbar = false;
                        aboutWindow.ShowDialog();
                    }
                    break;
                case "menuHelpdoc":
                    try
                    {
                        // Opens help.pdf from the application folder with the shell's default
                        // handler. Any exception, such as a missing file, is swallowed, so the
                        // menu item does nothing.
                        System.Diagnostics.Process.Start(AppDomain.CurrentDomain.BaseDirectory + "help.pdf");
                    }
                    catch
                    { }
                    break;
                case "menuTH":
                    {
                        TempHumWindow tempHumWindow = new TempHumWindow();
                        tempHumWindow.Owner = this;
                        tempHumWindow.ShowInTaskbar = false;
                        // The temperature unit is copied from CMD.TempUnit before the modal window
                        // opens.
                        tempHumWindow.TempUnit = CMD.TempUnit;
                        tempHumWindow.ShowDialog();
                    }
                    break;
                default:
                    { }
                    break;

            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            xmlConfig inicfg = new xmlConfig();
            // The configuration is reset, then the saved language is read and applied before the
            // status text is looked up in that language.
            inicfg.IniReset();
            string lan = inicfg.ReadConfig("Language");
            App.UpdateCulture(lan);

            if (isConnect)
            {
                StatusItem.Content = this.FindResource("devStatus2");
            }
            else
            {
                StatusItem.Content = this.FindResource("devStatus1");
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            txtMsg.Clear();
        }

        public void WriteMsg(string msg)
        {
            // Invoke makes this safe to call from task threads, and the caller waits until the
            // text is appended.
            this.Dispatcher.Invoke(new Action(() =>
            {
                txtMsg.AppendText(msg + Environment.NewLine);
            }));
        }

        /// <summary>
        /// Blocks its caller for up to 1 s, so it is only called from Task threads. It returns true
        /// only if usbHID_DataReceived saw a complete frame within that time. When disconnected, it
        /// sends nothing and returns false.
        /// </summary>
        public bool WriteCMD(byte[] cmd)
        {
            bool bRev = false;
            if (isConnect)
            {
                // A reply that came after an earlier wait timed out must not answer this command.
                ResponseEvent.Reset();
                usbHID.WriteUSBHID(cmd);
                // A true result means a frame arrived within 1000 ms; any frame counts, since only
                // its start and end bytes are checked.
                bRev = ResponseEvent.WaitOne(1000);
                cmdType = CmdType.None;
                return bRev;
            }
            else
            {
                cmdType = CmdType.None;
                return bRev;
            }
        }

        private void btnGetTemp_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement btn = sender as FrameworkElement;
            byte[] cmd = new byte[2];
            switch (btn.Name)
            {
                case "btnSetTime":
                    // Turns "UTC +8" into "+8" and "UTC -5" into "-5"; Int32.Parse accepts either
                    // sign.
                    string str = cboTimeZone.SelectedItem.ToString().Replace("UTC ", "");
                    int timeZone = Int32.Parse(str);
                    int timeStamp;
                    // Text that is not an integer or lies outside the Int32 range, such as
                    // 2147483648, shows the error and sends nothing.
                    if (!Int32.TryParse(txtTimeStamp.Text, out timeStamp))
                    {
                        MessageBox.Show(this.FindResource("lblSetTImeError") as string);
                        return;
                    }
                    cmdType = CmdType.SetTime;
                    cmd = CMD.SetDeviceTime(timeZone, timeStamp);
                    break;
            }
            if (isConnect)
            {
                WriteMsg(string.Format("发送：{0}", BitConverter.ToString(cmd)));
                // The send runs on a Task so the 1 s wait does not freeze the window; a timeout is
                // only logged to txtMsg.
                Task.Factory.StartNew(() =>
                {
                    bool bRev = WriteCMD(cmd);
                    if (!bRev)
                    {
                        WriteMsg("响应超时");
                    }
                });
            }
            else
            {
                string msg = this.FindResource("devStatus1") as string;
                MessageBox.Show(msg);
            }
        }

        private void SetTime()
        {
            // Takes only the whole hours of the local UTC offset, so +5:30 gives 5 and -3:30 gives
            // -3.
            int timeZone = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours;
            // Int32.Parse throws if the stamp string is not an integer within the Int32 range.
            int timeStamp = Int32.Parse(Tools.GetTimeStamp(Tools.TimeStampType.T10));
            cmdType = CmdType.SetTime;
            byte[] cmd = CMD.SetDeviceTime(timeZone, timeStamp);
            if (isConnect)
            {
                WriteMsg(string.Format("发送：{0}", BitConverter.ToString(cmd)));
                Task.Factory.StartNew(() =>
                {
                    bool bRev = WriteCMD(cmd);
                    if (!bRev)
                    {
                        WriteMsg("响应超时");
                        // This runs on the task thread, so the label colour and text are set
                        // through the Dispatcher: red for a timeout, green for a reply.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            lblSetTime.Content = this.FindResource("lblSetTImeError");
                            lblSetTime.Foreground = new SolidColorBrush(Colors.Red);
                        }));

                    }
                    else
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            lblSetTime.Content = this.FindResource("lblSetTImeOK");
                            lblSetTime.Foreground = new SolidColorBrush(Colors.Green);
                        }));

                    }
                });
            }
            else
            {
                string msg = this.FindResource("devStatus1") as string;
                MessageBox.Show(msg);
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {

        }
    }
}

/*
 * Edits a temperature and humidity pair in a dialog. TempUnit sets the unit text and allowed range
 * of the txtNumTemp control. The confirm button converts the temperature back to Celsius, closes
 * the window and passes temperature, humidity and the shared CMD.LCDdew to closeCallBack. A
 * separate button asks for confirmation and then calls delCalData.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BL3675
{
    /// <summary>
    /// TempHumWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TempHumWindow : Window
    {
        public TempHumWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The change callbacks for Temp and Humidity do nothing, so these properties only hold
        /// values.
        /// </summary>
        public static DependencyProperty TempProperty = DependencyProperty.Register("Temp", typeof(float), typeof(TempHumWindow),
            new PropertyMetadata((float)0, new PropertyChangedCallback(TempPropertyCallBack)));
        public float Temp
        {
            get
            {
                return (float)GetValue(TempProperty);
            }
            set
            {
                SetValue(TempProperty, value);
            }
        }
        static void TempPropertyCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        public static DependencyProperty HumidityProperty = DependencyProperty.Register("Humidity", typeof(float), typeof(TempHumWindow),
            new PropertyMetadata((float)0, new PropertyChangedCallback(HumidityPropertyCallBack)));
        public float Humidity
        {
            get
            {
                return (float)GetValue(HumidityProperty);
            }
            set
            {
                SetValue(HumidityProperty, value);
            }
        }
        static void HumidityPropertyCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static DependencyProperty TempUnitProperty = DependencyProperty.Register("TempUnit", typeof(TempEnum), typeof(TempHumWindow),
            new PropertyMetadata(TempEnum.C, new PropertyChangedCallback(TempUnitPropertyCallBack)));
        public TempEnum TempUnit
        {
            get
            {
                return (TempEnum)GetValue(TempUnitProperty);
            }
            set
            {
                SetValue(TempUnitProperty, value);
            }
        }
        /// <summary>
        /// Runs only when TempUnit changes, not for its default C value. MaxNum is set before
        /// MinNum and each clamps txtNumTemp's Num, so switching to C with Num at 200 first brings
        /// it to 125. The number itself is not converted between units.
        /// </summary>
        static void TempUnitPropertyCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tempHumWindow = d as TempHumWindow;
            if (e.NewValue != e.OldValue)
            {
                switch ((TempEnum)e.NewValue)
                {
                    case TempEnum.C:
                        {
                            tempHumWindow.txtNumTemp.Unit = "°C";
                            tempHumWindow.txtNumTemp.MaxNum = 125;
                            tempHumWindow.txtNumTemp.MinNum = -40;
                            break;
                        }
                    case TempEnum.F:
                        {
                            tempHumWindow.txtNumTemp.Unit = "°F";
                            tempHumWindow.txtNumTemp.MaxNum = UnitClass.CToX(125, TempEnum.F);
                            tempHumWindow.txtNumTemp.MinNum = UnitClass.CToX(-40, TempEnum.F);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Receives temperature in Celsius, humidity and dew when the dialog is confirmed; if it is
        /// left null, confirming just closes the window.
        /// </summary>
        public delegate void CloseCallBack(float temp, float hum, float dew);
        public CloseCallBack closeCallBack = null;

        /// <summary>
        /// Temp is read in the displayed unit and turned into Celsius when TempUnit is F. All
        /// values are captured before Close, and closeCallBack runs after the window is closed.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            float temp = 0;
            switch(this.TempUnit)
            {
                case TempEnum.C:
                    temp = this.Temp;
                break;
                case TempEnum.F:
                temp = UnitClass.FToX(this.Temp, TempEnum.C);
                break;
            }
            float hum = this.Humidity;
            float dew = CMD.LCDdew;
            this.Close();
            if (closeCallBack != null)
                closeCallBack(temp, hum, dew);
        }

        /// <summary>
        /// DragMove needs the left button held down, which this event ensures.
        /// </summary>
        private void Label_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public delegate void DelCalData();
        public DelCalData delCalData = null;
        private void btnClearCal_Click(object sender, RoutedEventArgs e)
        {
            // FindResource throws if the MsgClearCal resource is missing. The dialog defaults to
            // No, and delCalData runs only on Yes.
            var str = this.FindResource("MsgClearCal") as string;
            MessageBoxResult result = MessageBox.Show(str, "", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
            if (result == MessageBoxResult.Yes)
            {
                if (delCalData != null)
                {
                    delCalData();
                }
            }
        }
    }
}

/*
 * Implements a numeric entry box with plus and minus buttons. Num, Unit, MaxNum, MinNum, Size and
 * format are dependency properties; the wrapper setters for Num and Unit redraw the text, and
 * those for MaxNum and MinNum clamp Num. Every redraw raises numChange. Typing is filtered key by
 * key. When the box loses focus or a button is clicked, the text is parsed back, clamped to
 * MinNum..MaxNum and written to Num. A pair of focus handlers makes the next click after leaving
 * the box keep the whole text selected instead of placing the caret.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

namespace BL3675
{
    /// <summary>
    /// LsvTextNum.xaml 的交互逻辑
    /// </summary>
    public partial class LsvTextNum : UserControl, IDisposable, INotifyPropertyChanged
    {
        public delegate void NumChange();
        public event NumChange numChange;

        /// <summary>
        /// The wrapper setter also raises PropertyChanged. Like the other wrappers here, it is
        /// skipped when WPF bindings or markup call SetValue directly.
        /// </summary>
        public static readonly DependencyProperty IsSelectProperty =
                DependencyProperty.Register("IsSelect", typeof(bool), typeof(LsvTextNum),
                    new UIPropertyMetadata(null));

        public bool IsSelect
        {
            set
            {
                SetValue(IsSelectProperty, value);
                notifyPropertyChanged("IsSelect");
            }
            get
            {
                return (bool)GetValue(IsSelectProperty);
            }
        }
        
        public static readonly DependencyProperty NumProperty =
            DependencyProperty.Register("Num", typeof(float), typeof(LsvTextNum),
                new UIPropertyMetadata(null));
        /// <summary>
        /// Every assignment through this setter redraws the text and raises numChange, even when
        /// the value is unchanged, so Num = Num is used below just to redraw.
        /// </summary>
        public float Num
        {
            get
            {
                return (float)GetValue(NumProperty);
            }
            set
            {
                SetValue(NumProperty, value);
                refresh();
            }
        }

        /// <summary>
        /// Formats Num with the format string and appends a space and Unit when Unit is set; e.g.
        /// Num 25, format "F1" and Unit "°C" give "25.0 °C".
        /// </summary>
        void refresh()
        {
            if(Unit == null)
            {
                textNum.Text = Num.ToString(format);
                if(numChange != null)
                numChange();
            }
            else
            {
                textNum.Text = Num.ToString(format) + " " + Unit;
                if (numChange != null)
                numChange();
            }
            
        }


        public static readonly DependencyProperty UnitProperty =
            DependencyProperty.Register("Unit", typeof(string), typeof(LsvTextNum),
                new UIPropertyMetadata(null));
        public string Unit
        {
            get
            {
                return (string)GetValue(UnitProperty);
            }
            set
            {
                SetValue(UnitProperty, value);
                refresh();
            }
        }


        public static readonly DependencyProperty MaxNumProperty =
            DependencyProperty.Register("MaxNum", typeof(float), typeof(LsvTextNum),
                new UIPropertyMetadata(null));
        /// <summary>
        /// Setting MaxNum clamps Num down to it immediately, which goes through the Num setter and
        /// so redraws and raises numChange.
        /// </summary>
        public float MaxNum
        {
            get
            {
                return (float)GetValue(MaxNumProperty);
            }
            set
            {
                SetValue(MaxNumProperty, value);
                maxCallBack();
            }
        }

        void maxCallBack()
        {
            if (Num > MaxNum)
                Num = MaxNum;
        }

        public static readonly DependencyProperty MinNumProperty =
            DependencyProperty.Register("MinNum", typeof(float), typeof(LsvTextNum),
                new UIPropertyMetadata(null));
        /// <summary>
        /// Works like maxCallBack: raising MinNum above Num lifts Num up to it.
        /// </summary>
        void minCallBack()
        {
            if (Num < MinNum)
                Num = MinNum;
        } 

        public float MinNum
        {
            get
            {
                return (float)GetValue(MinNumProperty);
            }
            set
            {
                SetValue(MinNumProperty, value);                
                minCallBack();
            }
        }


        public static readonly DependencyProperty SizeProperty =
            DependencyProperty.Register("Size", typeof(float), typeof(LsvTextNum),
                new UIPropertyMetadata(null));
        /// <summary>
        /// Step added or subtracted by the buttons; its setter does nothing else.
        /// </summary>
        public float Size
        {
            get
            {
                return (float)GetValue(SizeProperty);
            }
            set
            {
                SetValue(SizeProperty, value);
            }
        }


        public static readonly DependencyProperty formatProperty =
            DependencyProperty.Register("format", typeof(string), typeof(LsvTextNum),
                new UIPropertyMetadata(null));
        public string format
        {
            get
            {
                return (string)GetValue(formatProperty);
            }
            set
            {
                SetValue(formatProperty, value);
            }
        }

        private bool m_disposed;
        public LsvTextNum()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            refresh();
        }

        /// <summary>
        /// Re-reads the text before stepping so typed but uncommitted input counts. Text with a
        /// unit suffix fails to parse, and the current Num is kept. Example with MinNum -40, MaxNum
        /// 125, Size 1 and text "124.5": the text parses to 124.5, and since 125.5 exceeds 125, Num
        /// becomes 125. Each assignment raises numChange, so one click raises it two or three
        /// times.
        /// </summary>
        private void btnAdd_Click_1(object sender, RoutedEventArgs e)
        {
                double d = 0;
                if (!double.TryParse(textNum.Text, out d))
                {
                    Num = Num;
                }
                else
                {
                    Num = (float)d > MaxNum ? MaxNum : (float)d;
                    Num = Num < MinNum ? MinNum : Num;
                }
                if (Num + Size > MaxNum)
                {
                    Num = MaxNum;
                }
                else
                {
                    Num += Size;
                }
            
        }

        /// <summary>
        /// Same steps as btnAdd with the bound reversed: a step that would pass MinNum stops at
        /// MinNum.
        /// </summary>
        private void btnSub_Click_1(object sender, RoutedEventArgs e)
        {
            double d = 0;
            if (!double.TryParse(textNum.Text, out d))
            {
                Num = Num;
            }
            else
            {
                Num = (float)d > MaxNum ? MaxNum : (float)d;
                Num = Num < MinNum ? MinNum : Num;
            }
            if (Num - Size < MinNum)
            {
                Num = MinNum;
            }
            else
            {
                Num -= Size;
            }
        }

        /// <summary>
        /// Allows numpad and top-row digits, one decimal point and one minus sign. Top-row keys are
        /// blocked when Shift is the only modifier, and Enter passes. Every other key, including
        /// Backspace, Delete and the arrows, is suppressed by marking it handled.
        /// </summary>
        private void textNum_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox txb = sender as TextBox; 
            if (e.Key == Key.Enter)
            {
            }
            else if ((e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || e.Key == Key.Decimal || e.Key == Key.Subtract)
            {
                if (txb.Text.Contains(".") && e.Key == Key.Decimal)
                {
                    e.Handled = true;
                }
                else if (txb.Text.Contains("-") && e.Key == Key.Subtract)
                {
                    e.Handled = true;
                }
                else
                    e.Handled = false;
            }
            else if ((e.Key >= Key.D0 && e.Key <= Key.D9) || e.Key == Key.OemPeriod || e.Key == Key.OemMinus)
            {
                if ((e.KeyboardDevice.Modifiers == ModifierKeys.Shift))
                {
                    e.Handled = true;
                }
                else
                {
                    if (txb.Text.Contains(".") && e.Key == Key.OemPeriod)
                    {
                        e.Handled = true;
                    }
                    else if (txb.Text.Contains("-") && e.Key == Key.OemMinus)
                    {
                        e.Handled = true;
                    }
                    else
                        e.Handled = false;
                }
            }
            else
            {
                e.Handled = true;
            }
        }

        private void textNum_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void textNum_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox sen = sender as TextBox;
            // Arms textNum_PreviewMouseDown so the next click only refocuses the box.
            // textNum_GotFocus_1 removes it again, so it is added once per focus loss.
            sen.PreviewMouseDown += new MouseButtonEventHandler(textNum_PreviewMouseDown);
            double d = 0;
            if (this.Unit != null)
            {
                // Strips the unit suffix before parsing; the space before it is left, and TryParse
                // accepts surrounding whitespace.
                this.textNum.Text = this.textNum.Text.Replace(Unit, "");
            }
            if (!double.TryParse(textNum.Text, out d))
            {
                Num = Num;
            }
            else
            {
                Num = (float)d > MaxNum ? MaxNum : (float)d;
                Num = Num < MinNum ? MinNum : Num;
            }
        }

        /// <summary>
        /// Holds no resources: disposing only sets m_disposed, and the finalizer takes the same
        /// path.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                { //管理资源，不启用析构函数 
                }
                //管理资源、非管理资源        
                m_disposed = true;
            }
        }

        ~LsvTextNum()
        {
            Dispose(false);
        }

        private void textNum_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Focusing here and marking the click handled stops the mouse from moving the caret, so
        /// the selection made in textNum_GotFocus_1 survives.
        /// </summary>
        private void textNum_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TextBox sen = sender as TextBox;
            sen.Focus();
            e.Handled = true;
        }

        private void textNum_GotFocus_1(object sender, RoutedEventArgs e)
        {
            TextBox txb = sender as TextBox; 
            txb.SelectAll();
            // Removing with a new delegate works because delegates compare by target and method.
            textNum.PreviewMouseDown -= new MouseButtonEventHandler(textNum_PreviewMouseDown);
        }

        private void lbl_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised only by the IsSelect setter in this class.
        /// </summary>
        public void notifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void UserControl_MouseLeave_1(object sender, MouseEventArgs e)
        {
        }



    }
}

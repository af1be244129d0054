using System.Collections.Generic;

namespace BL3675
{
    /// <summary>
    /// Takes reply frames off byteBuff in the layout CMD builds: 0xd5 head, byte 5 = frame length
    /// - 7, command code at byte 6 and 0x0d at 6 + byte 5.
    /// </summary>
    public class DataParse
    {
        /// <summary>
        /// Filled by the HID read thread and drained by the parse thread; lock it while using it.
        /// </summary>
        public List<byte> byteBuff = new List<byte>();

        public delegate void DataCallBack(object o);
        public event DataCallBack dataCallBack;

        /// <summary>
        /// Takes one whole frame off the front of byteBuff, dropping any bytes before its head,
        /// and raises dataCallBack with it. A reply with a one-byte payload at byte 8 (length byte
        /// 3) fills curTempUnit or alarmType by its code; the other values are left as they came.
        /// False while no whole frame is there.
        /// </summary>
        public bool dataParse(ref string temp, ref string curTempUnit, ref int alarmType, ref int alarmModeType)
        {
            byte[] frame;
            lock (byteBuff)
            {
                int head = byteBuff.IndexOf(0xd5);
                if (head < 0)
                {
                    byteBuff.Clear();
                    return false;
                }
                byteBuff.RemoveRange(0, head);
                if (byteBuff.Count < 7 || byteBuff.Count < byteBuff[5] + 7)
                {
                    return false;
                }
                if (byteBuff[6 + byteBuff[5]] != 0x0d)
                {
                    // Not a frame: drop this head so the next call looks for another.
                    byteBuff.RemoveAt(0);
                    return false;
                }
                frame = byteBuff.GetRange(0, byteBuff[5] + 7).ToArray();
                byteBuff.RemoveRange(0, frame.Length);
            }

            if (frame[5] == 3)
            {
                switch ((CMD.CMDType)frame[6])
                {
                    case CMD.CMDType.GetTempUnit:
                        curTempUnit = ((TempEnum)frame[8]).ToString();
                        break;
                    case CMD.CMDType.SetAlarmType:
                        alarmType = frame[8];
                        break;
                }
            }

            dataCallBack?.Invoke(frame);
            return true;
        }
    }
}

/*
 * Extends SerialPort with a helper that sends one byte as a one-element array write.
 */
using CPS_NoneDisplay;

namespace CPS_NoneDisplay.Data
{
    class MySerialPort : System.IO.Ports.SerialPort
    {
      
        public void WriteByte(byte dat)
        {
            byte[] temp = new byte[1];
            temp[0] = dat;
            Write(temp,0,1);
        }
    }
}

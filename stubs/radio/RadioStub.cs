// 替代品：M836PJW / M836PMW 对讲机（设备）的模拟器，只用于在没有对讲机的机器上运行和测试写频。
// 它在虚拟串口（socat 建的伪终端）上回答 WriFreq.cs 的协议（见 shared/radio-protocol.md），
// 对讲机就是一条不回显的双线写频线：
// - 帧：0x24 '$'，L（帧长-2），D，内容...，X（内容各字节的异或）；X 不对时回答 0x15。
// - 握手 0x02 "CONNECT" 0x02：回答型号（7个ASCII）、频段（1字节）、固件版本（5个ASCII）。
// - 'R'/'W' 加6字节密钥：与0x200处保存的密码（不足6字节补0）相同，或是固定密钥 "XY@16"+0x00 时回答 0x06，否则 0x15。
// - 'R' 地址高 地址低 0x08：回答 'R' 地址高 地址低 0x08 加8字节；'W' 地址高 地址低 0x08 加8字节：写入，回答 0x06。
// - 'R'/'W' "END"：回答 0x06。
// 存储器 1KiB，开始时全为 0xFF（已擦除），只有 0x200 处是密码（补0到6字节）和 0x00 0x00。
// 每个回答帧用一次 Write 写出：WriFreq 收到足够字节数后一次读走全部，回答分两次到达会让下一个回答错位。
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace CPS_NoneDisplay.Stubs
{
    public class RadioStub
    {
        public byte[] Memory = new byte[1024];
        private byte[] modelBytes;
        private byte band;
        private byte[] versionBytes;
        private SerialPort port;
        private Thread thread;
        private volatile bool running;
        private static byte[] fixedKey = { 0x58, 0x59, 0x40, 0x31, 0x36, 0x00 };

        public RadioStub(string portName, string model, int band, string version, string password)
        {
            for (int i = 0; i < Memory.Length; i++)
            {
                Memory[i] = 0xFF;
            }
            for (int i = 0; i < 8; i++)
            {
                Memory[0x200 + i] = (i < 6 && i < password.Length) ? (byte)password[i] : (byte)0x00;
            }
            modelBytes = Encoding.ASCII.GetBytes(model.PadRight(7).Substring(0, 7));
            this.band = (byte)band;
            versionBytes = Encoding.ASCII.GetBytes(version.PadRight(5).Substring(0, 5));
            port = new SerialPort(portName, 9600, Parity.None, 8, StopBits.One);
        }

        public void Start()
        {
            port.ReadTimeout = 100;
            port.Open();
            running = true;
            thread = new Thread(serve);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            running = false;
            thread.Join();
            port.Close();
        }

        private void serve()
        {
            while (running)
            {
                //找帧头，再读 L 个字节：D、内容、X
                if (readByte() != 0x24)
                {
                    continue;
                }
                int len = readByte();
                byte[] rest = new byte[Math.Max(len, 0)];
                for (int i = 0; i < rest.Length; i++)
                {
                    rest[i] = (byte)readByte();
                }
                if (!running || len < 3)
                {
                    continue;
                }
                byte[] body = new byte[len - 2];
                Array.Copy(rest, 1, body, 0, body.Length);
                byte[] answer = (xor(body) == rest[len - 1]) ? answerTo(body) : new byte[] { 0x15 };
                byte[] frame = new byte[answer.Length + 4];
                frame[0] = 0x24;
                frame[1] = (byte)(answer.Length + 2);
                frame[2] = 0x01;
                Array.Copy(answer, 0, frame, 3, answer.Length);
                frame[frame.Length - 1] = xor(answer);
                port.Write(frame, 0, frame.Length);
            }
        }

        private byte[] answerTo(byte[] body)
        {
            string text = Encoding.ASCII.GetString(body);
            if (text == "\u0002CONNECT\u0002")
            {
                byte[] info = new byte[13];
                modelBytes.CopyTo(info, 0);
                info[7] = band;
                versionBytes.CopyTo(info, 8);
                return info;
            }
            if (text == "REND" || text == "WEND")
            {
                return new byte[] { 0x06 };
            }
            if ((text[0] == 'R' || text[0] == 'W') && body.Length == 7)
            {
                bool isPassword = true;
                bool isFixedKey = true;
                for (int i = 0; i < 6; i++)
                {
                    isPassword &= body[1 + i] == Memory[0x200 + i];
                    isFixedKey &= body[1 + i] == fixedKey[i];
                }
                return new byte[] { (byte)((isPassword || isFixedKey) ? 0x06 : 0x15) };
            }
            int addr = (body.Length >= 4) ? ((body[1] << 8) | body[2]) : -1;
            if (addr < 0 || addr + 8 > Memory.Length || body[3] != 0x08)
            {
                return new byte[] { 0x15 };
            }
            if (text[0] == 'R' && body.Length == 4)
            {
                byte[] data = new byte[12];
                Array.Copy(body, data, 4);
                Array.Copy(Memory, addr, data, 4, 8);
                return data;
            }
            if (text[0] == 'W' && body.Length == 12)
            {
                Array.Copy(body, 4, Memory, addr, 8);
                return new byte[] { 0x06 };
            }
            return new byte[] { 0x15 };
        }

        //等到有一个字节为止；停止时回答 -1
        private int readByte()
        {
            while (running)
            {
                try
                {
                    return port.ReadByte();
                }
                catch (TimeoutException)
                {
                }
            }
            return -1;
        }

        private static byte xor(byte[] data)
        {
            byte x = 0;
            foreach (byte b in data)
            {
                x ^= b;
            }
            return x;
        }

        //RadioStub.exe 串口 [型号] [频段] [版本] [密码]
        public static void Main(string[] args)
        {
            RadioStub radio = new RadioStub(args[0], (args.Length > 1) ? args[1] : "M836PJW",
                (args.Length > 2) ? int.Parse(args[2]) : 0, (args.Length > 3) ? args[3] : "V1.00",
                (args.Length > 4) ? args[4] : "");
            radio.Start();
            Console.WriteLine("对讲机模拟器在 " + args[0] + " 上运行，按 Ctrl+C 退出");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

using System;
using System.Globalization;
using System.IO;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using CPS_NoneDisplay.Data;
using Xunit;

namespace CPS_NoneDisplay.Tests
{
    public class RadioTests
    {
        private static void put(byte[] mem, int addr, params byte[] data)
        {
            data.CopyTo(mem, addr);
        }

        private static byte[] at(byte[] mem, int addr, int count)
        {
            return mem.Skip(addr).Take(count).ToArray();
        }

        private static byte[] ascii(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        [Fact]
        public void ReadDecodesTheRadioMemory()
        {
            using (RadioLink link = new RadioLink("M836PMW", 2, "1234"))
            {
                byte[] mem = link.Radio.Memory;
                put(mem, 0x000, 0x1A, 0x22, 0xFA, 0xA0, 0x1A, 0x23, 0x5C, 0x48);        //438.5 / 438.525
                put(mem, 0x008, 0x08, 0x85, 0xFF, 0xFF, 0xA1, 0x10, 0x80);             //88.5 / Off
                put(mem, 0x010, 0x08, 0xA4, 0xE7, 0xE8, 0x08, 0xAE, 0x0F, 0xA8);        //145.025 / 145.625
                put(mem, 0x018, 0xFF, 0xFF, 0xC0, 0x23, 0x42, 0x00, 0x00);             //Off / D023I
                put(mem, 0x208, 5, 1, 2, 3, 4, 6, 3, 1);
                put(mem, 0x210, 0xC3, 0x4E);
                put(mem, 0x218, 1, 7);
                put(mem, 0x220, 1, 2, 3, 4, 5, 6);
                put(mem, 0x238, 0x12, 0x34, 0xAB, 0xCD, 0x00, 0x00, 0x00, 0x01);
                put(mem, 0x3E0, ascii("SN2026120001"));
                put(mem, 0x3F0, ascii("Hello radio"));
                DataApplication data = new DataApplication();
                data.dataSysInfor.OptPwd = "1234";
                WriFreq wf = link.Job(data, WRIFREQ_DIR.DIR_READ);

                Assert.Equal(RESULT_STATE.SUCCESS, RadioLink.Run(wf.DoIt));

                DataApplication r = wf.bufForData;
                Assert.Equal(new object[] { 2, "V1.00", "SN2026120001", "Hello radio" },
                    new object[] { r.dataRadioInfo.FrequencyBand, r.dataRadioInfo.SoftwareVersion, r.dataRadioInfo.SerialNumber, r.dataRadioInfo.Embeddedinformation });
                DataChannelInfo c0 = r.dataChannelInfor[0];
                DataChannelInfo c1 = r.dataChannelInfor[1];
                Assert.Equal(new object[] { "438.500000", "438.525000", "88.5", "Off", 1, 0, 1, 0, 1, 1, 1 },
                    new object[] { c0.RxFreq, c0.TxFreq, c0.RxCtsDcs, c0.TxCtsDcs, c0.PowerMode, c0.BandWide, c0.ScanAdd, c0.Detected_Code, c0.JmpFreq, c0.BusyLock, c0.Compand });
                Assert.Equal(new object[] { "145.025000", "145.625000", "Off", "D023I", 0, 1, 0, 1, 0, 0, 0 },
                    new object[] { c1.RxFreq, c1.TxFreq, c1.RxCtsDcs, c1.TxCtsDcs, c1.PowerMode, c1.BandWide, c1.ScanAdd, c1.Detected_Code, c1.JmpFreq, c1.BusyLock, c1.Compand });
                Assert.Equal(new object[] { "", "Off" }, new object[] { r.dataChannelInfor[2].RxFreq, r.dataChannelInfor[2].RxCtsDcs });
                DataSystemInfo s = r.dataSysInfor;
                Assert.Equal(new object[] { "1234", "1234", 5, 1, 2, 3, 4, 6, 2, 1, 1, 2, 3, 2, 1, 1, 1, 1, 7, 1, 2, 3, 4, 5, 6, "1234abcd", "00000001" },
                    new object[] { s.ProgramPwd, s.OptPwd, s.ToT, s.TOTAlarm, s.TOTKeyAgain, s.ToTResume, s.Sql, s.VoxLv, s.VoxDelay, s.Save,
                        s.Beep, s.Voice, s.Tail, s.Jmp, s.Testjump, s.Testmode, s.Noise_Cancellation, s.Scanmode, s.PriorCh,
                        s.PF1Short, s.PF1Long, s.PF2Short, s.PF2Long, s.PF3Short, s.PF3Long, s.Frequency_measuring_code_1_1, s.Frequency_measuring_code_1_2 });
            }
        }

        [Fact]
        public void WriteLandsAtTheAddressesOfTheMap()
        {
            using (RadioLink link = new RadioLink())
            {
                byte[] mem = link.Radio.Memory;
                put(mem, 0x3C0, new byte[32]);
                DataApplication data = new DataApplication();
                DataChannelInfo c0 = data.dataChannelInfor[0];
                c0.RxFreq = "438.500000";
                c0.TxFreq = "438.525000";
                c0.RxCtsDcs = "88.5";
                c0.TxCtsDcs = "D023N";
                c0.PowerMode = 1;
                c0.BusyLock = 1;
                c0.Compand = 1;
                DataChannelInfo c1 = data.dataChannelInfor[1];
                c1.RxFreq = "145.025000";
                c1.TxFreq = "145.625000";
                c1.TxCtsDcs = "D754I";
                c1.BandWide = 1;
                c1.ScanAdd = 1;
                c1.Detected_Code = 1;
                c1.JmpFreq = 1;
                data.dataSysInfor.ProgramPwd = "8888";
                data.dataSysInfor.Sql = 4;
                data.dataSysInfor.Jmp = 2;
                data.dataSysInfor.Noise_Cancellation = 1;
                data.dataSysInfor.Scanmode = 1;
                data.dataSysInfor.PriorCh = 3;
                data.dataSysInfor.PF1Short = 5;
                data.dataSysInfor.Frequency_measuring_code_2_1 = "0badf00d";

                Assert.Equal(RESULT_STATE.SUCCESS, RadioLink.Run(link.Job(data, WRIFREQ_DIR.DIR_WRITE).DoIt));

                Assert.Equal(new byte[] { 0x1A, 0x22, 0xFA, 0xA0, 0x1A, 0x23, 0x5C, 0x48, 0x08, 0x85, 0x80, 0x23, 0x80, 0x10, 0x80 }, at(mem, 0x000, 15));
                Assert.Equal(new byte[] { 0x08, 0xA4, 0xE7, 0xE8, 0x08, 0xAE, 0x0F, 0xA8, 0xFF, 0xFF, 0xC7, 0x54, 0x63, 0x00, 0x00 }, at(mem, 0x010, 15));
                Assert.Equal(Enumerable.Repeat((byte)0xFF, 8).ToArray(), at(mem, 0x020, 8));
                Assert.Equal(new byte[] { 0x38, 0x38, 0x38, 0x38, 0, 0, 0 }, at(mem, 0x200, 7));
                Assert.Equal(new byte[] { 3, 0, 0, 0, 4, 0, 3, 1 }, at(mem, 0x208, 8));
                Assert.Equal(new byte[] { 0xA4, 0x42 }, at(mem, 0x210, 2));
                Assert.Equal(new byte[] { 1, 3, 0 }, at(mem, 0x218, 3));
                Assert.Equal(new byte[] { 5, 0, 0, 0, 0, 0, 0xFF, 0xFF }, at(mem, 0x220, 8));
                DateTime.ParseExact(Encoding.ASCII.GetString(mem, 0x228, 16), "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                Assert.Equal(new byte[] { 0x0B, 0xAD, 0xF0, 0x0D, 0, 0, 0, 0 }, at(mem, 0x240, 8));
                Assert.Equal(DataApplication.data03c0, at(mem, 0x3C0, 32));
            }
        }

        [Fact]
        public void RadioInfoIsWrittenAndReadBackWithTheFixedKey()
        {
            using (RadioLink link = new RadioLink("M836PJW", 0, "9999"))
            {
                DataApplication data = new DataApplication();
                data.dataRadioInfo.SerialNumber = "SN2026120001";
                data.dataRadioInfo.Embeddedinformation = "Hello radio";

                Assert.Equal(RESULT_STATE.SUCCESS, RadioLink.Run(link.Job(data, WRIFREQ_DIR.DIR_WRITE).DoIt1));
                Assert.Equal(ascii("SN2026120001"), at(link.Radio.Memory, 0x3E0, 12));
                Assert.Equal(ascii("Hello radio\0\0\0\0\0"), at(link.Radio.Memory, 0x3F0, 16));

                WriFreq wf = link.Job(new DataApplication(), WRIFREQ_DIR.DIR_READ);
                //构造后计时器已走完三次重试，握手仍要从头开始
                Thread.Sleep(2500);
                Assert.Equal(RESULT_STATE.SUCCESS, RadioLink.Run(wf.DoIt1));
                Assert.Equal("SN2026120001", wf.bufForData.dataRadioInfo.SerialNumber);
                Assert.Equal("Hello radio", wf.bufForData.dataRadioInfo.Embeddedinformation);
            }
        }

        [Fact]
        public void RadioRefusesAWrongPasswordModelOrBand()
        {
            DataApplication data = new DataApplication();
            data.dataChannelInfor[0].RxFreq = "438.500000";
            data.dataSysInfor.OptPwd = "4321";
            using (RadioLink link = new RadioLink("M836PJW", 0, "1234"))
            {
                byte[] before = (byte[])link.Radio.Memory.Clone();
                Assert.Equal(RESULT_STATE.ILLEAGE_PWD, RadioLink.Run(link.Job(data, WRIFREQ_DIR.DIR_WRITE).DoIt));
                Assert.Equal(before, link.Radio.Memory);
            }
            using (RadioLink link = new RadioLink("M836ABC"))
            {
                Assert.Equal(RESULT_STATE.ILLEAGE_MODEL, RadioLink.Run(link.Job(new DataApplication(), WRIFREQ_DIR.DIR_READ).DoIt));
            }
            data.dataSysInfor.OptPwd = "";
            data.dataRadioInfo.FrequencyBand = 1;
            using (RadioLink link = new RadioLink("M836PMW", 0))
            {
                byte[] before = (byte[])link.Radio.Memory.Clone();
                Assert.Equal(RESULT_STATE.ILLEAGE_FREDBAND, RadioLink.Run(link.Job(data, WRIFREQ_DIR.DIR_WRITE).DoIt));
                Assert.Equal(before, link.Radio.Memory);
            }
        }

        //在 /dev 下建两个链接（需要 root），测试结束时一定删除
        private static RESULT_STATE searchPorts(string target, params string[] names)
        {
            using (RadioLink start = new RadioLink(null))
            using (RadioLink radio = new RadioLink())
            {
                try
                {
                    foreach (string name in names)
                    {
                        Process.Start("ln", "-sfn " + (target ?? radio.PortA) + " " + name).WaitForExit();
                    }
                    RESULT_STATE result = RadioLink.Run(start.Job(new DataApplication(), WRIFREQ_DIR.DIR_READ).DoIt);
                    if (target == null)
                    {
                        Assert.Contains(start.ComStates, name => names.Contains(name));
                    }
                    return result;
                }
                finally
                {
                    foreach (string name in names)
                    {
                        File.Delete(name);
                    }
                }
            }
        }

        [Fact]
        public void PortSearchFindsTheRadioUnderAnotherListedName()
        {
            Assert.Equal(RESULT_STATE.SUCCESS, searchPorts(null, "/dev/ttyUSB98", "/dev/ttyUSB99"));
        }

        [Fact]
        public void PortSearchEndsWhenNoListedPortOpens()
        {
            Assert.Equal(RESULT_STATE.ILLEAGE_HANDSHAKE, searchPorts("/tmp/no-such-port", "/dev/ttyUSB96", "/dev/ttyUSB97"));
        }

        [Fact]
        public void WriteByteSendsExactlyThatByte()
        {
            using (RadioLink link = new RadioLink(null))
            using (SerialPort other = new SerialPort(link.PortB))
            {
                link.Sp.PortName = link.PortA;
                link.Sp.Open();
                other.Open();
                link.Sp.WriteByte(0x5A);
                Thread.Sleep(300);
                Assert.Equal(1, other.BytesToRead);
                Assert.Equal(0x5A, other.ReadByte());
            }
        }
    }
}

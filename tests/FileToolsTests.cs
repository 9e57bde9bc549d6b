using System.IO;
using System.Xml;
using CPS_NoneDisplay.Data;
using Xunit;

namespace CPS_NoneDisplay.Tests
{
    public class FileToolsTests
    {
        private static string tempFile(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void SaveThenOpenGivesTheSameConfiguration()
        {
            DataApplication dat = new DataApplication();
            dat.dataRadioInfo.Model = 1;
            dat.dataRadioInfo.SerialNumber = "SN0123456789";
            dat.dataRadioInfo.SoftwareVersion = "V1.02";
            dat.dataRadioInfo.FrequencyBand = 2;
            dat.dataRadioInfo.Embeddedinformation = "HELLO";
            dat.dataRadioInfo.JmpFreq = 1;
            DataChannelInfo ch = dat.dataChannelInfor[0];
            ch.RxFreq = "438.500000";
            ch.TxFreq = "438.525000";
            ch.RxCtsDcs = "88.5";
            ch.TxCtsDcs = "D023I";
            ch.PowerMode = 1;
            ch.ScanAdd = 1;
            ch.Detected_Code = 1;
            dat.dataChannelInfor[15].RxFreq = "400.125000";
            dat.dataChannelInfor[15].BandWide = 1;
            dat.dataChannelInfor[15].BusyLock = 1;
            dat.dataChannelInfor[15].JmpFreq = 1;
            DataSystemInfo sys = dat.dataSysInfor;
            sys.Sql = 5;
            sys.Voice = 2;
            sys.ToT = 3;
            sys.Save = 1;
            sys.Scanmode = 2;
            sys.ProgramPwd = "654321";
            sys.OptPwd = "123456";
            sys.VoxLv = 4;
            sys.VoxDelay = 6;
            sys.Tail = 7;
            sys.Beep = 1;
            sys.Jmp = 3;
            sys.Pd = 9;
            sys.Testjump = 1;
            sys.Testmode = 2;
            sys.Noise_Cancellation = 1;
            sys.PF1Short = 1;
            sys.PF1Long = 2;
            sys.PF2Short = 3;
            sys.PF2Long = 4;
            sys.PF3Short = 5;
            sys.PF3Long = 6;
            sys.Frequency_measuring_code_1_1 = "00a1b2c3";
            sys.Frequency_measuring_code_16_2 = "12345678";

            string path = Path.GetTempFileName();
            using (FileStream stream = File.Create(path))
            {
                Assert.True(new FileTools().save(stream, dat));
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            Assert.Equal("AT", doc.DocumentElement.Name);

            DataApplication back = new DataApplication();
            Assert.True(new FileTools().read(path, back));
            Assert.Equal(new object[] { 1, "SN0123456789", "V1.02", 2, "HELLO", 1 },
                new object[] { back.dataRadioInfo.Model, back.dataRadioInfo.SerialNumber, back.dataRadioInfo.SoftwareVersion,
                    back.dataRadioInfo.FrequencyBand, back.dataRadioInfo.Embeddedinformation, back.dataRadioInfo.JmpFreq });
            for (int i = 0; i < 16; i++)
            {
                DataChannelInfo a = dat.dataChannelInfor[i];
                DataChannelInfo b = back.dataChannelInfor[i];
                Assert.Equal(new object[] { a.ChannelID, a.RxFreq, a.TxFreq, a.RxCtsDcs, a.TxCtsDcs, a.PowerMode, a.BandWide, a.ScanAdd, a.BusyLock, a.JmpFreq, a.Detected_Code },
                    new object[] { b.ChannelID, b.RxFreq, b.TxFreq, b.RxCtsDcs, b.TxCtsDcs, b.PowerMode, b.BandWide, b.ScanAdd, b.BusyLock, b.JmpFreq, b.Detected_Code });
            }
            DataSystemInfo r = back.dataSysInfor;
            Assert.Equal(new object[] { 5, 2, 3, 1, 2, "654321", "123456", 4, 6, 7, 1, 3, 9, 1, 2, 1, 1, 2, 3, 4, 5, 6, "00a1b2c3", "", "12345678" },
                new object[] { r.Sql, r.Voice, r.ToT, r.Save, r.Scanmode, r.ProgramPwd, r.OptPwd, r.VoxLv, r.VoxDelay, r.Tail, r.Beep,
                    r.Jmp, r.Pd, r.Testjump, r.Testmode, r.Noise_Cancellation, r.PF1Short, r.PF1Long, r.PF2Short, r.PF2Long, r.PF3Short,
                    r.PF3Long, r.Frequency_measuring_code_1_1, r.Frequency_measuring_code_8_2, r.Frequency_measuring_code_16_2 });
        }

        [Fact]
        public void OpeningAFileThatIsNotXmlFailsAndKeepsTheData()
        {
            DataApplication dat = new DataApplication();
            dat.dataSysInfor.Sql = 4;
            dat.dataChannelInfor[0].RxFreq = "438.500000";

            Assert.False(new FileTools().read(tempFile("这不是XML文件"), dat));
            Assert.Equal(4, dat.dataSysInfor.Sql);
            Assert.Equal("438.500000", dat.dataChannelInfor[0].RxFreq);
        }

        [Fact]
        public void SystemElementWithoutNoiseCancellationOpensWithZero()
        {
            DataApplication dat = new DataApplication();
            dat.dataSysInfor.Noise_Cancellation = 1;
            string path = tempFile("<?xml version=\"1.0\"?><AT><系统参数 静噪等级=\"3\" 语音播报=\"0\" 发射超时=\"0\" 省电功能=\"0\" "
                + "扫描模式=\"0\" 新编程密码=\"\" 编程密码=\"\" 声控等级=\"0\" 声控延时=\"0\" 尾音消除=\"0\" 提示音=\"0\" 跳频=\"0\" "
                + "判断=\"0\" 测频跳频=\"0\" 测频模式=\"0\" /></AT>");

            Assert.True(new FileTools().read(path, dat));
            Assert.Equal(3, dat.dataSysInfor.Sql);
            Assert.Equal(0, dat.dataSysInfor.Noise_Cancellation);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CPS_NoneDisplay.Data;
using CPS_NoneDisplay.Forms;
using CPS_NoneDisplay.Stubs;
using Xunit;

//WriFreq 的 pIdx 和 FormSystemInfo.systemInfoDat 是静态的，测试不能并行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CPS_NoneDisplay.Tests
{
    //一对 socat 虚拟串口：程序用 A，对讲机模拟器用 B（model 为 null 时 B 上没有对讲机）
    class RadioLink : IDisposable
    {
        public string PortA;
        public string PortB;
        public RadioStub Radio;
        public MySerialPort Sp = new MySerialPort();
        public List<string> ComStates = new List<string>();
        private Process socat;
        private string dir;

        public RadioLink(string model = "M836PJW", int band = 0, string password = "")
        {
            dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            PortA = Path.Combine(dir, "A");
            PortB = Path.Combine(dir, "B");
            socat = Process.Start("socat", "pty,raw,echo=0,link=" + PortA + " pty,raw,echo=0,link=" + PortB);
            for (int i = 0; i < 100 && !(File.Exists(PortA) && File.Exists(PortB)); i++)
            {
                Thread.Sleep(50);
            }
            if (model != null)
            {
                Radio = new RadioStub(PortB, model, band, "V1.00", password);
                Radio.Start();
            }
        }

        //和 FormMain 一样：串口未打开时用 WriFreq 的 ConfigComPort 打开，设置系统参数，订阅两个事件
        public WriFreq Job(DataApplication data, WRIFREQ_DIR dir)
        {
            WriFreq wf = new WriFreq(Sp, data, dir);
            if (Sp.IsOpen == false)
            {
                wf.ConfigComPort(PortA);
            }
            FormSystemInfo.systemInfoDat = data.dataSysInfor;
            wf.rwstate += delegate { };
            wf.comstate += delegate (string portName) { ComStates.Add(portName); };
            return wf;
        }

        //有时限地运行，出错时测试失败而不是挂起
        public static RESULT_STATE Run(Func<RESULT_STATE> doIt)
        {
            Task<RESULT_STATE> task = Task.Run(doIt);
            Assert.True(task.Wait(TimeSpan.FromSeconds(60)), "操作没有结束");
            return task.Result;
        }

        public void Dispose()
        {
            if (Radio != null)
            {
                Radio.Stop();
            }
            Sp.Close();
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(dir, true);
        }
    }
}

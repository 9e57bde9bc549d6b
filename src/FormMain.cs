/*
 * Main window that drives file load/save and radio read/write jobs over a serial port. Each radio
 * job builds a new WriFreq around the shared port and the current data, runs DoIt or DoIt1 on a
 * background thread, and posts the result back to the UI thread. While a job runs, the command
 * buttons are disabled and a timer polls the job's counters to move the progress bar. A successful
 * full read replaces the whole data object, and the system-parameter dialog is pointed at its new
 * system section.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using CPS_NoneDisplay.Data;

namespace CPS_NoneDisplay.Forms
{
    class FormMain : Form
    {
        private DataApplication data = new DataApplication();
        private FileTools fileTools = new FileTools();
        private MySerialPort sp = new MySerialPort();
        /// <summary>
        /// Holds the most recent job; the progress timer reads its counters.
        /// </summary>
        private WriFreq wf = null;

        private FlowLayoutPanel panelCommand = new FlowLayoutPanel();
        private Label labelState = new Label();
        private ProgressBar progressBar = new ProgressBar();
        private System.Windows.Forms.Timer timerProgress = new System.Windows.Forms.Timer();
        //按RESULT_STATE的顺序
        private string[] resultText = { "成功", "失败：通信中断", "失败：数据错误", "失败：机型不匹配",
            "失败：频段不匹配", "失败：密码错误", "失败：未连接到对讲机" };

        public FormMain()
        {
            Text = "M836PJW/M836PMW 写频软件";
            ClientSize = new Size(620, 110);
            panelCommand.Dock = DockStyle.Fill;
            addCommand("打开", new EventHandler(buttonOpen_Click));
            addCommand("保存", new EventHandler(buttonSave_Click));
            addCommand("读频", delegate { startRadioJob("读频", WRIFREQ_DIR.DIR_READ, false); });
            addCommand("写频", delegate { startRadioJob("写频", WRIFREQ_DIR.DIR_WRITE, false); });
            addCommand("读对讲机信息", delegate { startRadioJob("读对讲机信息", WRIFREQ_DIR.DIR_READ, true); });
            addCommand("写对讲机信息", delegate { startRadioJob("写对讲机信息", WRIFREQ_DIR.DIR_WRITE, true); });
            addCommand("系统参数", new EventHandler(buttonSystemInfo_Click));
            labelState.Dock = DockStyle.Bottom;
            labelState.Text = "串口：未打开";
            progressBar.Dock = DockStyle.Bottom;
            // The fill panel is added first because docking is laid out from the last-added
            // control back. The label therefore takes the bottom edge, the progress bar sits above
            // it, and the panel fills what is left.
            Controls.AddRange(new Control[] { panelCommand, progressBar, labelState });
            timerProgress.Interval = 200;
            timerProgress.Tick += new EventHandler(timerProgress_Tick);

            // Shares this exact object with the system-parameter dialog, so edits made there land
            // directly in data.
            FormSystemInfo.systemInfoDat = data.dataSysInfor;
        }

        private void addCommand(string text, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            button.AutoSize = true;
            button.Click += click;
            panelCommand.Controls.Add(button);
        }

        private void buttonOpen_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "XML文件|*.xml|所有文件|*.*";
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                // read receives the current data object; only a false return is reported.
                if (fileTools.read(dlg.FileName, data) == false)
                {
                    MessageBox.Show("打开文件失败");
                }
            }
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "XML文件|*.xml";
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                // The using block closes the stream even when save returns false.
                using (Stream stream = dlg.OpenFile())
                {
                    if (fileTools.save(stream, data) == false)
                    {
                        MessageBox.Show("保存文件失败");
                    }
                }
            }
        }

        private void buttonSystemInfo_Click(object sender, EventArgs e)
        {
            new FormSystemInfo().ShowDialog(this);
        }

        //对讲机操作在后台线程中进行，DoIt会一直查询串口直到结束
        private void startRadioJob(string name, WRIFREQ_DIR dir, bool isRadioInfo)
        {
            string[] comPortMap = SerialPort.GetPortNames();
            // Returns before any job is created, so the buttons stay enabled.
            if (comPortMap.Length == 0)
            {
                MessageBox.Show("未找到串口");
                return;
            }
            wf = new WriFreq(sp, data, dir);
            //端口搜索从GetPortNames的第1项之后开始，第0项应是当前串口
            if (sp.IsOpen == false)
            {
                wf.ConfigComPort(comPortMap[0]);
            }
            wf.rwstate += new RWState(wf_rwstate);
            wf.comstate += new comState(wf_comstate);
            // Shows the port name at once; BeginInvoke only queues the label update, even on the
            // UI thread.
            wf_comstate(sp.PortName);
            panelCommand.Enabled = false;
            // The bar's maximum is taken from total1; the timer clamps to it.
            progressBar.Maximum = wf.total1;
            progressBar.Value = 0;
            timerProgress.Start();

            // Captured in a local so the thread keeps working on this job's object.
            WriFreq job = wf;
            Thread thread = new Thread(delegate ()
            {
                RESULT_STATE result = isRadioInfo ? job.DoIt1() : job.DoIt();
                // endRadioJob must run on the UI thread because it touches controls and replaces
                // data.
                BeginInvoke(new MethodInvoker(delegate { endRadioJob(name, job, isRadioInfo, result); }));
            });
            // A background thread does not keep the process alive if the window is closed mid-job.
            thread.IsBackground = true;
            thread.Start();
        }

        private void endRadioJob(string name, WriFreq job, bool isRadioInfo, RESULT_STATE result)
        {
            timerProgress.Stop();
            panelCommand.Enabled = true;
            string text = name + resultText[(int)result];
            if ((result == RESULT_STATE.SUCCESS) && (job.opDir == WRIFREQ_DIR.DIR_READ))
            {
                if (isRadioInfo)
                {
                    //DoIt1只读序列号和嵌入信息
                    data.dataRadioInfo.SerialNumber = job.bufForData.dataRadioInfo.SerialNumber;
                    data.dataRadioInfo.Embeddedinformation = job.bufForData.dataRadioInfo.Embeddedinformation;
                    // Trailing NUL characters are trimmed only for display; the stored strings
                    // keep them.
                    text += "\n序列号：" + data.dataRadioInfo.SerialNumber.TrimEnd('\0')
                        + "\n嵌入信息：" + data.dataRadioInfo.Embeddedinformation.TrimEnd('\0');
                }
                else
                {
                    // The old object is dropped, so the dialog's shared reference has to be
                    // updated on the next line.
                    data = job.bufForData;
                    FormSystemInfo.systemInfoDat = data.dataSysInfor;
                }
            }
            MessageBox.Show(text);
        }

        private void timerProgress_Tick(object sender, EventArgs e)
        {
            // Math.Min keeps Value at or below Maximum (total1), since ProgressBar throws for a
            // value above its Maximum.
            progressBar.Value = Math.Min(wf.total, wf.total1);
        }

        private void wf_comstate(string portName)
        {
            // Marshals to the UI thread because this handler may be raised from the job thread.
            BeginInvoke(new MethodInvoker(delegate { labelState.Text = "串口：" + portName; }));
        }

        private void wf_rwstate(STATE state, string portName)
        {
            BeginInvoke(new MethodInvoker(delegate { labelState.Text = "串口：" + portName + "  状态：" + state; }));
        }
    }
}

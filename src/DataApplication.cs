/*
 * Holds the in-memory model of one radio's programmable settings: radio identity, 16 channels,
 * system parameters and DTMF options. DataApplication owns one instance of each part and builds
 * them all in its constructor, so none of its fields starts out null. The other classes are plain
 * field holders whose strings default to empty text (channel tone fields default to "Off") and
 * whose numbers default to zero. The main form keeps one DataApplication and, after a successful
 * full read from the radio, replaces it with the object the read filled.
 */
namespace CPS_NoneDisplay.Data
{
    class DataApplication
    {
        //写频时写入0x3C0-0x3DF的固定数据（内容未给出，按擦除状态0xFF）
        public static byte[] data03c0 = {
            0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF,
            0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };

        public DataRadioInfo dataRadioInfo;
        /// <summary>
        /// Always 16 entries after construction; each entry is a separate object, so editing one
        /// channel never changes another.
        /// </summary>
        public DataChannelInfo[] dataChannelInfor;
        public DataSystemInfo dataSysInfor;
        public DataDTMF dataDtmf;

        /// <summary>
        /// Builds every part up front so callers can read any field right away without null checks.
        /// </summary>
        public DataApplication()
        {
            dataRadioInfo = new DataRadioInfo();
            dataChannelInfor = new DataChannelInfo[16];
            for (int i = 0; i < 16; i++)
            {
                dataChannelInfor[i] = new DataChannelInfo();
                // ChannelID holds the 1-based position as text, e.g. i = 0 gives "1" and i = 15
                // gives "16".
                dataChannelInfor[i].ChannelID = (i + 1).ToString();
            }
            dataSysInfor = new DataSystemInfo();
            dataDtmf = new DataDTMF();
        }
    }

    //对讲机信息
    class DataRadioInfo
    {
        public int Model;
        public int FrequencyBand;
        public int JmpFreq;
        /// <summary>
        /// These strings start empty rather than null, so string calls such as TrimEnd on them do
        /// not fail before any read.
        /// </summary>
        public string SerialNumber = "";
        public string SoftwareVersion = "";
        public string Embeddedinformation = "";
    }

    //信道数据，空信道的接收频率为""，无亚音为"Off"
    class DataChannelInfo
    {
        public string ChannelID = "";
        public string RxFreq = "";
        public string TxFreq = "";
        public string RxCtsDcs = "Off";
        public string TxCtsDcs = "Off";
        public int PowerMode;
        public int BandWide;
        public int ScanAdd;
        public int BusyLock;
        public int JmpFreq;
        public int Detected_Code;
        public int Cepstrum;
        public int EscapeNet;
        public int SqueryMode;
        public int Compand;
        public int Scram;
        public int AutoCall;
    }

    //系统参数
    class DataSystemInfo
    {
        public int Sql;
        public int Voice;
        public int ToT;
        public int Save;
        public int Scanmode;
        public int VoxLv;
        public int VoxDelay;
        public int Tail;
        public int Beep;
        public int Jmp;
        public int Pd;
        public int Testjump;
        public int Testmode;
        public int Noise_Cancellation;
        public int PF1Short;
        public int PF1Long;
        public int PF2Short;
        public int PF2Long;
        public int PF3Short;
        public int PF3Long;
        public int TOTAlarm;
        public int TOTKeyAgain;
        public int ToTResume;
        public int PriorCh;
        /// <summary>
        /// Both passwords start as empty strings until a file load or radio read fills them.
        /// </summary>
        public string ProgramPwd = "";
        public string OptPwd = "";
        public string Last_set_time = "";
        /// <summary>
        /// Sixteen numbered pairs, one _1/_2 pair for each index from 1 to 16, matching the channel
        /// count.
        /// </summary>
        public string Frequency_measuring_code_1_1 = "";
        public string Frequency_measuring_code_1_2 = "";
        public string Frequency_measuring_code_2_1 = "";
        public string Frequency_measuring_code_2_2 = "";
        public string Frequency_measuring_code_3_1 = "";
        public string Frequency_measuring_code_3_2 = "";
        public string Frequency_measuring_code_4_1 = "";
        public string Frequency_measuring_code_4_2 = "";
        public string Frequency_measuring_code_5_1 = "";
        public string Frequency_measuring_code_5_2 = "";
        public string Frequency_measuring_code_6_1 = "";
        public string Frequency_measuring_code_6_2 = "";
        public string Frequency_measuring_code_7_1 = "";
        public string Frequency_measuring_code_7_2 = "";
        public string Frequency_measuring_code_8_1 = "";
        public string Frequency_measuring_code_8_2 = "";
        public string Frequency_measuring_code_9_1 = "";
        public string Frequency_measuring_code_9_2 = "";
        public string Frequency_measuring_code_10_1 = "";
        public string Frequency_measuring_code_10_2 = "";
        public string Frequency_measuring_code_11_1 = "";
        public string Frequency_measuring_code_11_2 = "";
        public string Frequency_measuring_code_12_1 = "";
        public string Frequency_measuring_code_12_2 = "";
        public string Frequency_measuring_code_13_1 = "";
        public string Frequency_measuring_code_13_2 = "";
        public string Frequency_measuring_code_14_1 = "";
        public string Frequency_measuring_code_14_2 = "";
        public string Frequency_measuring_code_15_1 = "";
        public string Frequency_measuring_code_15_2 = "";
        public string Frequency_measuring_code_16_1 = "";
        public string Frequency_measuring_code_16_2 = "";
    }

    //DTMF参数
    class DataDTMF
    {
        public int SpeedSendDtmf;
        public int DtmfPreloadTime;
        public int FirstWordTime;
        public int FirstWordDelayTime;
        public int SideTone;
        public int RemoteKillType;
        public int AutoResponse;
        public int CallGroupWord;
        public int AutoResetTime;
    }
}

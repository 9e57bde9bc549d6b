/*
 * Declares the shared enums and delegates for radio jobs: the transfer direction, protocol steps,
 * job results and tone types. It also declares a small holder that keeps a port, radio info and
 * direction.
 */
namespace CPS_NoneDisplay.Data
{
    enum WRIFREQ_DIR
    {
        DIR_READ,
        DIR_WRITE
    }

    enum STATE
    {
        STATE_HANDSHAKE1,
        STATE_HANDSHAKE2,
        STATE_HANDSHAKE3,
        STATE_HANDSHAKE4,
        STATE_HANDSHAKE5,
        STATE_READ1,
        STATE_READ2,
        STATE_READ3,
        STATE_READ4,
        STATE_READR1,
        STATE_READR3,
        STATE_READR4,
        STATE_WRITE1,
        STATE_WRITE2,
        STATE_WRITE3,
        STATE_WRITE4
    }

    /// <summary>
    /// The member order must match FormMain's resultText array, which is indexed by this value.
    /// </summary>
    enum RESULT_STATE
    {
        SUCCESS,
        FAIL,
        ILLEGAL_DATA,
        ILLEAGE_MODEL,
        ILLEAGE_FREDBAND,
        ILLEAGE_PWD,
        ILLEAGE_HANDSHAKE
    }

    enum SUBAUDIO_TYPE
    {
        CTCSS,
        CDCSS
    }

    /// <summary>
    /// Signatures of the port-name and step events that FormMain subscribes to on each job.
    /// </summary>
    delegate void comState(string portName);
    delegate void RWState(STATE state, string portName);

    //握手时创建，只保存传入的串口、对讲机信息和方向
    class WriFreq1
    {
        private MySerialPort sp;
        private DataRadioInfo dataRadioInfo;
        private WRIFREQ_DIR opDir;

        /// <summary>
        /// Stores the references passed in; no port activity happens here.
        /// </summary>
        public WriFreq1(MySerialPort sP, DataRadioInfo data, WRIFREQ_DIR dir)
        {
            sp = sP;
            dataRadioInfo = data;
            opDir = dir;
        }
    }
}

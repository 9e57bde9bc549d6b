/*
 * Reads or writes a radio's memory over a serial port, using a polled, framed command protocol.
 * handShake sends a connect frame, checks the reply text and model string, and sends a password
 * frame. Then 8-byte blocks are requested or sent one address at a time, and a finishing command
 * ends the session. DoIt walks the whole address map through readInfo or writeInfo, while DoIt1
 * covers the four blocks from 0x3E0 to 0x3F8 through readInfo1 or writeInfo1. Every step loop
 * spins on flagTransmitting and the state field, while a 600 ms timer on another thread counts
 * down timesForRetry, resends the handshake, moves to the next port name or clears
 * flagTransmitting to abort; paired explain and load helpers convert between radio bytes and the
 * values in bufForData (read) and appData (write).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO.Ports;
using System.Timers;
using System.Windows.Forms;
using CPS_NoneDisplay.Forms;

namespace CPS_NoneDisplay.Data
{
    /// <summary>
    /// One instance carries out one transfer. eepAddr, eepAddr1, numOfChannel, total, progressV and
    /// the address bytes inside read_cmd and read_cmd2 only move forward and are never set back.
    /// The password bytes written into the check frames also stay in those arrays after the call,
    /// so a second run on the same object starts from where the first one stopped.
    /// </summary>
    class WriFreq
    {
        private MySerialPort sP = null;
        /// <summary>
        /// Created and started by TimerInit. Its Elapsed handler runs on a thread-pool thread, not
        /// on the thread running DoIt, and talks to the polling loops only through flagRetry,
        /// timesForRetry, state, pIdx and flagTransmitting.
        /// </summary>
        private System.Timers.Timer timer;
        private bool writenext;
        //timer
        private void TimerInit()
        {
            // Builds the retry clock at construction, so it is already ticking before DoIt or
            // DoIt1 is called.
            timer = new System.Timers.Timer();

            // 600 ms per tick. With timesForRetry at 3, the third tick without progress gives up,
            // so a step gets between 1.2 and 1.8 seconds, depending on where in the tick cycle its
            // counter was last reset.
            timer.Interval = 600;
            timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
            timer.AutoReset = true;
            // Ticks that arrive before DoIt runs can only clear flagTransmitting, which DoIt sets
            // again; handShake resets the counters before its first wait.
            timer.Enabled = true;
        }
        private DataApplication dataApplication = new DataApplication();
        //data
        private byte counts = 0;
        public bool model_pd = true;
        private bool single_comport = true;
        /// <summary>
        /// Public progress value that starts at 96. In writeInfo, WRITE3 and WRITE4 each spend one
        /// pass raising it by 2 before doing their real work, so it reads 100 by the time the
        /// finishing reply is awaited.
        /// </summary>
        public int progressV = 96;

        /// <summary>
        /// These lengths are set in HANDSHAKE2: to the command-frame lengths when the reply has the
        /// long form, or to 0 when it starts with 0x0f. Every later reply is indexed past this many
        /// bytes. In the long form a read reply carries its eight data bytes at indexes 14 to 21;
        /// in the short form they sit at 7 to 14.
        /// </summary>
        private int handshake_cmd_len = 0;
        private int handshakeQ75_cmd_len = 0;

        private int read_cmd_total_len = 0;
        private int read_checkkey_cmd_len = 0;
        private int read_finish_cmd_len = 0;
        private int read_ok_len = 0;

        private int readQ75_cmd_total_len = 0;
        private int write_cmd_total_len = 0;
        private int write_checkkey_cmd_len = 0;
        private int write_finish_cmd_len = 0;

        private int writeQ75_radio_len = 0;
        private int writeQ75_cmd_total_len = 0;
        private int writeQ75_next_len = 0;

        /// <summary>
        /// Outgoing frame built by Composition_Package: the command bytes, a length byte and 0x81
        /// at indexes 1 and 2, and a XOR checksum after the last byte. Callers send Length + 1
        /// bytes from it, so a command can have at most 99 bytes.
        /// </summary>
        private byte[] send_data_package = new byte[100];

        /// <summary>
        /// Request frame for readInfo. Bytes 4 and 5 hold the block address, high byte first, and
        /// are rewritten after each block, so the array keeps the last address that was asked for.
        /// </summary>
        private byte[] read_cmd = { 0x24, 0x06, 0x81, 0x52, 0x00, 0x00, 0x08 };         //0x0000
        /// <summary>
        /// Request frame for readInfo1, kept in step with eepAddr1 and starting at 0x03E0.
        /// </summary>
        private byte[] read_cmd2 = { 0x24, 0x06, 0x81, 0x52, 0x03, 0xe0, 0x08 };        //0x03e0

        private byte[] buf1 = new byte[8];

        //read cmd

        private byte[] handshake = { 0x24, 0x0B, 0x81, 0x02, 0x43, 0x4F, 0x4E, 0x4E, 0x45, 0x43, 0x54, 0x02 };
        /// <summary>
        /// Check frame for reading. In DoIt runs, HANDSHAKE4 overwrites bytes 4 to 9 in place with
        /// the operator password padded with zeros. DoIt1 sends whatever those bytes hold at the
        /// time.
        /// </summary>
        public byte[] checkkey_read = { 0x24, 0x09, 0x81, 0x52, 0x58, 0x59, 0x40, 0x31, 0x36, 0x00 };
        /// <summary>
        /// Check frame for writing, filled and sent the same way as checkkey_read.
        /// </summary>
        private byte[] checkkey_write = { 0x24, 0x09, 0x81, 0x57, 0x58, 0x59, 0x40, 0x31, 0x36, 0x00 };

        /// <summary>
        /// Finishing commands. Each is answered with 0x06 at index Length + 3 in the long form,
        /// which is index 10 for these 7-byte frames.
        /// </summary>
        private byte[] read_finish_cmd = { 0x24, 0x06, 0x81, 0x52, 0x45, 0x4E, 0x44 };
        private byte[] write_finish_cmd = { 0x24, 0x06, 0x81, 0x57, 0x45, 0x4E, 0x44 };
        //Q75

        private byte[] readQ75_cmd = { 0x52, 0x00, 0x00, 0x10 };      //0x0000
        private byte[] readQ75_cmd2 = { 0x52, 0x02, 0xf0, 0x10 };      //0x02f0
        private byte[] bufQ1 = new byte[16];

        private byte[] handshakeQ75 = { 0x50, 0x52, 0x58, 0x55, 0x52, 0x41, 0x4D };
        public byte[] checkkey_readQ75 = { 0x52, 0x02, 0xf0, 0x10 };
        //write cmd
        private byte[] writeQ75_radio = { 0x02 };

        private byte[] writeQ75_next = { 0x06 };
        private byte[] readQ75_ok = { 0x06 };
        private byte[] readQ75_finish_cmd = { 0x45 };
        private byte[] datQ1 = {0x57,0x00,0x00,0x10,0xff,0xff,0xff,0xff,0xff,0xff,
            0xff,0xff,0xff,0xff,0xff,0xff,0xff,0xff,0xff,0xff };
        private byte[] datQ2 = {0x57,0x00,0x00,0x10,0xff,0xff,0xff,0xff,0xff,0xff,
            0xff,0xff,0xff,0xff,0xff,0xff,0xff,0xff,0xff,0xff };

        /// <summary>
        /// Write template that no shown statement changes. After each acknowledged block, writeInfo
        /// and writeInfo1 copy it over dat2, so payload bytes that a case leaves untouched go out
        /// as 0xFF instead of as leftovers from the previous block. It also sets the address bytes
        /// back to 0.
        /// </summary>
        private byte[] dat1 = { 0x24, 0x0D, 0x01, 0x57, 0x00, 0x00, 0x08, 0xFF, 0xFF, 0xFF, 
            0xFF, 0xFF, 0xFF, 0xFF, 0xFF };//0x0000
        /// <summary>
        /// Working write frame. Bytes 4 and 5 take the address and bytes 7 to 14 the eight payload
        /// bytes. Composition_Package replaces bytes 1 and 2, so the frame sent carries 14 at byte
        /// 1, whatever this array holds there.
        /// </summary>
        private byte[] dat2 = { 0x24, 0x0D, 0x01, 0x57, 0x00, 0x00, 0x08, 0xFF, 0xFF, 0xFF, 
            0xFF, 0xFF, 0xFF, 0xFF, 0xFF };

        private byte[] TableEndCommunication = { 0x45, 0x4E, 0x44, 0x23 };
        /// <summary>
        /// Every read drains all waiting bytes into this buffer from index 0, so the offsets
        /// checked afterwards count from the first byte not yet consumed. HANDSHAKE3 and HANDSHAKE4
        /// still take the model and version text from the handshake reply held here, so nothing may
        /// read the port between HANDSHAKE2 and HANDSHAKE4.
        /// </summary>
        private byte[] bufForReceiveData = new byte[206];
        /// <summary>
        /// Receives everything decoded. It is a fresh DataApplication in read mode and the caller's
        /// object in write mode. In write mode, HANDSHAKE4 therefore stores the radio's version
        /// string into the caller's data through explainRadioVersion.
        /// </summary>
        public DataApplication bufForData = null;
        /// <summary>
        /// Source of every value written and of the band compared in setRadioInfo2; it is the
        /// caller's object in both modes.
        /// </summary>
        private DataApplication appData = null;
        /// <summary>
        /// Only its dataRadioInfo is used, handed to WriFreq1 in HANDSHAKE3.
        /// </summary>
        private DataApplication dataApp = new DataApplication();

        /// <summary>
        /// Static, so shared by every instance. A read keeps the last block that was not 0xFF here.
        /// loadLastSetTime refills both halves from the clock before writeInfo sends 0x228 and
        /// 0x230.
        /// </summary>
        private static byte[] lastsettime1 = new byte[8];
        private static byte[] lastsettime2 = new byte[8];

        /// <summary>
        /// Address of the next block in readInfo and writeInfo. It starts at 0 and moves in steps
        /// of 8, jumping from 0x100 to 0x200, and from 0x2B8 to 0x3E0 when reading or to 0x3C0 when
        /// writing.
        /// </summary>
        public ushort eepAddr = 0;
        /// <summary>
        /// Address of the next block in readInfo1 and writeInfo1, running from 0x3E0 to 0x3F8.
        /// </summary>
        public ushort eepAddr1 = 0x03e0;
        /// <summary>
        /// Index into dataChannelInfor. Both channel loops advance it on each block whose address
        /// has bit 3 set, so 0x000 to 0x0FF covers channels 0 to 15 at two 8-byte blocks each. The
        /// data object needs at least 16 channel entries.
        /// </summary>
        private int numOfChannel = 0;
        /// <summary>
        /// Set to 1 by DoIt1 and 2 by DoIt. HANDSHAKE4 uses it to choose between sending the check
        /// frames as they are and first filling in the operator password and checking the band.
        /// </summary>
        private int radioinfo1 = 0;

        /// <summary>
        /// Every frame goes through this port. During the handshake, Timer_Elapsed may close it and
        /// reopen it under another port name.
        /// </summary>
        public MySerialPort sp = null;
        /// <summary>
        /// Fixed by the constructor. It selects the read or write branch in the handshake and in
        /// DoIt and DoIt1.
        /// </summary>
        public WRIFREQ_DIR opDir = WRIFREQ_DIR.DIR_READ;                       
        /// <summary>
        /// Current step of whichever loop is running. The timer reads it to tell a handshake wait
        /// (HANDSHAKE2) from any other step, and may set it back to HANDSHAKE1.
        /// </summary>
        public STATE state = STATE.STATE_HANDSHAKE1;
        /// <summary>
        /// Loop condition of handShake and of all four step loops. DoIt and DoIt1 set it. It is
        /// cleared by the timer on timeout, by some final steps on success, and by the write-mode
        /// model check and the password check.
        /// </summary>
        public bool flagTransmitting = false;
        /// <summary>
        /// Set by a timer tick while the tick is being handled. The step loops skip their switch
        /// while it is true, and the read and write loops clear it again on their next pass.
        /// </summary>
        private bool flagRetry = false;
        private bool flagReadProtocol = false;
        /// <summary>
        /// Ticks left before a timeout. Each step that makes progress resets it: to 3, or to 2
        /// after an acknowledged block in writeInfo.
        /// </summary>
        private int timesForRetry = 3;
        /// <summary>
        /// Static index into SerialPort.GetPortNames, shared by all instances. handShake resets it
        /// to 0 and the timer increments it before use, so the first name tried after a timeout is
        /// the second one in the list.
        /// </summary>
        private static int pIdx = 0;
        /// <summary>
        /// setRadioInfo2 sets this to 1, and nothing in this class sets it back. Only the write
        /// branch of DoIt's handshake checks it.
        /// </summary>
        private int freqBandMismatch = 0;
        private int jmp = 0;

        /// <summary>
        /// 58 is the number of times total is incremented in a full readInfo or writeInfo pass.
        /// Each pass has 59 blocks (32 channel, 23 system, 4 in the last area), and the last block
        /// is not counted.
        /// </summary>
        public int total1 = 58;
        public int total2 = 58;
        public int total = 0;

        private WriFreq1 wF1 = null;
        /// <summary>
        /// Maps a code to its character for DTMF data: 0 to 9 are digits, 10 to 13 are 'A' to 'D',
        /// 14 is '*' and 15 is '#'. setDTMFWord2Hex encodes with the same codes. A code of 16 or
        /// more throws an index error, which the callers' catch blocks absorb.
        /// </summary>
        private char[] TABLE_DTMF_WORD = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 
                                                 'A', 'B', 'C', 'D', '*', '#' };
        /// <summary>
        /// Maps a nibble to a lowercase hex digit, for explainFreqMeasureCode.
        /// </summary>
        private char[] number_Table = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 
                                              'a', 'b', 'c', 'd', 'e', 'f' };

        /// <summary>
        /// Read mode decodes into a new DataApplication and keeps the caller's object as appData.
        /// Write mode uses the caller's object for both fields. The retry timer starts here, at
        /// construction.
        /// </summary>
        public WriFreq(MySerialPort sP, DataApplication data, WRIFREQ_DIR dir)
        {
            sp = sP;
            if (dir == WRIFREQ_DIR.DIR_READ)
            {
                appData = data;
                bufForData = new DataApplication();
                opDir = WRIFREQ_DIR.DIR_READ;
            }
            else
            {
                bufForData = data;
                appData = data;
                opDir = WRIFREQ_DIR.DIR_WRITE;
            }
            TimerInit();
        }
        /// <summary>
        /// Raised only by Timer_Elapsed, with the name of the port it has just opened.
        /// </summary>
        public event comState comstate;             //comstate为事件
        /// <summary>
        /// Raised in HANDSHAKE2 with the current state and port name. It is invoked directly, so
        /// DoIt needs a subscriber; without one the call throws, and DoIt reports that as
        /// ILLEGAL_DATA.
        /// </summary>
        public event RWState rwstate;               //definition of callback function
        /// <summary>
        /// XORs buf[offset] through buf[len] inclusive, so len is the last index, not a count. For
        /// example, offset 3 and len 6 combine bytes 3, 4, 5 and 6.
        /// </summary>
        private byte xorChecksum(byte[] buf, int offset, int len)
        {
            byte result = buf[offset];

            for (int i = offset + 1; i < len + 1; i++)
            {
                result ^= buf[i];
            }

            return result;
        }
        /// <summary>
        /// Short session over the radio-information blocks: the handshake, then readInfo1 or
        /// writeInfo1 for addresses 0x3E0 to 0x3F8. A handshake failure code is passed through
        /// unchanged, a step loop that returns false becomes FAIL, and any exception becomes
        /// ILLEGAL_DATA.
        /// </summary>
        public RESULT_STATE DoIt1()
        {
            RESULT_STATE result = RESULT_STATE.SUCCESS;
            
            // Makes HANDSHAKE4 send the check frame with the bytes it already holds, skipping the
            // password fill and the band check.
            radioinfo1 = 1;
            flagTransmitting = true;

            try
            {
                if ((result = handShake()) == RESULT_STATE.SUCCESS)
                {
                    if (opDir == WRIFREQ_DIR.DIR_READ)
                    {
                        state = STATE.STATE_READ1;
                        if (readInfo1())
                        {
                            return RESULT_STATE.SUCCESS;
                        }
                        else
                        {
                            return RESULT_STATE.FAIL;
                        }
                    }
                    else		//opDir == DIR_WRITE
                    {
                        state = STATE.STATE_WRITE1;
                        if (writeInfo1())
                        {
                            return RESULT_STATE.SUCCESS;
                        }
                        else
                        {
                            return RESULT_STATE.FAIL;
                        }
                    }
                }
                else
                {
                    return result;
                }
            }
            catch
            {
                // Any exception in the handshake or the step loops ends here. This includes index
                // errors from strings in appData that are too long for their frame fields.
                return RESULT_STATE.ILLEGAL_DATA;
            }
            finally
            {
                // Runs on every exit, so the timer is stopped whatever the outcome; handShake
                // starts it again on the next call.
                timer.Stop();
            }
        }
        /// <summary>
        /// Full session. After the handshake, readInfo or writeInfo walks the whole address map.
        /// The results are reported exactly as in DoIt1.
        /// </summary>
        public RESULT_STATE DoIt()
        {
            RESULT_STATE result = RESULT_STATE.SUCCESS;

            // Makes HANDSHAKE4 fill the check frame with the operator password and, in write mode,
            // check the frequency band first.
            radioinfo1 = 2;
            flagTransmitting = true;

            try
            {
                //  handShake
                if ((result = handShake()) == RESULT_STATE.SUCCESS)
                {
                    if (opDir == WRIFREQ_DIR.DIR_READ)
                    {
                        // readInfo sets state to STATE_READ1 itself, so this value is replaced
                        // before the loop uses it.
                        state = STATE.STATE_READR1;
                        if (readInfo())
                        {
                            return RESULT_STATE.SUCCESS;
                        }
                        else
                        {
                            return RESULT_STATE.FAIL;
                        }
                    }
                    else		//opDir == DIR_WRITE
                    {
                        state = STATE.STATE_WRITE1;
                        if (writeInfo())
                        {
                            return RESULT_STATE.SUCCESS;
                        }
                        else
                        {
                            return RESULT_STATE.FAIL;
                        }
                    }
                }
                else
                {
                    return result;
                }
            }
            catch
            {
                return RESULT_STATE.ILLEGAL_DATA;
            }
            finally
            {
                timer.Stop();
            }
        }
        /// <summary>
        /// Runs HANDSHAKE1 to HANDSHAKE5 until the check frame is acknowledged (SUCCESS), a model,
        /// band or password check fails, or the timer clears flagTransmitting (ILLEAGE_HANDSHAKE).
        /// It also decides the reply layout: the long form sets the frame-length offsets used by
        /// every later step, and the short form sets them to 0.
        /// </summary>
        private RESULT_STATE handShake()
        {
            // Becomes 1 once the leading '$' of the reply has been consumed, so later passes go
            // straight to the length checks. HANDSHAKE1 clears it on every resend.
            int handshake_ok = 0;

            // Reset for each handshake: three ticks per wait, no pending tick, the port search
            // starting from index 0, and no reply parsed yet.
            timesForRetry = 3;
            flagRetry = false;
            pIdx = 0;
            flagReadProtocol = false;

            state = STATE.STATE_HANDSHAKE1;
            // There is no else branch here. While a tick has flagRetry set, this loop only spins
            // until the timer clears it or ends the run.
            while (flagTransmitting)
            {
                if (flagRetry == false)
                {
                    switch (state)
                    {
                        case STATE.STATE_HANDSHAKE1:
                            handshake_ok = 0;
                            // Stopping before the write and starting after it restarts the tick
                            // interval, so the reply gets a full tick before the first count.
                            timer.Stop();
                            Composition_Package(handshake);
                            // Composition_Package makes the frame one byte longer than the command
                            // because of the checksum, hence Length + 1.
                            sp.Write(send_data_package, 0, handshake.Length + 1);
                            state = STATE.STATE_HANDSHAKE2;
                            flagRetry = false;
                            // Each tick that finds the state still at HANDSHAKE2 sets it back to
                            // HANDSHAKE1, so the handshake goes out again. On the third tick
                            // (timesForRetry reaching 0) the timer moves on to the next port.
                            timer.Start();
                            break;
                        case STATE.STATE_HANDSHAKE2:
                            // The '$' is read on its own and not kept; the bulk read below starts
                            // at index 0 with the byte that follows it.
                            if (handshake_ok == 0)
                            {
                                if (sp.BytesToRead > 0)
                                {
                                    sp.Read(bufForReceiveData, 0, 1);
                                    if (bufForReceiveData[0] == '$')
                                    {
                                        handshake_ok = 1;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }
                            // At least 28 bytes means the long form. The checks expect 'CONNECT'
                            // at indexes 3 to 9, where those letters sit in handshake once its
                            // leading '$' is dropped, then a '$' at index 12 (handshake.Length)
                            // and 0x0f at index 13.
                            if (sp.BytesToRead >= 28)
                            {
                                sp.Read(bufForReceiveData, 0, sp.BytesToRead);
                                if ((bufForReceiveData[3] == 'C') && (bufForReceiveData[4] == 'O') && (bufForReceiveData[5] == 'N') &&
                                    (bufForReceiveData[6] == 'N') && (bufForReceiveData[7] == 'E') && (bufForReceiveData[8] == 'C') &&
                                    (bufForReceiveData[9] == 'T') && (bufForReceiveData[handshake.Length] == '$') && (bufForReceiveData[1 + handshake.Length] == 0x0f))
                                {
                                    // From here on, read replies are expected to be 15 + 7 = 22
                                    // bytes. The check reply is 5 + 10 bytes, and write replies
                                    // are 4 or 5 + 15 bytes, because dat2 has 15 bytes.
                                    handshake_cmd_len = handshake.Length;

                                    read_cmd_total_len = read_cmd.Length;
                                    read_checkkey_cmd_len = checkkey_read.Length;
                                    read_finish_cmd_len = read_finish_cmd.Length;

                                    write_cmd_total_len = dat2.Length;
                                    write_checkkey_cmd_len = checkkey_write.Length;
                                    write_finish_cmd_len = write_finish_cmd.Length;

                                    single_comport = true;
                                    state = STATE.STATE_HANDSHAKE3;

                                    // rwstate is raised whether or not the checks passed, and only
                                    // its state argument tells the two cases apart: HANDSHAKE3 on
                                    // a match, HANDSHAKE2 otherwise. On a mismatch the drained
                                    // bytes are lost, and the step waits for a new batch of 16 or
                                    // 28.
                                    rwstate(state,sp.PortName);
                                }
                                else
                                {
                                    rwstate(state, sp.PortName);
                                }
                            }
                            else if (sp.BytesToRead >= 16)
                            {
                                // Between 16 and 27 bytes means the short form. It is accepted
                                // only if its first byte after the '$' is 0x0f, and then all
                                // offsets become 0, so later replies are parsed from their first
                                // byte.
                                sp.Read(bufForReceiveData, 0, sp.BytesToRead);
                                if (bufForReceiveData[0] == 0x0f)
                                {
                                    handshake_cmd_len = 0;

                                    read_cmd_total_len = 0;
                                    read_checkkey_cmd_len = 0;
                                    read_finish_cmd_len = 0;

                                    write_cmd_total_len = 0;
                                    write_checkkey_cmd_len = 0;
                                    write_finish_cmd_len = 0;

                                    single_comport = false;
                                    state = STATE.STATE_HANDSHAKE3;

                                    rwstate(state, sp.PortName);
                                }
                                else
                                {
                                    rwstate(state, sp.PortName);
                                }
                            }
                            break;
                        case STATE.STATE_HANDSHAKE3:
                            //机型查询
                            wF1 = new WriFreq1(sP, dataApp.dataRadioInfo, WRIFREQ_DIR.DIR_READ);
                            int flag_model = 0;
                            System.Text.ASCIIEncoding ascii = new System.Text.ASCIIEncoding();

                            string modelCharsV1 = "M836PJW";
                            string modelCharsV2 = "M836PMW";

                            // model starts from the stored value. In read mode it is only ever set
                            // to 0; in write mode it selects which model string the radio must
                            // report.
                            int model = bufForData.dataRadioInfo.Model;

                            Byte[] modelb1 = Encoding.ASCII.GetBytes(modelCharsV1);
                            Byte[] modelb2 = Encoding.ASCII.GetBytes(modelCharsV2);
                            int mlen1 = modelb1.Length;
                            int mlen2 = modelb2.Length;


                            // Reading accepts either model string. Byte i - 1 is compared, so with
                            // handshake_cmd_len 12 the radio's model text comes from indexes 14 to
                            // 20 of the reply, or 2 to 8 in the short form. A full match of either
                            // string gives model 0, and a mismatch of both returns ILLEAGE_MODEL.
                            if (opDir == WRIFREQ_DIR.DIR_READ)
                            {
                                //检查机器型号（M836PJW/M836PMW）
                                if (flag_model == 0)
                                {
                                    for (int i = handshake_cmd_len + 3; i < handshake_cmd_len + 3 + mlen1; i++)
                                    {
                                        if (modelb1[i - (handshake_cmd_len + 3)] == bufForReceiveData[i - 1])
                                        {
                                            model = 0;
                                        }
                                        else
                                        {
                                            flag_model = 1;
                                            break;
                                        }
                                    }
                                }

                                // flag_model is 1 only when the first string did not match, so the
                                // second comparison runs only in that case.
                                if (flag_model == 1)
                                {
                                    for (int i = handshake_cmd_len + 3; i < handshake_cmd_len + 3 + mlen2; i++)
                                    {
                                        if (modelb2[i - (handshake_cmd_len + 3)] == bufForReceiveData[i - 1])
                                        {
                                            model = 0;
                                        }
                                        else
                                        {
                                            // Unlike the write branch, this return leaves
                                            // flagTransmitting set; the caller's finally block
                                            // still stops the timer.
                                            return RESULT_STATE.ILLEAGE_MODEL;
                                        }
                                    }
                                }

                                // Only a match reaches this line, so a read stores Model 0 here.
                                // readInfo may later raise it to 2 when the password block carries
                                // a nonzero Pd.
                                bufForData.dataRadioInfo.Model = model;
                                state = STATE.STATE_HANDSHAKE4;
                            }
                            else//DIR_WRITE               
                            {
                                //检查机器型号（M836PJW/M836PMW）
                                if (model == 0)
                                {
                                    // Writing checks the radio against the stored model. Model 0
                                    // accepts the first string and, at its first mismatch, becomes
                                    // 1 locally so the second string is tried. Model 1 requires
                                    // the second string. Any other value skips the check. The
                                    // local value is not stored back.
                                    for (int i = handshake_cmd_len + 3; i < handshake_cmd_len + 3 + mlen1; i++)
                                    {
                                        if (modelb1[i - (handshake_cmd_len + 3)] != bufForReceiveData[i - 1])
                                        {
                                            model++;
                                            break;
                                        }
                                    }
                                }

                                // model is 1 here either because it was stored that way or because
                                // of the increment above.
                                if (model == 1)
                                {
                                    for (int i = handshake_cmd_len + 3; i < handshake_cmd_len + 3 + mlen2; i++)
                                    {
                                        if (modelb2[i - (handshake_cmd_len + 3)] != bufForReceiveData[i - 1])
                                        {
                                            //当机型不匹配时，返回错误信息
                                            flagTransmitting = false;
                                            return RESULT_STATE.ILLEAGE_MODEL;
                                        }
                                    }
                                }                              
                                state = STATE.STATE_HANDSHAKE4;
                            }
                            break;
                        case STATE.STATE_HANDSHAKE4:
                            ascii = new System.Text.ASCIIEncoding();
                            // hard has six bytes but the loop fills only five, so hard[5] stays 0
                            // and explainRadioVersion stops after at most five characters. With
                            // handshake_cmd_len 12, the bytes come from indexes 22 to 26 of the
                            // handshake reply; in the short form they come from 10 to 14.
                            Byte[] hard = new byte[6];
                            for (int i = handshake_cmd_len + 3; i < handshake_cmd_len + 8; i++)
                            {
                                hard[i - (handshake_cmd_len + 3)] = bufForReceiveData[i + 8 - 1];
                            }
                            explainRadioVersion(hard);

                            // In DoIt1, setRadioInfo2 may record a band mismatch in write mode,
                            // but this branch sends the check frame without looking at it.
                            if (radioinfo1 == 1)
                            {
                                if (opDir == WRIFREQ_DIR.DIR_READ)
                                {
                                    Composition_Package(checkkey_read);
                                    sp.Write(send_data_package, 0, checkkey_read.Length + 1);
                                }
                                else
                                {
                                    setRadioInfo2(bufForReceiveData, appData.dataRadioInfo);

                                    Composition_Package(checkkey_write);
                                    sp.Write(send_data_package, 0, checkkey_write.Length + 1);
                                }
                            }
                            else
                            {
                                // The password must be at most six ASCII characters. It fills
                                // indexes 4 onward of the check frame, and the rest up to index 9
                                // is zeroed, so '1234' fills 4 to 7 and zeroes 8 and 9. A seventh
                                // character would index past the 10-byte frame and throw, which
                                // DoIt reports as ILLEGAL_DATA.
                                Byte[] pwdb = ascii.GetBytes(FormSystemInfo.systemInfoDat.OptPwd);
                                if (opDir == WRIFREQ_DIR.DIR_READ)
                                {
                                    explainFreqBand(bufForReceiveData);
                                    for (int i = 0; i < pwdb.Length; i++)
                                    {
                                        checkkey_read[i + 4] = pwdb[i];
                                    }
                                    for (int i = 0; i < 6 - pwdb.Length; i++)
                                    {
                                        checkkey_read[pwdb.Length + i + 4] = 0x00;
                                    }

                                    Composition_Package(checkkey_read);
                                    sp.Write(send_data_package, 0, checkkey_read.Length + 1);
                                }
                                else
                                {
                                    // The band check comes before the password is copied. A
                                    // mismatch therefore returns ILLEAGE_FREDBAND without sending
                                    // the check frame, and flagTransmitting is left set.
                                    setRadioInfo2(bufForReceiveData,appData.dataRadioInfo);
                                    if (freqBandMismatch == 1)
                                    {
                                        return RESULT_STATE.ILLEAGE_FREDBAND;
                                    }
                                    for (int i = 0; i < pwdb.Length; i++)
                                    {
                                        checkkey_write[i + 4] = pwdb[i];
                                    }
                                    for (int i = 0; i < 6 - pwdb.Length; i++)
                                    {
                                        checkkey_write[pwdb.Length + i + 4] = 0x00;
                                    }
                                    Composition_Package(checkkey_write);
                                    sp.Write(send_data_package, 0, checkkey_write.Length + 1);
                                }
                            }
                            // The wait for the check reply gets the usual three ticks, counted
                            // from this restart.
                            state = STATE.STATE_HANDSHAKE5;
                            timesForRetry = 3;
                            flagRetry = false;
                            timer.Start();
                        break;
                        case STATE.STATE_HANDSHAKE5:
                        // Waits for 5 + frame length bytes and expects 0x06 (the ASCII ACK code)
                        // at index 3 + length. That is 15 bytes and index 13 in the long form, or
                        // 5 bytes and index 3 in the short form. Any other byte there ends the
                        // session with ILLEAGE_PWD.
                        int check_cmd_len = 0;
                        if (opDir == WRIFREQ_DIR.DIR_READ)
                        {
                            check_cmd_len = read_checkkey_cmd_len;
                        }
                        else
                        {
                            check_cmd_len = write_checkkey_cmd_len;
                        }
                            if (sp.BytesToRead >= 5 + check_cmd_len)
                            {
                                sp.Read(bufForReceiveData, 0, sp.BytesToRead);
                                if (bufForReceiveData[3 + check_cmd_len] == 0x06)
                                {
                                    timesForRetry = 3;
                                    flagRetry = false;
                                    return RESULT_STATE.SUCCESS;
                                }
                                else
                                {
                                    flagTransmitting = false;
                                    return RESULT_STATE.ILLEAGE_PWD;
                                }
                            }
                        break;
                    }
                }
            }
            // Reached only when the timer clears flagTransmitting: either the port list ran out
            // during a handshake wait, or a later handshake step timed out.
            return RESULT_STATE.ILLEAGE_HANDSHAKE;
        }

        /// <summary>
        /// Reads the four blocks from eepAddr1 (0x3E0) through 0x3F8. The first pair gives the
        /// serial number through explainRadioInfo, the second pair the inserted text through
        /// explainInsertData. The finishing command must then be answered with 0x06. It returns
        /// false only when the timer stops the loop.
        /// </summary>
        private bool readInfo1()
        {
            // These locals hide the fields dat1 and dat2 inside this method. dat and dat1 carry
            // each pair of blocks to its decoder.
            Byte[] dat = new Byte[8];
            Byte[] dat1 = new Byte[8];
            Byte[] dat2 = new Byte[8];
            Byte[] dat3 = new Byte[8];

            while (flagTransmitting)
            {
                if (flagRetry == false)
                {
                    switch (state)
                    {
                        case STATE.STATE_READ1:
                            Composition_Package(read_cmd2);
                            sp.Write(send_data_package, 0, read_cmd2.Length + 1);
                            state = STATE.STATE_READ2;
                            timesForRetry = 3;
                            flagRetry = false;
                            break;
                        case STATE.STATE_READ2:
                            // In the long form this waits for 22 bytes and takes the block from
                            // indexes 14 to 21; in the short form it waits for 15 bytes and uses
                            // indexes 7 to 14.
                            if (sp.BytesToRead >= 15 + read_cmd_total_len)
                            {
                                sp.Read(bufForReceiveData, 0, sp.BytesToRead);
                                if (eepAddr1 < 1024)
                                {
                                        if (eepAddr1 == 0x03E0)
                                        {
                                            for (int i = read_cmd_total_len; i < 8 + read_cmd_total_len; i++)
                                            {
                                                dat[i - read_cmd_total_len] = bufForReceiveData[i + 7];
                                            }
                                        }
                                        // The block at 0x3E8 completes the twelve bytes
                                        // explainRadioInfo needs: eight from dat and four from
                                        // dat1.
                                        if (eepAddr1 == 0x03E0 + 0x008)
                                        {
                                            for (int i = read_cmd_total_len; i < 8 + read_cmd_total_len; i++)
                                            {
                                                dat1[i - read_cmd_total_len] = bufForReceiveData[i + 7];
                                            }

                                            explainRadioInfo(dat, dat1);
                                        }

                                        if (eepAddr1 == 0x03E0 + 0x010)
                                        {
                                            for (int i = read_cmd_total_len; i < 8 + read_cmd_total_len; i++)
                                            {
                                                dat[i - read_cmd_total_len] = bufForReceiveData[i + 7];
                                            }
                                        }
                                        else if (eepAddr1 == 0x03E0 + 0x018)
                                        {
                                            for (int i = read_cmd_total_len; i < 8 + read_cmd_total_len; i++)
                                            {
                                                dat1[i - read_cmd_total_len] = bufForReceiveData[i + 7];
                                            }

                                            explainInsertData(dat, dat1); //插入字符串分配
                                        }
                                }
                                // Four requests in all: 0x3E0, 0x3E8, 0x3F0 and 0x3F8. After 0x3F8
                                // the finishing command is sent.
                                if (eepAddr1 < 0x03E0 + 0x018)
                                {
                                    eepAddr1 += 0x008;
                                    // read_cmd2 is changed in place, so both it and eepAddr1 still
                                    // point at 0x3F8 after the run.
                                    read_cmd2[4] = (byte)(eepAddr1 >> 8);
                                    read_cmd2[5] = (byte)eepAddr1;

                                    state = STATE.STATE_READ1;
                                }
                                else
                                {
                                    state = STATE.STATE_READR3;
                                }
                                
                                timesForRetry = 3;
                                flagRetry = false;
                            }
                            break;
                        case STATE.STATE_READR3:
                            Composition_Package(read_finish_cmd);
                            sp.Write(send_data_package, 0, read_finish_cmd.Length + 1);
                            state = STATE.STATE_READR4;
                            timesForRetry = 3;
                            flagRetry = false;
                            break;
                        case STATE.STATE_READR4:
                            // Needs 11 bytes in the long form and checks for 0x06 at index 10. Any
                            // other byte shows a modal message box, which blocks this loop until
                            // it is closed, and the state stays at READR4 until more bytes arrive
                            // or the timer ends the loop.
                            if (sp.BytesToRead >= 4 + read_finish_cmd_len)
                            {
                                sp.Read(bufForReceiveData, 0, sp.BytesToRead);
                                if (bufForReceiveData[read_finish_cmd_len + 3] == 0x06)
                                {
                                    // Unlike readInfo, this success path leaves flagTransmitting
                                    // set.
                                    return true;
                                }
                                else
                                {
                                    MessageBox.Show("发送结束读频指令失败");
                                }
                            }
                            break;
                    }
                }
                else
                {
                    // Clears the mark a tick left set, so the next pass runs the switch again.
                    flagRetry = false;
                }
            }
            return false;
        }
        /// <summary>
        /// Walks the address map in 8-byte blocks: channels at 0x000 to 0x0F8, system settings at
        /// 0x200 to 0x2B0, and radio information at 0x3E0 to 0x3F8, 59 requests in all. Each reply
        /// is decoded into bufForData as it arrives. The finishing command must be answered with
        /// 0x06 before it returns true and clears flagTransmitting; a timeout returns false.
        /// </summary>
        private bool readInfo()
        {
            Byte[] dat = new Byte[8];
            Byte[] dat1 = new Byte[8];
            Byte[] dat2 = new Byte[8];
            Byte[] dat3 = new Byte[8];

            Byte[] dat10 = new Byte[16];
            Byte[] dat11 = new Byte[16];
            Byte[] dat12 = new Byte[16];
            Byte[] dat13 = new Byte[16];

            state = STATE.STATE_READ1;
            while (flagTransmitting)
            {
                if (flagRetry == false)
                {
                    switch (state)
                    {
                        case STATE.STATE_READ1:
                            Composition_Package(read_cmd);
                            sp.Write(send_data_package, 0, read_cmd.Length + 1);
                            state = STATE.STATE_READ2;
                            timesForRetry = 3;
                            flagRetry = false;
                            break;
                        case STATE.STATE_READ2:
                            // This 40 ms pause runs on every pass of this state, so it also paces
                            // the polling while a reply is still incomplete.
                            System.Threading.Thread.Sleep(40);
                            if (sp.BytesToRead >= 15 + read_cmd_total_len)
                            {
                                sp.Read(bufForReceiveData, 0, sp.BytesToRead);
                                // In the channel area each channel takes 16 bytes. The block with
                                // bit 3 clear holds the receive and transmit frequencies; the
                                // block with bit 3 set holds tones and flags and closes the
                                // channel. For example, 0x010 fills channel 1's frequencies, and
                                // 0x018 its settings, after which numOfChannel becomes 2.
                                if (eepAddr < 0x100)//256
                                {
                                        for (int i = read_cmd_total_len; i < 8 + read_cmd_total_len; i++)
                                        {
                                            dat[i - read_cmd_total_len] = bufForReceiveData[i + 7];
                                        }
                                        if ((eepAddr & 0x008) == 0x008)    //都为8时为结尾
                                        {
                                            getChannelCFG_HexToStr(numOfChannel++, dat);                    //每一组频道计数加1
                                        }
                                        else
                                        {
                                            // A first byte of 0xFF leaves the channel's frequency
                                            // fields untouched.
                                            if (dat[0] != 0xff)
                                                getFreqInfo_HexToStr(numOfChannel, dat);
                                        }
                                }
                                else if (eepAddr <= 0x2B0)
                                {
                                    // System area from 0x200 to 0x2B0. Addresses 0x100 to 0x1F8
                                    // are never requested, because the address jumps from 0x100
                                    // straight to 0x200.
                                    for (int i = read_cmd_total_len; i < 8 + read_cmd_total_len; i++)
                                    {
                                        dat[i - read_cmd_total_len] = bufForReceiveData[i + 7];
                                    }

                                    if (eepAddr == (0x0 + 0x200))   //0x00000200
                                    {
                                        for (int i = read_cmd_total_len; i < 8 + read_cmd_total_len; i++)
                                        {
                                            dat[i - read_cmd_total_len] = bufForReceiveData[i + 7];
                                        }
                                        explainProgramPwd(dat);
                                        //当读回的Pd不为零同时读回型号未知时将型号写为具备PD的机型
                                        if(bufForData.dataSysInfor.Pd !=0 && bufForData.dataRadioInfo.Model == 0)
                                        {
                                            bufForData.dataRadioInfo.Model = 2;
                                        }
                                    }
                                    else if (eepAddr == (0x008 + 0x200))
                                    {
                                        // Each settings block from 0x208 to 0x220 skips decoding
                                        // when its first byte is 0xFF, so the matching fields keep
                                        // their current values.
                                        if (dat[0] != 0xff)
                                            explainSystemData1(dat);
                                    }
                                    else if (eepAddr == (0x010 + 0x200))
                                    {
                                        if (dat[0] != 0xff)
                                            explainSystemData2(dat);
                                    }
                                    else if (eepAddr == (0x018 + 0x200))
                                    {
                                        if (dat[0] != 0xff)
                                            explainSystemData3(dat);
                                    }
                                    else if (eepAddr == (0x020 + 0x200))
                                    {
                                        if (dat[0] != 0xff)
                                            explainSystemData4(dat);
                                    }
                                    else if (eepAddr == (0x028 + 0x200))
                                    {
                                        if (dat[0] != 0xff)
                                        {
                                            // When the block reads as 0xFF, the static
                                            // lastsettime1 keeps its previous bytes, and those are
                                            // decoded instead.
                                            lastsettime1 = dat;
                                        }
                                        bufForData.dataSysInfor.Last_set_time = explainLastSetTime1(lastsettime1);
                                    }
                                    else if (eepAddr == (0x030 + 0x200))
                                    {
                                        if (dat[0] != 0xff)
                                        {
                                            lastsettime2 = dat;
                                        }
                                        // Appending relies on 0x228 having been read first in the
                                        // same pass; each half contributes eight characters.
                                        bufForData.dataSysInfor.Last_set_time += explainLastSetTime1(lastsettime2);
                                    }
                                    /************************引导发射测量码**********/
                                    else if (eepAddr == (0x038 + 0x200))
                                    {
                                        // Each of the sixteen blocks from 0x238 to 0x2B0 holds two
                                        // 4-byte codes. explainFreqMeasureCode shows each code as
                                        // eight hex digits, and a first byte of 0xFF leaves both
                                        // codes unchanged.
                                        if (dat[0] != 0xff)
                                        {
                                            Byte[] dat4 = new Byte[4];
                                            Byte[] dat5 = new Byte[4];
                                            for (int i = 0; i < 4; i++)
                                            {
                                                dat4[i] = dat[i];
                                                dat5[i] = dat[4 + i];
                                            }
                                            bufForData.dataSysInfor.Frequency_measuring_code_1_1 = explainFreqMeasureCode(dat4);
                                            bufForData.dataSysInfor.Frequency_measuring_code_1_2 = explainFreqMeasureCode(dat5);
                                        }
                                    }
                                    else if (eepAddr == (0x040 + 0x200))
                                    {
                                        if (dat[0] != 0xff)
                                        {
                                            Byte[] dat4 = new Byte[4];
                                            Byte[] dat5 = new Byte[4];
                                            for (int i = 0; i < 4; i++)
                                            {
                                                dat4[i] = dat[i];
                                                dat5[i] = dat[4 + i];
                                            }
                                            bufForData.dataSysInfor.Frequency_measuring_code_2_1 = explainFreqMeasureCode(dat4);
                                            bufForData.dataSysInfor.Frequency_measuring_code_2_2 = explainFreqMeasureCode(dat5);
                                        }
                                    }
                                    else if (eepAddr == (0x048 + 0x200))
                                    {
                                        if (dat[0] != 0xff)
                                        {
                                            Byte[] dat4 = new Byte[4];
                                            Byte[] dat5 = new Byte[4];
                                            for (int i = 0; i < 4; i++)
                                            {
                                                dat4[i] = dat[i];
                                                dat5[i] = dat[4 + i];
                                            }
                                            bufForData.dataSysInfor.Frequency_measuring_code_3_1 = explainFreqMeasureCode(dat4);
                                            bufForData.dataSysInfor.Frequency_measuring_code_3_2 = explainFreqMeasureCode(dat5);
                                        }
                                    }
                                    else if (eepAddr == (0x050 + 0x200))
                                    {
                                        if (dat[0] != 0xff)
                                        {
                                            Byte[] dat4 = new Byte[4];
                                            Byte[] dat5 = new Byte[4];
                                            for (int i = 0; i < 4; i++)
                                            {
                                                dat4[i] = dat[i];
                                                dat5[i] = dat[4 + i];
                                            }
                                            bufForData.dataSysInfor.Frequency_measuring_code_4_1 = explainFreqMeasureCode(dat4);
                                            bufForData.dataSysInfor.Frequency_measuring_code_4_2 = explainFreqMeasureCode(dat5);
                                        }
                                    }
                                    else if (eepAddr == (0x058 + 0x200))
                                    {
                                        if (dat[0] != 0xff)
                                        {
                                            Byte[] dat4 = new Byte[4];
                                            Byte[] dat5 = new Byte[4];
                                            for (int i = 0; i < 4; i++)
                                            {
                                                dat4[i] = dat[i];
                                                dat5[i] = dat[4 + i];
                                            }
                                            bufForData.dataSysInfor.Frequency_measuring_code_5_1 = explainFreqMeasureCode(dat4);
                                            bufForData.dataSysInfor.Frequency_measuring_code_5_2 = explainFreqMeasureCode(dat5);
                                        }
                                    }
                                    else if (eepAddr == (0x060 + 0x200))
                                    {
                                        if (dat[0] != 0xff)
                                        {
                                            Byte[] dat4 = new Byte[4];
                                            Byte[] dat5 = new Byte[4];
                                            for (int i = 0; i < 4; i++)
                                            {
                                                dat4[i] = dat[i];
                                                dat5[i] = dat[4 + i];
                                            }
                                            bufForData.dataSysInfor.Frequency_measuring_code_6_1 = explainFreqMeasureCode(dat4);
                                            bufForData.dataSysInfor.Frequency_measuring_code_6_2 = explainFreqMeasureCode(dat5);
                                        }
                                    }
                                    else if (eepAddr == (0x068 + 0x200))
                                    {
                                        if (dat[0] != 0xff)
                                        {
                                            Byte[] dat4 = new Byte[4];
                                            Byte[] dat5 = new Byte[4];
                                            for (int i = 0; i < 4; i++)
                                            {
                                                dat4[i] = dat[i];
                                                dat5[i] = dat[4 + i];
                                            }
                                            bufForData.dataSysInfor.Frequency_measuring_code_7_1 = explainFreqMeasureCode(dat4);
                                            bufForData.dataSysInfor.Frequency_measuring_code_7_2 = explainFreqMeasureCode(dat5);
                                        }
                                    }
                                    else if (eepAddr == (0x070 + 0x200))
                                    {
                                        if (dat[0] != 0xff)
                                        {
                                            Byte[] dat4 = new Byte[4];
                                            Byte[] dat5 = new Byte[4];
                                            for (int i = 0; i < 4; i++)
                                            {
                                                dat4[i] = dat[i];
                                                dat5[i] = dat[4 + i];
                                            }
                                            bufForData.dataSysInfor.Frequency_measuring_code_8_1 = explainFreqMeasureCode(dat4);
                                            bufForData.dataSysInfor.Frequency_measuring_code_8_2 = explainFreqMeasureCode(dat5);
                                        }
                                    }
                                    else if (eepAddr == (0x078 + 0x200))
                                    {
                                        if (dat[0] != 0xff)
                                        {
                                            Byte[] dat4 = new Byte[4];
                                            Byte[] dat5 = new Byte[4];
                                            for (int i = 0; i < 4; i++)
                                            {
                                                dat4[i] = dat[i];
                                                dat5[i] = dat[4 + i];
                                            }
                                            bufForData.dataSysInfor.Frequency_measuring_code_9_1 = explainFreqMeasureCode(dat4);
                                            bufForData.dataSysInfor.Frequency_measuring_code_9_2 = explainFreqMeasureCode(dat5);
                                        }
                                    }
                                    else if (eepAddr == (0x080 + 0x200))
                                    {
                                        if (dat[0] != 0xff)
                                        {
                                            Byte[] dat4 = new Byte[4];
                                            Byte[] dat5 = new Byte[4];
                                            for (int i = 0; i < 4; i++)
                                            {
                                                dat4[i] = dat[i];
                                                dat5[i] = dat[4 + i];
                                            }
                                            bufForData.dataSysInfor.Frequency_measuring_code_10_1 = explainFreqMeasureCode(dat4);
                                            bufForData.dataSysInfor.Frequency_measuring_code_10_2 = explainFreqMeasureCode(dat5);
                                        }
                                    }
                                    else if (eepAddr == (0x088 + 0x200))
                                    {
                                        if (dat[0] != 0xff)
                                        {
                                            Byte[] dat4 = new Byte[4];
                                            Byte[] dat5 = new Byte[4];
                                            for (int i = 0; i < 4; i++)
                                            {
                                                dat4[i] = dat[i];
                                                dat5[i] = dat[4 + i];
                                            }
                                            bufForData.dataSysInfor.Frequency_measuring_code_11_1 = explainFreqMeasureCode(dat4);
                                            bufForData.dataSysInfor.Frequency_measuring_code_11_2 = explainFreqMeasureCode(dat5);
                                        }
                                    }
                                    else if (eepAddr == (0x090 + 0x200))
                                    {
                                        if (dat[0] != 0xff)
                                        {
                                            Byte[] dat4 = new Byte[4];
                                            Byte[] dat5 = new Byte[4];
                                            for (int i = 0; i < 4; i++)
                                            {
                                                dat4[i] = dat[i];
                                                dat5[i] = dat[4 + i];
                                            }
                                            bufForData.dataSysInfor.Frequency_measuring_code_12_1 = explainFreqMeasureCode(dat4);
                                            bufForData.dataSysInfor.Frequency_measuring_code_12_2 = explainFreqMeasureCode(dat5);
                                        }
                                    }
                                    else if (eepAddr == (0x098 + 0x200))
                                    {
                                        if (dat[0] != 0xff)
                                        {
                                            Byte[] dat4 = new Byte[4];
                                            Byte[] dat5 = new Byte[4];
                                            for (int i = 0; i < 4; i++)
                                            {
                                                dat4[i] = dat[i];
                                                dat5[i] = dat[4 + i];
                                            }
                                            bufForData.dataSysInfor.Frequency_measuring_code_13_1 = explainFreqMeasureCode(dat4);
                                            bufForData.dataSysInfor.Frequency_measuring_code_13_2 = explainFreqMeasureCode(dat5);
                                        }
                                    }
                                    else if (eepAddr == (0x0A0 + 0x200))
                                    {
                                        if (dat[0] != 0xff)
                                        {
                                            Byte[] dat4 = new Byte[4];
                                            Byte[] dat5 = new Byte[4];
                                            for (int i = 0; i < 4; i++)
                                            {
                                                dat4[i] = dat[i];
                                                dat5[i] = dat[4 + i];
                                            }
                                            bufForData.dataSysInfor.Frequency_measuring_code_14_1 = explainFreqMeasureCode(dat4);
                                            bufForData.dataSysInfor.Frequency_measuring_code_14_2 = explainFreqMeasureCode(dat5);
                                        }
                                    }
                                    else if (eepAddr == (0x0A8 + 0x200))
                                    {
                                        if (dat[0] != 0xff)
                                        {
                                            Byte[] dat4 = new Byte[4];
                                            Byte[] dat5 = new Byte[4];
                                            for (int i = 0; i < 4; i++)
                                            {
                                                dat4[i] = dat[i];
                                                dat5[i] = dat[4 + i];
                                            }
                                            bufForData.dataSysInfor.Frequency_measuring_code_15_1 = explainFreqMeasureCode(dat4);
                                            bufForData.dataSysInfor.Frequency_measuring_code_15_2 = explainFreqMeasureCode(dat5);
                                        }
                                    }
                                    else if (eepAddr == (0x0B0 + 0x200))
                                    {
                                        if (dat[0] != 0xff)
                                        {
                                            Byte[] dat4 = new Byte[4];
                                            Byte[] dat5 = new Byte[4];
                                            for (int i = 0; i < 4; i++)
                                            {
                                                dat4[i] = dat[i];
                                                dat5[i] = dat[4 + i];
                                            }
                                            bufForData.dataSysInfor.Frequency_measuring_code_16_1 = explainFreqMeasureCode(dat4);
                                            bufForData.dataSysInfor.Frequency_measuring_code_16_2 = explainFreqMeasureCode(dat5);
                                        }
                                    }
                                }
                                else if (!(eepAddr > 0x400))
                                {
                                    // Radio-information area, decoded as in readInfo1: 0x3E0 and
                                    // 0x3E8 give the serial number, and 0x3F0 and 0x3F8 give the
                                    // inserted text.
                                    if (eepAddr == (0x0 * 8 + 0x3E0))
                                    {
                                        for (int i = read_cmd_total_len; i < 8 + read_cmd_total_len; i++)
                                        {
                                            dat[i - read_cmd_total_len] = bufForReceiveData[i + 7];

                                        }
                                    }
                                    if (eepAddr == (0x1 * 8 + 0x3E0))
                                    {
                                        for (int i = read_cmd_total_len; i < 8 + read_cmd_total_len; i++)
                                        {
                                            dat1[i - read_cmd_total_len] = bufForReceiveData[i + 7];
                                        }
                                        explainRadioInfo(dat, dat1);
                                    }
                                    if (eepAddr == (0x2 * 8 + 0x3E0))
                                    {
                                        for (int i = read_cmd_total_len; i < 8 + read_cmd_total_len; i++)
                                        {
                                            dat[i - read_cmd_total_len] = bufForReceiveData[i + 7];
                                        }
                                    }
                                    else if (eepAddr == (0x3 * 8 + 0x3E0))
                                    {
                                        for (int i = read_cmd_total_len; i < 8 + read_cmd_total_len; i++)
                                        {
                                            dat1[i - read_cmd_total_len] = bufForReceiveData[i + 7];
                                        }
                                        explainInsertData(dat, dat1); //插入字符串分配
                                    }
                                }
                                // Advances unless 0x3F8 was just read. For example, after 0x0F8
                                // the address becomes 0x100 and jumps to 0x200, and after 0x2B0 it
                                // becomes 0x2B8 and jumps to 0x3E0.
                                if (eepAddr < 3 * 8 + 0x3E0)
                                {
                                    eepAddr += 8;
                                    if (eepAddr == 0x100)//256
                                    {
                                        eepAddr = 512;
                                    }
                                    if (eepAddr == 0x2B8)
                                    {
                                        eepAddr = 0x3E0;
                                    }

                                    // Bytes 4 and 5 of read_cmd take the new address, high byte
                                    // first, so 0x2B0 becomes 0x02 and 0xB0.
                                    read_cmd[4] = (byte)(eepAddr >> 8);
                                    read_cmd[5] = (byte)eepAddr;

                                    // Counted for every block except the last, 58 times per pass,
                                    // which matches total1.
                                    total++;

                                    state = STATE.STATE_READ1;
                                }
                                else
                                {
                                    state = STATE.STATE_READ3;
                                }
                                timesForRetry = 3;
                                flagRetry = false;
                            }
                            break;
                        case STATE.STATE_READ3:
                            System.Threading.Thread.Sleep(10);
                            Composition_Package(read_finish_cmd);
                            sp.Write(send_data_package, 0, read_finish_cmd.Length + 1);
                            state = STATE.STATE_READ4;
                            timesForRetry = 3;
                            flagRetry = false;
                            break;
                        case STATE.STATE_READ4:
                            // READ4 polls every 10 ms until the 11-byte reply has arrived.
                            System.Threading.Thread.Sleep(10);
                            if (sp.BytesToRead >= 4 + read_finish_cmd_len)
                            {
                                sp.Read(bufForReceiveData, 0, sp.BytesToRead);
                                if (bufForReceiveData[read_finish_cmd_len + 3] == 0x06)
                                {
                                    // Clearing the flag here ends the session from the timer's
                                    // point of view as well.
                                    flagTransmitting = false;
                                    return true;
                                }
                                else
                                {
                                    MessageBox.Show("发送结束读频指令失败");
                                }
                            }
                            break;
                    }
                }
                else
                {
                    flagRetry = false;
                }
            }
            return false;
        }
        /// <summary>
        /// Writes the serial number and inserted text to blocks 0x3E0 to 0x3F8, waiting for each
        /// block to be acknowledged with 0x06, then sends the finishing command. It returns true
        /// when the finishing command is acknowledged, and false when the timer stops the loop.
        /// </summary>
        private bool writeInfo1()
        {
            while (flagTransmitting)
            {
                if (flagRetry == false)
                {
                    Byte[] infor;
                    Byte[] radio;
                    switch (state)
                    {
                        case STATE.STATE_WRITE1:
                            //Sending
                            if ((eepAddr1 >= 0x3E0) && (eepAddr1 < 0x400))
                            {
                                // Both byte arrays are rebuilt from appData.dataRadioInfo for
                                // every block, although each block uses only one of them.
                                infor = setInsertData(appData.dataRadioInfo);
                                radio = setRadioInfo1(appData.dataRadioInfo);

                                switch (eepAddr1)
                                {
                                    // 0x3E0 carries serial bytes 0 to 7. 0x3E8 carries serial
                                    // bytes 8 to 11, with payload bytes 11 to 14 left at 0xFF from
                                    // the template. 0x3F0 and 0x3F8 carry the 16 bytes of inserted
                                    // text.
                                    case 0x3E0:
                                        for (int i = 0; i < 8; i++)
                                        {
                                            dat2[i + 4 + 3] = radio[i];
                                        }
                                        break;
                                    case 0x3E8:
                                        for (int i = 0; i < 4; i++)
                                        {
                                            dat2[i + 4 + 3] = radio[i + 8];
                                        }
                                        break;
                                    case 0x3F0:
                                        for (int i = 0; i < 8; i++)
                                        {
                                            dat2[i + 4 + 3] = infor[i];
                                        }
                                        break;
                                    case 0x3F8:
                                        for (int i = 8; i < 16; i++)
                                        {
                                            dat2[i - 8 + 4 + 3] = infor[i];
                                        }
                                        break;
                                }
                            }
                            // The template copy sets bytes 4 and 5 to 0, so the address is written
                            // again for every block.
                            dat2[4] = (byte)((eepAddr1) >> 8);
                            dat2[5] = (byte)(eepAddr1);
                            Composition_Package(dat2);
                            sp.Write(send_data_package, 0, dat2.Length + 1);
                            state = STATE.STATE_WRITE2;
                            timesForRetry = 3;
                            flagRetry = false;
                            break;
                        case STATE.STATE_WRITE2:
                            // In the long form this waits for 19 bytes and checks index 18. A
                            // reply without 0x06 there is drained and ignored, and the block is
                            // not sent again.
                            if (sp.BytesToRead >= 4 + write_cmd_total_len)
                            {
                                sp.Read(bufForReceiveData, 0, sp.BytesToRead);
                                if (bufForReceiveData[write_cmd_total_len + 3] == 0x06)
                                {
                                    // After 0x3F0 is acknowledged the address becomes 0x3F8, the
                                    // last block. After 0x3F8 the loop moves to WRITE3.
                                    if (eepAddr1 <= 0x3F0)
                                    {
                                        for (int i = 0; i < dat1.Length; i++)
                                        {
                                            // Copying the unchanged dat1 template back makes every
                                            // block start with 0xFF payload bytes.
                                            dat2[i] = dat1[i];
                                        }
                                        eepAddr1 += 0x008;
                                        state = STATE.STATE_WRITE1;
                                    }
                                    else
                                    {
                                        state = STATE.STATE_WRITE3;
                                    }
                                    timesForRetry = 3;
                                    flagRetry = false;
                                }
                            }
                            break;
                        case STATE.STATE_WRITE3:
                            Composition_Package(write_finish_cmd);
                            sp.Write(send_data_package, 0, write_finish_cmd.Length + 1);
                            state = STATE.STATE_WRITE4;
                            timesForRetry = 3;
                            flagRetry = false;
                            break;
                        case STATE.STATE_WRITE4:
                            // Needs 11 bytes in the long form, with 0x06 expected at index 10.
                            if (sp.BytesToRead >= 4 + write_finish_cmd_len)
                            {
                                sp.Read(bufForReceiveData, 0, sp.BytesToRead);
                                if (bufForReceiveData[write_finish_cmd_len + 3] == 0x06)
                                {
                                    flagTransmitting = false;
                                    return true;
                                }
                                else
                                {
                                    // A reply without 0x06 shows a modal message and keeps waiting
                                    // in WRITE4 until the timer ends the loop.
                                    MessageBox.Show("发送结束写频指令失败");
                                    state = STATE.STATE_WRITE4;
                                }
                            }
                            break;
                    }
                }
                else
                {
                    flagRetry = false;
                }
            }
            return false;
        }
        /// <summary>
        /// Writes the channel and system areas that readInfo reads, then the four blocks from 0x3C0
        /// to 0x3D8 taken from DataApplication.data03c0. It sends one acknowledged block at a time
        /// and finishes with the finishing command. The blocks at 0x3E0 are not part of this pass.
        /// It returns true on the finishing acknowledgement or on a 0x41 reply, and false when the
        /// timer stops the loop.
        /// </summary>
        private bool writeInfo()//Writing
        {
            while (flagTransmitting)
            {
                if (flagRetry == false)
                {
                    Byte[] buf;
                    Byte[] code1;
                    Byte[] code2;
                    switch (state)
                    {
                        case STATE.STATE_WRITE1:
                            //Sending
                            System.Threading.Thread.Sleep(40);
                            // Encodes the channel layout that readInfo decodes. When bit 3 is set
                            // it packs tones and flags and moves to the next channel; when it is
                            // clear it packs the receive and transmit frequencies. A 40 ms pause
                            // comes before every block.
                            if ((eepAddr >= 0) && (eepAddr < 0x100)) ////0-255 commucation
                            {
                                if ((eepAddr & 0x008) == 0x008)
                                {
                                    // The tone bytes are stored in the order that
                                    // getChannelCFG_HexToStr swaps back. For example, '88.5' gives
                                    // 0x08 then 0x85, which reads back as 88.5.
                                    buf = calculateSubAudio(appData.dataChannelInfor[numOfChannel].RxCtsDcs);
                                    dat2[7] = buf[0];
                                    dat2[8] = buf[1];
                                    buf = calculateSubAudio(appData.dataChannelInfor[numOfChannel].TxCtsDcs);
                                    dat2[9] = buf[0];
                                    dat2[10] = buf[1];

                                    // Flags are ORed in without masking, so each value must fit
                                    // its bit field: PowerMode, BandWide, ScanAdd, Detected_Code,
                                    // JmpFreq, Cepstrum, EscapeNet, BusyLock, Compand and Scram
                                    // take one bit each, and SqueryMode and AutoCall the low
                                    // nibble. Byte 14 keeps 0xFF from the template.
                                    dat2[11] = dat2[12] = dat2[13] = 0x00;
                                    dat2[11] |= (byte)(appData.dataChannelInfor[numOfChannel].PowerMode << 7);
                                    dat2[11] |= (byte)(appData.dataChannelInfor[numOfChannel].BandWide << 6);
                                    dat2[11] |= (byte)(appData.dataChannelInfor[numOfChannel].ScanAdd << 5);
                                    dat2[11] |= (byte)(appData.dataChannelInfor[numOfChannel].Detected_Code << 1);
                                    dat2[11] |= (byte)(appData.dataChannelInfor[numOfChannel].JmpFreq);

                                    dat2[12] |= (byte)(appData.dataChannelInfor[numOfChannel].Cepstrum << 7);
                                    dat2[12] |= (byte)(appData.dataChannelInfor[numOfChannel].EscapeNet << 6);
                                    dat2[12] |= (byte)(appData.dataChannelInfor[numOfChannel].BusyLock << 4);
                                    dat2[12] |= (byte)(appData.dataChannelInfor[numOfChannel].SqueryMode);

                                    dat2[13] |= (byte)(appData.dataChannelInfor[numOfChannel].Compand << 7);
                                    dat2[13] |= (byte)(appData.dataChannelInfor[numOfChannel].Scram << 6);
                                    dat2[13] |= (byte)(appData.dataChannelInfor[numOfChannel].AutoCall);

                                    numOfChannel++;                         //每一组频道计数加1
                                }
                                else
                                {
                                    // An empty receive frequency leaves the template's 0xFF bytes
                                    // in place, which readInfo skips when reading them back. An
                                    // unparsable frequency becomes 0xFF bytes through
                                    // calculateFreqForTx.
                                    if (appData.dataChannelInfor[numOfChannel].RxFreq != "")
                                    {
                                        // The receive frequency fills payload bytes 7 to 10 and
                                        // the transmit frequency bytes 11 to 14, the halves that
                                        // getFreqInfo_HexToStr reads.
                                        buf = calculateFreqForTx(appData.dataChannelInfor[numOfChannel].RxFreq);
                                        dat2[7] = buf[0];
                                        dat2[8] = buf[1];
                                        dat2[9] = buf[2];
                                        dat2[10] = buf[3];
                                        buf = calculateFreqForTx(appData.dataChannelInfor[numOfChannel].TxFreq);
                                        dat2[11] = buf[0];
                                        dat2[12] = buf[1];
                                        dat2[13] = buf[2];
                                        dat2[14] = buf[3];
                                    }
                                }
                            }
                            else if ((eepAddr >= 0x200) && (eepAddr < 0x300))
                            {
                                switch (eepAddr)
                                {
                                    case 0x200:
                                        // Byte 13, which explainProgramPwd reads back as Pd, is
                                        // written as 0 after the password is loaded.
                                        loadProgramPwd(dat2, appData.dataSysInfor);
                                        dat2[13] = 0;
                                        break;
                                    case 0x208:
                                        loadSystemData1(dat2, appData.dataSysInfor);
                                        break;
                                    case 0x210:
                                        loadSystemData2(dat2, appData.dataSysInfor);
                                        break;
                                    case 0x218:
                                        loadSystemData3(dat2, appData.dataSysInfor);
                                        break;
                                    case 0x220:
                                        loadSystemData4(dat2, appData.dataSysInfor);
                                        break;
                                    case 0x228:
                                        // loadLastSetTime refreshes both static halves from the
                                        // clock. Block 0x230 depends on this having run for 0x228
                                        // earlier in the same pass.
                                        loadLastSetTime();
                                        for (int i = 0; i < 8; i++)
                                        {
                                            dat2[7 + i] = lastsettime1[i];
                                        }
                                        break;
                                    case 0x230:
                                        for (int i = 0; i < 8; i++)
                                        {
                                            dat2[7 + i] = lastsettime2[i];
                                        }
                                        break;
                                    case 0x038 + 0x200:
                                        // Each code string becomes four bytes. For example, 'abc'
                                        // is padded to '00000abc' and gives 0x00, 0x00, 0x0A,
                                        // 0xBC; the two codes fill payload bytes 7 to 10 and 11 to
                                        // 14.
                                        code1 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_1_1);
                                        code2 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_1_2);
                                        for (int i = 0; i < 4; i++)
                                        {
                                            dat2[7 + i] = code1[i];
                                            dat2[11 + i] = code2[i];
                                        }
                                        break;
                                    case 0x040 + 0x200:
                                        code1 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_2_1);
                                        code2 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_2_2);
                                        for (int i = 0; i < 4; i++)
                                        {
                                            dat2[7 + i] = code1[i];
                                            dat2[11 + i] = code2[i];
                                        }
                                        break;
                                    case 0x048 + 0x200:
                                        code1 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_3_1);
                                        code2 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_3_2);
                                        for (int i = 0; i < 4; i++)
                                        {
                                            dat2[7 + i] = code1[i];
                                            dat2[11 + i] = code2[i];
                                        }
                                        break;
                                    case 0x050 + 0x200:
                                        code1 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_4_1);
                                        code2 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_4_2);
                                        for (int i = 0; i < 4; i++)
                                        {
                                            dat2[7 + i] = code1[i];
                                            dat2[11 + i] = code2[i];
                                        }
                                        break;
                                    case 0x058 + 0x200:
                                        code1 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_5_1);
                                        code2 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_5_2);
                                        for (int i = 0; i < 4; i++)
                                        {
                                            dat2[7 + i] = code1[i];
                                            dat2[11 + i] = code2[i];
                                        }
                                        break;
                                    case 0x060 + 0x200:
                                        code1 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_6_1);
                                        code2 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_6_2);
                                        for (int i = 0; i < 4; i++)
                                        {
                                            dat2[7 + i] = code1[i];
                                            dat2[11 + i] = code2[i];
                                        }
                                        break;
                                    case 0x068 + 0x200:
                                        code1 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_7_1);
                                        code2 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_7_2);
                                        for (int i = 0; i < 4; i++)
                                        {
                                            dat2[7 + i] = code1[i];
                                            dat2[11 + i] = code2[i];
                                        }
                                        break;
                                    case 0x070 + 0x200:
                                        code1 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_8_1);
                                        code2 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_8_2);
                                        for (int i = 0; i < 4; i++)
                                        {
                                            dat2[7 + i] = code1[i];
                                            dat2[11 + i] = code2[i];
                                        }
                                        break;
                                    case 0x078 + 0x200:
                                        code1 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_9_1);
                                        code2 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_9_2);
                                        for (int i = 0; i < 4; i++)
                                        {
                                            dat2[7 + i] = code1[i];
                                            dat2[11 + i] = code2[i];
                                        }
                                        break;
                                    case 0x080 + 0x200:
                                        code1 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_10_1);
                                        code2 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_10_2);
                                        for (int i = 0; i < 4; i++)
                                        {
                                            dat2[7 + i] = code1[i];
                                            dat2[11 + i] = code2[i];
                                        }
                                        break;
                                    case 0x088 + 0x200:
                                        code1 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_11_1);
                                        code2 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_11_2);
                                        for (int i = 0; i < 4; i++)
                                        {
                                            dat2[7 + i] = code1[i];
                                            dat2[11 + i] = code2[i];
                                        }
                                        break;
                                    case 0x090 + 0x200:
                                        code1 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_12_1);
                                        code2 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_12_2);
                                        for (int i = 0; i < 4; i++)
                                        {
                                            dat2[7 + i] = code1[i];
                                            dat2[11 + i] = code2[i];
                                        }
                                        break;
                                    case 0x098 + 0x200:
                                        code1 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_13_1);
                                        code2 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_13_2);
                                        for (int i = 0; i < 4; i++)
                                        {
                                            dat2[7 + i] = code1[i];
                                            dat2[11 + i] = code2[i];
                                        }
                                        break;
                                    case 0x0A0 + 0x200:
                                        code1 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_14_1);
                                        code2 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_14_2);
                                        for (int i = 0; i < 4; i++)
                                        {
                                            dat2[7 + i] = code1[i];
                                            dat2[11 + i] = code2[i];
                                        }
                                        break;
                                    case 0x0A8 + 0x200:
                                        code1 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_15_1);
                                        code2 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_15_2);
                                        for (int i = 0; i < 4; i++)
                                        {
                                            dat2[7 + i] = code1[i];
                                            dat2[11 + i] = code2[i];
                                        }
                                        break;
                                    case 0x0B0 + 0x200:
                                        code1 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_16_1);
                                        code2 = loadFreqMeasureCode(appData.dataSysInfor.Frequency_measuring_code_16_2);
                                        for (int i = 0; i < 4; i++)
                                        {
                                            dat2[7 + i] = code1[i];
                                            dat2[11 + i] = code2[i];
                                        }
                                        break;
                                }
                            }
                            else if ((eepAddr >= 0x3C0) && (eepAddr <= 0x3D8))
                            {
                                // Copies 32 bytes of the static DataApplication.data03c0, eight
                                // per block. The copy loop runs from index 7 to dat2.Length - 1,
                                // which is eight bytes.
                                switch (eepAddr)
                                {
                                    case 0x3C0:
                                        for (int i = 7; i < dat2.Length; i++)
                                        {
                                            dat2[i] = DataApplication.data03c0[i - 7];
                                        }
                                        break;
                                    case 0x3C8:
                                        for (int i = 7; i < dat2.Length; i++)
                                        {
                                            dat2[i] = DataApplication.data03c0[8 + i - 7];
                                        }
                                        break;
                                    case 0x3D0:
                                        for (int i = 7; i < dat2.Length; i++)
                                        {
                                            dat2[i] = DataApplication.data03c0[16 + i - 7];
                                        }
                                        break;
                                    case 0x3D8:
                                        for (int i = 7; i < dat2.Length; i++)
                                        {
                                            dat2[i] = DataApplication.data03c0[24 + i - 7];
                                        }
                                        break;
                                }
                            }
                            // The address goes in after the payload. Composition_Package then
                            // replaces bytes 1 and 2 and appends the checksum.
                            dat2[4] = (byte)(eepAddr >> 8);
                            dat2[5] = (byte)eepAddr;
                            Composition_Package(dat2);
                            sp.Write(send_data_package, 0, dat2.Length + 1);
                            state = STATE.STATE_WRITE2;
                            timesForRetry = 3;
                            flagRetry = false;
                            break;
                        case STATE.STATE_WRITE2:
                            // In the long form this waits for 20 bytes, one more than writeInfo1,
                            // and checks 0x06 at index 18. A reply without 0x06 is drained and
                            // ignored, so the block is not sent again and the timer ends the loop.
                            if (sp.BytesToRead >= 5 + write_cmd_total_len)
                            {
                                sp.Read(bufForReceiveData, 0, sp.BytesToRead);
                                if (bufForReceiveData[write_cmd_total_len + 3] == 0x06)
                                {
                                    // The jumps follow readInfo except the last one: here 0x2B8
                                    // goes to 0x3C0, so the pass ends after 0x3D8.
                                    if (eepAddr < 0x3D8)
                                    {
                                        eepAddr += 8;
                                        total++;
                                        if (eepAddr == 0x100)
                                        {
                                            eepAddr = 0x200;
                                        }
                                        else if (eepAddr == 0x2B8)
                                        {
                                            eepAddr = 0x3C0;
                                        }
                                        for (int i = 0; i < dat1.Length; i++)
                                        {
                                            // As in writeInfo1, restoring the template keeps
                                            // unwritten payload bytes at 0xFF. For a channel with
                                            // no receive frequency, that template is what gets
                                            // sent.
                                            dat2[i] = dat1[i];
                                        }
                                        state = STATE.STATE_WRITE1;
                                    }
                                    else
                                    {
                                        state = STATE.STATE_WRITE3;
                                    }
                                    // WRITE1 sets this back to 3 as soon as it has sent, so the
                                    // lower value only covers the 40 ms pause before that.
                                    timesForRetry = 2;
                                    flagRetry = false;
                                }
                            }
                            break;
                        case STATE.STATE_WRITE3:
                            System.Threading.Thread.Sleep(10);
                            // progressV starts at 96, so the first pass only raises it to 98 and
                            // the second pass sends the finishing command. Each pass sleeps 10 ms
                            // first.
                            if (progressV < 98)
                            {
                                progressV += 2;
                                state = STATE.STATE_WRITE3;
                            }
                            else
                            {
                                Composition_Package(write_finish_cmd);
                                sp.Write(send_data_package, 0, write_finish_cmd.Length + 1);
                                state = STATE.STATE_WRITE4;
                            }
                            timesForRetry = 3;
                            flagRetry = false;
                            break;
                        case STATE.STATE_WRITE4:
                            // The first pass raises progressV from 98 to 100 and then falls
                            // through to the single-byte check below. Later passes wait for the
                            // finishing reply: 11 bytes in the long form, with 0x06 at index 10.
                            if (progressV < 100)
                            {
                                progressV += 2;
                                state = STATE.STATE_WRITE4;
                            }
                            else
                            {
                                System.Threading.Thread.Sleep(10);
                                if (sp.BytesToRead >= 4 + write_finish_cmd_len)
                                {
                                    sp.Read(bufForReceiveData, 0, sp.BytesToRead);
                                    if (bufForReceiveData[write_finish_cmd_len + 3] == 0x06)
                                    {
                                        // This success path sets state back to HANDSHAKE1 and
                                        // leaves flagTransmitting set.
                                        state = STATE.STATE_HANDSHAKE1;
                                        return true;
                                    }
                                    else
                                    {
                                        MessageBox.Show("发送结束写频指令失败");
                                        state = STATE.STATE_WRITE4;
                                    }
                                }
                                // This break is unconditional, so only the pass that raised
                                // progressV reaches the check below.
                                break;
                            }
                            // Drains whatever has already arrived. A first byte of 0x41 ends the
                            // run with success; anything else is discarded, and the next pass
                            // waits for the full finishing reply.
                            if (sp.BytesToRead >= 1)
                            {
                                sp.Read(bufForReceiveData, 0, sp.BytesToRead);
                                if (bufForReceiveData[0] == 0x41)//'A',because the receive from radio is A
                                {
                                    flagTransmitting = false;
                                    return true;
                                }
                            }
                            break;
                    }
                }
                else
                {
                    flagRetry = false;
                }
            }
            return false;
        }
        //Analysis
        private string calculateFreq(byte[] dat)
        {
            // Reads four bytes big-endian as an unsigned integer and puts a decimal point after
            // its third digit, so 0x1A, 0x22, 0xFA, 0xA0 is 438500000 and shows as '438.500000'. A
            // first byte of 0xFF gives an empty string, and so does a value under 100, where
            // Insert throws.
            uint freq = 0;
            if (!(dat[0] == 255))
            {
                freq = dat[0];
                freq = (freq << 8) | dat[1];
                freq = (freq << 8) | dat[2];
                freq = (freq << 8) | dat[3];
                string str;
                try
                {
                    str = freq.ToString().Insert(3, ".");
                }
                catch
                {
                    str = "";
                }
                return str;
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Splits an 8-byte block into the receive frequency (bytes 0 to 3) and the transmit
        /// frequency (bytes 4 to 7) of channel no_ch. A transmit half starting with 0xFF gives an
        /// empty TxFreq.
        /// </summary>
        private void getFreqInfo_HexToStr(int no_ch, byte[] dat)
        {
            Byte[] ct1;
            Byte[] ct2;

            Byte[] buf;
            buf = new Byte[4];
            for (int i = 0; i < 4; i++)
            {
                buf[i] = dat[i];
            }
            ct1 = buf;
            buf = new Byte[4];
            for (int i = 0; i < 4; i++)
            {
                buf[i] = dat[4 + i];
            }
            ct2 = buf;
            bufForData.dataChannelInfor[no_ch].RxFreq = calculateFreq(ct1);
            bufForData.dataChannelInfor[no_ch].TxFreq = calculateFreq(ct2);
        }
        /// <summary>
        /// Bit 7 of the high tone byte selects CDCSS when set and CTCSS when clear.
        /// </summary>
        private SUBAUDIO_TYPE getTypeOfSubaudio(Byte dat)
        {
            if (((dat >> 7) & 0x01) == 0x01)
                return SUBAUDIO_TYPE.CDCSS;
            else
                return SUBAUDIO_TYPE.CTCSS;
        }
        /// <summary>
        /// Reads four BCD digits, both nibbles of dat[1] and then both of dat[0], as tenths. For
        /// example, dat[1] 0x08 and dat[0] 0x85 give 885, and dat[1] 0x12 with dat[0] 0x31 give
        /// 1231. If either byte is 0xFF the result is 'Off'.
        /// </summary>
        private string calculateCTCSS(Byte[] dat)
        {
            UInt32 subAudioFreq = 0;
            string str;
            if ((dat[0] != 0xff) && (dat[1] != 0xff))
            {
                subAudioFreq = (UInt32)((((dat[1] >> 4) & 0x0f) * 1000) + ((dat[1] & 0x0f) * 100));
                subAudioFreq = subAudioFreq + (UInt32)(((dat[0] >> 4) & 0x0f) * 10 + (dat[0] & 0x0f));

                // A value under 1000 has three digits, so the point goes after two: 885 becomes
                // '88.5', while 1231 becomes '123.1'.
                if(subAudioFreq<1000)
                    str = subAudioFreq.ToString().Insert(2,".");
                else
                    str = subAudioFreq.ToString().Insert(3, ".");

                return str;
            }
            else
            {
                return "Off";
            }
        }
        /// <summary>
        /// Reads three BCD digits: the low nibble of dat[1], then both nibbles of dat[0]. It
        /// appends 'I' when both top bits of dat[1] are set and 'N' otherwise. For example, dat[1]
        /// 0x80 and dat[0] 0x23 give 'D023N', and dat[1] 0xC0 would give 'D023I'. If either byte is
        /// 0xFF the result is 'Off'.
        /// </summary>
        private string calculateCDCSS(Byte[] dat)
        {
            bool inverted = false;
            if ((dat[1] != 0xff) && (dat[0] != 0xff))
            {
                string str;
                UInt16 subAudio = 0;
                if (((dat[1] >> 6) & 0x03) == 0x03)
                {
                    inverted = true;
                }

                subAudio = (UInt16)((dat[1] & 0x0f)* 100 + ((dat[0] >> 4) & 0x0f)*10+ (dat[0] & 0x0f));                 
                str = subAudio.ToString();
                // Pads to three digits after the D, so 23 becomes 'D023' and 7 becomes 'D007'.
                if (str.Length == 2) str = "D0" + str;
                else if (str.Length == 1) str = "D00" + str;
                else str = "D" + str;
                if (inverted)
                {
                    str += 'I';
                }
                else
                {
                    str += 'N';
                }

                return str;
            }
            else
            {
                return "Off";
            }
        }
        /// <summary>
        /// Bytes 0 to 1 hold the receive tone and bytes 2 to 3 the transmit tone, each stored high
        /// byte first. They are swapped into ct1 and ct2 so that index 1 holds the high byte, which
        /// carries the type bit the decoders test. Bytes 4 to 6 hold the flag bits that writeInfo
        /// packs.
        /// </summary>
        private void getChannelCFG_HexToStr(int no_ch, byte[] dat)
        {
            Byte[] ct1;
            Byte[] ct2;
            Byte byte1, byte2, byte3;

            ct1 = new Byte[2];
            ct1[0] = dat[1];
            ct1[1] = dat[0];
            ct2 = new Byte[2];
            ct2[0] = dat[3];
            ct2[1] = dat[2];
            byte1 = dat[4];
            byte2 = dat[5];
            byte3 = dat[6];
            if (getTypeOfSubaudio(ct1[1]) == SUBAUDIO_TYPE.CTCSS)
            {
                bufForData.dataChannelInfor[no_ch].RxCtsDcs = calculateCTCSS(ct1);
            }
            else
            {
                bufForData.dataChannelInfor[no_ch].RxCtsDcs = calculateCDCSS(ct1);
            }

            if (getTypeOfSubaudio(ct2[1]) == SUBAUDIO_TYPE.CTCSS)
            {
                bufForData.dataChannelInfor[no_ch].TxCtsDcs = calculateCTCSS(ct2);
            }
            else
            {
                bufForData.dataChannelInfor[no_ch].TxCtsDcs = calculateCDCSS(ct2);
            }
            // Single-bit flags are masked with 0x01. SqueryMode and AutoCall take the whole low
            // nibble, and bit 3 of byte 4 is never read.
            bufForData.dataChannelInfor[no_ch].PowerMode = (byte1 >> 7) & 0x01;
            bufForData.dataChannelInfor[no_ch].BandWide = (byte1 >> 6) & 0x01;
            bufForData.dataChannelInfor[no_ch].ScanAdd = (byte1 >> 5) & 0x01;
            bufForData.dataChannelInfor[no_ch].Detected_Code = (byte1 >> 1) & 0x01;
            bufForData.dataChannelInfor[no_ch].JmpFreq = byte1 & 0x01;
            bufForData.dataChannelInfor[no_ch].Cepstrum = (byte2 >> 7) & 0x01;
            bufForData.dataChannelInfor[no_ch].EscapeNet = (byte2 >> 6) & 0x01;
            bufForData.dataChannelInfor[no_ch].BusyLock = (byte2 >> 4) & 0x01;
            bufForData.dataChannelInfor[no_ch].SqueryMode = byte2 & 0x0f;
            bufForData.dataChannelInfor[no_ch].Compand = (byte3 >> 7) & 0x01;
            bufForData.dataChannelInfor[no_ch].Scram = (byte3 >> 6) & 0x01;
            bufForData.dataChannelInfor[no_ch].AutoCall = byte3 & 0x0f;
        }
        /// <summary>
        /// Copies one setting per byte. VoxDelay is stored one higher than it is shown, so a stored
        /// 3 reads as 2.
        /// </summary>
        private void explainSystemData1(Byte[] data)
        {
            bufForData.dataSysInfor.ToT = data[0];
            bufForData.dataSysInfor.TOTAlarm = data[1];
            bufForData.dataSysInfor.TOTKeyAgain = data[2];
            bufForData.dataSysInfor.ToTResume = data[3];
            bufForData.dataSysInfor.Sql = data[4];
            bufForData.dataSysInfor.VoxLv = data[5];
            bufForData.dataSysInfor.VoxDelay = data[6] - 1;
            bufForData.dataSysInfor.Save = data[7];
        }
        /// <summary>
        /// Byte 0 holds Beep in bit 7, Voice in bits 5 to 6 and Tail in bits 0 to 2. Byte 1 holds
        /// Jmp in bits 0 to 1, Testjump in bit 2, Testmode in bits 3 to 4 and Noise_Cancellation in
        /// bit 6. The value 0xA4 that loadSystemData2 writes reads back as Beep 1, Voice 1, Tail 4.
        /// </summary>
        private void explainSystemData2(Byte[] data)
        {
            bufForData.dataSysInfor.Beep = (data[0] >> 7) & 0x01;
            bufForData.dataSysInfor.Voice = (data[0] >> 5) & 0x03;
            bufForData.dataSysInfor.Tail = data[0] & 0x07;
            bufForData.dataSysInfor.Jmp = data[1] & 0x03;
            bufForData.dataSysInfor.Testjump = (data[1] >> 2) & 0x01;
            bufForData.dataSysInfor.Testmode = (data[1] >> 3) & 0x03;
            bufForData.dataSysInfor.Noise_Cancellation = (data[1] >> 6) & 0x01;
        }
        /// <summary>
        /// Only the first two bytes are used; the zero bytes that loadSystemData3 writes after them
        /// are not read.
        /// </summary>
        private void explainSystemData3(Byte[] data)
        {
            bufForData.dataSysInfor.Scanmode = data[0];
            bufForData.dataSysInfor.PriorCh = data[1];
        }
        /// <summary>
        /// Six key settings, one per byte; the last two bytes are not read.
        /// </summary>
        private void explainSystemData4(Byte[] data)
        {
            bufForData.dataSysInfor.PF1Short = data[0];
            bufForData.dataSysInfor.PF1Long = data[1];
            bufForData.dataSysInfor.PF2Short = data[2];
            bufForData.dataSysInfor.PF2Long = data[3];
            bufForData.dataSysInfor.PF3Short = data[4];
            bufForData.dataSysInfor.PF3Long = data[5];
        }

        /// <summary>
        /// Takes up to six printable ASCII bytes (32 to 126), stopping at the first other byte, and
        /// stores them as both ProgramPwd and OptPwd. Byte 6 becomes Pd. For example, '1', '2',
        /// '3', 0x00 gives '123', and a first byte of 0 gives an empty password.
        /// </summary>
        private void explainProgramPwd(Byte[] data)
        {
            int i;
            string str = "";
            Byte[] ascb = new Byte[6];
            ASCIIEncoding ascii = new ASCIIEncoding();

            for (i = 0; i < 6; i++)
            {
                if (data[i] < 32 || data[i] > 126)
                {
                    break;
                }
                ascb[i] = data[i];
            }
            if (i > 0)
            {
                str = ascii.GetString(ascb, 0, i);
            }

            bufForData.dataSysInfor.ProgramPwd = str;
            bufForData.dataSysInfor.OptPwd = str;
            bufForData.dataSysInfor.Pd = data[6];
        }
        /// <summary>
        /// The send speed, first-word time and first-word delay are stored one higher than shown,
        /// and the preload time five higher; loadDTMFData1 adds these offsets back. Byte 4 holds
        /// SideTone in bit 7, RemoteKillType in bit 6 and AutoResponse in bits 4 to 5.
        /// </summary>
        private void explainDTMFData1(Byte[] data)
        {
            bufForData.dataDtmf.SpeedSendDtmf = data[0] - 1;
            bufForData.dataDtmf.DtmfPreloadTime = data[1] - 5;
            bufForData.dataDtmf.FirstWordTime = data[2] - 1;
            bufForData.dataDtmf.FirstWordDelayTime = data[3] - 1;
            bufForData.dataDtmf.SideTone = (data[4] >> 7) & 0x01;
            bufForData.dataDtmf.RemoteKillType = (data[4] >> 6) & 0x01;
            bufForData.dataDtmf.AutoResponse = (data[4] >> 4) & 0x03;
            bufForData.dataDtmf.CallGroupWord = data[5];
            bufForData.dataDtmf.AutoResetTime = data[6];
        }
        /// <summary>
        /// data1[0] is the number of codes. Up to seven follow in data1[1..7], and any more
        /// continue from data2[0]. For example, a length of 10 takes data1[1..7] and then
        /// data2[0..2]. A code of 16 or more, or a length beyond the second block, throws inside
        /// the try, and the string built so far is returned.
        /// </summary>
        private string explainDTMFWordData(Byte[] data1, Byte[] data2)
        {
            int length = data1[0];
            string str = "";
            try
            {
                if (length > 7)
                {
                    for (int i = 1; i < 8; i++)
                    {
                        str += TABLE_DTMF_WORD[data1[i]];
                    }
                    for (int i = 0; i < length + 1 - 8; i++)
                    {
                        str += TABLE_DTMF_WORD[data2[i]];
                    }
                }
                else if (length > 0)
                {
                    for (int i = 1; i < length + 1; i++)
                    {
                        str += TABLE_DTMF_WORD[data1[i]];
                    }
                }
                else
                {
                    str = "";
                }
            }
            catch
            {
            }
            return str;
        }
        //数字拨号，特征呼叫固化存储区
        private string explainStorageData(Byte[] data1, Byte[] data2)
        {
            // Collects up to sixteen codes, eight from each block, stopping at the first 0xFF. An
            // unknown code ends the string early without an error.
            string str = "";
            try
            {
                for (int i = 0; i < 8; i++)
                {
                    if (data1[i] != 255)
                    {
                        str += TABLE_DTMF_WORD[data1[i]];
                    }
                    else
                    {
                        return str;
                    }
                }
                for (int i = 0; i < 8; i++)
                {
                    if (data2[i] != 255)
                    {
                        str += TABLE_DTMF_WORD[data2[i]];
                    }
                    else
                    {
                        return str;
                    }
                }
            }
            catch
            {
            }
            return str;
        }
        /// <summary>
        /// Builds up to 16 printable characters and stores them as Embeddedinformation. For
        /// example, 'ABCDEFGH' followed by 'IJ', 0xFF gives 'ABCDEFGHIJ', and a 0 byte at index 3
        /// of the first block gives three characters.
        /// </summary>
        private void explainInsertData(Byte[] data1, Byte[] data2)
        {
            int i;
            string str = "";
            Byte[] ascb = new Byte[16];
            ASCIIEncoding ascii = new ASCIIEncoding();

            for (i = 0; i < 8; i++)
            {
                if (data1[i] < 32 || data1[i] > 126)
                {
                    ascb[i] = 0;
                    break;
                }
                ascb[i] = data1[i];
            }
            // This loop runs only when all eight bytes of the first block were printable, so i
            // reached 8. A break above leaves i below 8 and skips it.
            for (; i >= 8 && i < 16; i++)
            {
                if (data2[i - 8] < 32 || data2[i - 8] > 126)
                {
                    break;
                }
                ascb[i] = data2[i - 8];
            }
            if (i > 0)
            {
                str = ascii.GetString(ascb, 0, i);
            }

            bufForData.dataRadioInfo.Embeddedinformation = str;
        }

        /// <summary>
        /// Takes up to six printable characters, stopping at the first other byte. HANDSHAKE4
        /// passes five reply bytes followed by a 0.
        /// </summary>
        private void explainRadioVersion(byte[] data)
        {
            int i;
            string str = "";
            Byte[] ascb = new Byte[16];
            ASCIIEncoding ascii = new ASCIIEncoding();

            for (i = 0; i < 6; i++)
            {
                if (data[i] < 32 || data[i] > 126)
                {
                    ascb[i] = 0;
                    break;
                }
                ascb[i] = data[i];
            }
            if (i > 0)
            {
                str = ascii.GetString(ascb, 0, i);
            }

            bufForData.dataRadioInfo.SoftwareVersion = str;
        }
		/// <summary>
		/// Stores byte 9 of the reply as the band only when it is 0 to 3; any other value leaves
		/// FrequencyBand unchanged.
		/// </summary>
		private void explainFreqBand(byte[] data)
        {
            if((data[9] >= 0)&&(data[9] < 4))
            {
                bufForData.dataRadioInfo.FrequencyBand = data[9];
            }
        }

        /// <summary>
        /// Takes up to 12 printable characters as SerialNumber: eight from data1 and then, only if
        /// all eight were printable, four from data2.
        /// </summary>
        private void explainRadioInfo(Byte[] data1, Byte[] data2)
        {
            int i;
            string str = "";
            Byte[] ascb = new Byte[16];
            ASCIIEncoding ascii = new ASCIIEncoding();

            for (i = 0; i < 8; i++)
            {
                if (data1[i] < 32 || data1[i] > 126)
                {
                    break;
                }
                ascb[i] = data1[i];
            }
            for (; i >= 8 && i < 12; i++)
            {
                if (data2[i - 8] < 32 || data2[i - 8] > 126)
                {
                    break;
                }
                ascb[i] = data2[i - 8];
            }
            if (i > 0)
            {
                str = ascii.GetString(ascb, 0, i);
            }

            bufForData.dataRadioInfo.SerialNumber = str;
        }
        /// <summary>
        /// Always returns eight characters. Bytes after the first unprintable one stay 0 and come
        /// out as NUL characters. The two halves written by loadLastSetTime, such as 'dd HH:mm',
        /// come back unchanged.
        /// </summary>
        private string explainLastSetTime1(Byte[] data1)
        {
            int i;
            string str = "";
            Byte[] ascb = new Byte[8];
            ASCIIEncoding ascii = new ASCIIEncoding();

            for (i = 0; i < 8; i++)
            {
                if (data1[i] < 32 || data1[i] > 126)
                {
                    ascb[i] = 0;
                    break;
                }
                ascb[i] = data1[i];
            }
            str = ascii.GetString(ascb, 0, 8);

            return str;
        }
        /// <summary>
        /// Each of the four bytes gives two lowercase hex digits, high nibble first, so 0x12, 0x34,
        /// 0xAB, 0xCD gives '1234abcd'.
        /// </summary>
        private string explainFreqMeasureCode(Byte[] data1)
        {
            string str = "";
            Byte[] buf = new Byte[8];
            buf[0] = (Byte)((data1[0] >> 4) & 0x0f);
            buf[1] = (Byte)(data1[0] & 0x0f);
            buf[2] = (Byte)((data1[1] >> 4) & 0x0f);
            buf[3] = (Byte)(data1[1] & 0x0f);
            buf[4] = (Byte)((data1[2] >> 4) & 0x0f);
            buf[5] = (Byte)(data1[2] & 0x0f);
            buf[6] = (Byte)((data1[3] >> 4) & 0x0f);
            buf[7] = (Byte)(data1[3] & 0x0f);

            for (int i = 0; i < 8; i++)
            {
                str += number_Table[buf[i]];
            }

            return str;
        }
        //Load
        private Byte[] calculateFreqForTx(string freq)
        {
            // Parses a decimal string in the current culture's number format, scales it by
            // 1,000,000 and stores the result big-endian. For example, '438.5' gives 438500000,
            // stored as 0x1A, 0x22, 0xFA, 0xA0, which calculateFreq turns back into '438.500000'.
            // A string that fails to parse gives four 0xFF bytes.
            Byte[] buf = new Byte[4];
            UInt32 intBuff = 0;
            try
            {
                double doubBuff = double.Parse(freq);
                // Rounding instead of truncating keeps a product that falls a hair below a whole
                // number from losing one unit to floating-point error.
                intBuff = (UInt32)Math.Round(doubBuff * 1000000);
                buf[0] = (byte)(intBuff >> 24);
                buf[1] = (byte)(intBuff >> 16);
                buf[2] = (byte)(intBuff >> 8);
                buf[3] = (byte)(intBuff);
            }
            catch
            {
                buf[0] = 0xFF;
                buf[1] = 0xFF;
                buf[2] = 0xFF;
                buf[3] = 0xFF;
            }
            return buf;
        }
        /// <summary>
        /// Encodes a tone string as two bytes, the first of which goes first in the block. 'DnnnN'
        /// or 'DnnnI' stores the three digits as nibbles with 0x80 or 0xC0 added to the high byte,
        /// so 'D023N' gives 0x80, 0x23; any fifth character other than 'N' is treated as 'I'.
        /// 'OFF', 'Off' and '关' give 0xFF, 0xFF. An empty string throws.
        /// </summary>
        private Byte[] calculateSubAudio(string strDat)
        {
            Byte[] buf = new Byte[2];
            int i1, i2, i3, i4, len;
            UInt16 subAudioFreq;
            Byte a, b, c, d;
            if ((strDat[0] == 'D') && (strDat.Length == 5))
            {
                i1 = int.Parse(strDat[1].ToString());
                i2 = int.Parse(strDat[2].ToString());
                i3 = int.Parse(strDat[3].ToString());
                i4 = ((i1 << 8) | (i2 << 4) | (i3));

                if (strDat[4] == 'N')
                {
                    buf[0] = (byte)((i4 >> 8) | 0x80);
                    buf[1] = (byte)(i4);
                }
                else			//strDat[4] == 'I'
                {
                    buf[0] = (byte)((i4 >> 8) | 0xC0);
                    buf[1] = (byte)(i4);
                }
            }
            else
            {
                if ((strDat != "OFF") && (strDat != "Off") && (strDat != "关"))
                {
                    len = strDat.Length;
                    len -= 2;
                    // Removes the character two places from the end, which is the decimal point
                    // when exactly one digit follows it, so '123.1' becomes '1231'.
                    strDat = strDat.Remove(len, 1);
                    subAudioFreq = ushort.Parse(strDat);
                    // Splits the value into four decimal digits and packs them as nibbles:
                    // thousands and hundreds into buf[0], tens and units into buf[1]. For example,
                    // 885 gives 0x08 and 0x85.
                    a = (byte)(subAudioFreq % 10);
                    b = (byte)((subAudioFreq % 100) / 10);
                    c = (byte)((subAudioFreq % 1000) / 100);
                    d = (byte)(subAudioFreq / 1000);
                    buf[1] = (byte)((b << 4) | a);
                    buf[0] = (byte)((d << 4) | c);
                }
                else
                {
                    buf[1] = 0xff;
                    buf[0] = 0xff;
                }
            }
            return buf;
        }
        /// <summary>
        /// Writes TOTAlarm, TOTKeyAgain, ToTResume and Sql into bytes 8 to 11. Bytes 7, 12, 13 and
        /// 14, which explainSystemData1 reads as ToT, VoxLv, VoxDelay and Save, are written as 3,
        /// 0, 3 and 1, so VoxDelay reads back as 2.
        /// </summary>
        private void loadSystemData1(Byte[] buffer, DataSystemInfo data)
        {
            buffer[7] = 3;
            buffer[8] = (byte)data.TOTAlarm;
            buffer[9] = (byte)data.TOTKeyAgain;
            buffer[10] = (byte)data.ToTResume;
            buffer[11] = (byte)data.Sql;
            buffer[12] = 0;
            buffer[13] = 3;
            buffer[14] = 1;
        }

        /// <summary>
        /// Byte 7 is the constant 0x80 | 0x20 | 0x04 = 0xA4. Byte 8 packs Jmp, Testjump, Testmode
        /// and Noise_Cancellation at the positions explainSystemData2 reads. Bytes 9 to 14 keep the
        /// template's 0xFF.
        /// </summary>
        private void loadSystemData2(Byte[] buffer, DataSystemInfo data)
        {
            buffer[7] = 0;
            buffer[7] |= 0x80;
            buffer[7] |= 0x20;
            buffer[7] |= 0x04;

            buffer[8] = 0;
            buffer[8] |= (byte)(data.Jmp);
            buffer[8] |= (byte)(data.Testjump << 2);
            buffer[8] |= (byte)(data.Testmode << 3);
            buffer[8] |= (byte)(data.Noise_Cancellation << 6);
        }

        /// <summary>
        /// Scanmode and PriorCh, followed by six zero bytes.
        /// </summary>
        private void loadSystemData3(Byte[] buffer, DataSystemInfo data)
        {
            buffer[7] = (byte)data.Scanmode;
            buffer[8] = (byte)data.PriorCh;
            buffer[9] = 0;
            buffer[10] = 0;
            buffer[11] = 0;
            buffer[12] = 0;
            buffer[13] = 0;
            buffer[14] = 0;
        }
        /// <summary>
        /// The six key settings, followed by two 0xFF bytes.
        /// </summary>
        private void loadSystemData4(Byte[] buffer, DataSystemInfo data)
        {
            buffer[7] = (byte)data.PF1Short;
            buffer[8] = (byte)data.PF1Long;
            buffer[9] = (byte)data.PF2Short;
            buffer[10] = (byte)data.PF2Long;
            buffer[11] = (byte)data.PF3Short;
            buffer[12] = (byte)data.PF3Long;
            buffer[13] = 0xff;
            buffer[14] = 0xff;
        }

        /// <summary>
        /// Clears bytes 7 to 12, the six characters explainProgramPwd reads back, then copies the
        /// ASCII password from byte 7 on. The password is expected to be at most six characters: a
        /// seventh lands in byte 13, which writeInfo then sets to 0, and a ninth falls outside the
        /// 15-byte frame and throws.
        /// </summary>
        private void loadProgramPwd(Byte[] buffer, DataSystemInfo data)
        {
            ASCIIEncoding ascii = new ASCIIEncoding();
            Byte[] pwdb = ascii.GetBytes(data.ProgramPwd);
            buffer[7] = 0;
            buffer[8] = 0;
            buffer[9] = 0;
            buffer[10] = 0;
            buffer[11] = 0;
            buffer[12] = 0;
            for (int i = 0; i < pwdb.Length; i++)
            {
                buffer[(i + 4) + 3] = pwdb[i];
            }
        }

        /// <summary>
        /// Formats the current local time as 'yyyy-MM-dd HH:mm', which is 16 ASCII characters, and
        /// splits it into the two static 8-byte halves 'yyyy-MM-' and 'dd HH:mm'.
        /// </summary>
        private void loadLastSetTime()
        {
            ASCIIEncoding ascii = new ASCIIEncoding();
            string str = "";
            Byte[] ascb1 = new Byte[8];
            Byte[] ascb2 = new Byte[8];
            str = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            Byte[] ascb = ascii.GetBytes(str);
            for (int i = 0; i < 8; i++)
            {
                ascb1[i] = ascb[i];
                ascb2[i] = ascb[i + 8];
            }
            lastsettime1 = ascb1;
            lastsettime2 = ascb2;
        }
        /// <summary>
        /// Left-pads to eight characters with '0' and parses each pair as a hex byte, so 'abc'
        /// gives 0x00, 0x00, 0x0A, 0xBC. More than eight characters overflow the 4-byte result and
        /// throw, and so does a pair that is not hex; DoIt reports both as ILLEGAL_DATA.
        /// </summary>
        private Byte[] loadFreqMeasureCode(string data)
        {
            Byte[] buff = new Byte[4];
            string str = data.PadLeft(8, '0');
            for (int i = 0; i < str.Length / 2; i++)
            {
                buff[i] = Convert.ToByte(str.Substring(i * 2, 2), 16);
            }
            return buff;
        }

        /// <summary>
        /// Adds back the offsets of 1, 5, 1 and 1 that explainDTMFData1 removes. It packs SideTone,
        /// RemoteKillType and AutoResponse into byte 11 and ends the block with 0xFF.
        /// </summary>
        private void loadDTMFData1(Byte[] buffer, DataDTMF data)
        {
            buffer[7] = (byte)(data.SpeedSendDtmf + 1);
            buffer[8] = (byte)(data.DtmfPreloadTime + 5);
            buffer[9] = (byte)(data.FirstWordTime +1);
            buffer[10] = (byte)(data.FirstWordDelayTime+ 1);

            buffer[11] = 0;
            buffer[11] |= (Byte)(data.SideTone << 7);
            buffer[11] |= (Byte)(data.RemoteKillType << 6);
            buffer[11] |= (Byte)(data.AutoResponse << 4);
            buffer[12] = (Byte)data.CallGroupWord;
            buffer[13] = (byte)data.AutoResetTime;
            buffer[14] = 0xff;
        }
        /// <summary>
        /// Byte 0 is the length, followed by one code per character: '0' to '9' become 0 to 9, 'A'
        /// to 'D' become 10 to 13, '*' becomes 14 and '#' becomes 15. Other characters leave 0xFF.
        /// For example, '12A#' gives 4, 1, 2, 10, 15 and then 0xFF. Ten characters fill the 11
        /// bytes; more throw.
        /// </summary>
        private Byte[] setDTMFWord2Hex(string str)
        {
            Byte[] buff = new Byte[] { 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255 };
            buff[0] = (byte)str.Length;
            ASCIIEncoding ascii = new ASCIIEncoding();
            Byte[] ascb = ascii.GetBytes(str);
            for (int i = 0; i < str.Length; i++)
            {
                if (ascb[i] >= 48 && ascb[i] <= 57)
                {
                    buff[i + 1] = (byte)(ascb[i] - 48);
                }
                else if (ascb[i] >= 65 && ascb[i] <= 68)
                {
                    buff[i + 1] = (byte)(ascb[i] - 55);
                }
                else if (ascb[i] == 42)
                {
                    buff[i + 1] = 14;
                }
                else if (ascb[i] == 35)
                {
                    buff[i + 1] = 15;
                }
            }
            return buff;
        }
        /// <summary>
        /// Produces sixteen code bytes with 0xFF after the last character. Digits map to 0 to 9,
        /// and every other character maps to its ASCII code minus 55, so 'A' becomes 10. More than
        /// sixteen characters throw.
        /// </summary>
        private Byte[] setAutoDialStorage(string str)
        {
            Byte[] buff = new Byte[] { 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255 };
            ASCIIEncoding ascii = new ASCIIEncoding();
            Byte[] ascb = ascii.GetBytes(str);
            for (int i = 0; i < str.Length; i++)
            {
                if (ascb[i] >= 48 && ascb[i] <= 57)
                {
                    buff[i] = (byte)(ascb[i] - 48);
                }
                else
                {
                    buff[i] = (byte)(ascb[i] - 55);
                }
            }
            return buff;
        }
        /// <summary>
        /// Copies the ASCII text into 16 zero bytes; the zeros after the text end
        /// explainInsertData's scan when the text is read back. More than 16 characters throw.
        /// </summary>
        private Byte[] setInsertData(DataRadioInfo data)
        {
            Byte[] buff = new Byte[16];
            Byte[] ascb;
            ASCIIEncoding ascii = new ASCIIEncoding();
            ascb = ascii.GetBytes(data.Embeddedinformation);
            for (int i = 0; i < ascb.Length; i++)
            {
                buff[i] = ascb[i];
            }
            return buff;
        }
        /// <summary>
        /// Copies the ASCII serial number into 12 zero bytes, which writeInfo1 splits eight and
        /// four over 0x3E0 and 0x3E8. More than 12 characters throw.
        /// </summary>
        private Byte[] setRadioInfo1(DataRadioInfo data)
        {
            Byte[] buff = new Byte[12];
            Byte[] ascb;
            ASCIIEncoding ascii = new ASCIIEncoding();
            ascb = ascii.GetBytes(data.SerialNumber);
            for (int i = 0; i < ascb.Length; i++)
            {
                buff[i] = ascb[i];
            }
            return buff;
        }
        /// <summary>
        /// Compares byte 9 of the handshake reply with the band being written. A difference sets
        /// freqBandMismatch to 1; a match leaves it as it was.
        /// </summary>
        private void setRadioInfo2(Byte[] buffer, DataRadioInfo data)
        {
            if(!(buffer[9] == ((Byte)data.FrequencyBand)))
            {
                freqBandMismatch = 1;
            }
        }
        /// <summary>
        /// Copies the command into send_data_package, replaces byte 1 with Length - 1 and byte 2
        /// with 0x81, and stores the XOR of bytes 3 to Length - 1 at index Length. For example,
        /// read_cmd (7 bytes) becomes 8 bytes, with 6 at index 1 and the XOR of indexes 3 to 6 at
        /// index 7. The source array itself is not changed.
        /// </summary>
        private void Composition_Package(byte[] data)
        {
            int count = data.Length + 1;
            byte check = 0;

            for (int i = 0; i < data.Length; i++)
            {
                send_data_package[i] = data[i];
            }

            send_data_package[1] = (byte)(count - 2);
            send_data_package[2] = 0x81;

            for (int i = 0; i < count - 4; i++)
            {
                check ^= send_data_package[3 + i];
            }
            send_data_package[count - 1] = check;
        }

        //关闭串口
        private void CloseComPort()
        {
            // Called by the timer before it renames the port for the next attempt.
            if (sp.IsOpen == true)
            {
                sp.Close();
            }
        }
        //打开串口
        internal bool ConfigComPort(string pName)
        {
            // Sets 9600 baud, 8 data bits, no parity, one stop bit, 1024-byte buffers and DTR and
            // RTS on, then reports whether Open succeeded. Only exceptions from Open are caught.
            sp.PortName = pName;
            sp.BaudRate = 9600;
            sp.DataBits = 8;
            sp.Parity = Parity.None;
            sp.StopBits = StopBits.One;
            sp.WriteBufferSize = 1024;
            sp.ReadBufferSize = 1024;
            sp.DtrEnable = true;
            sp.RtsEnable = true;
            try
            {
                sp.Open();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Handles one tick. Outside a retry it marks the tick and decrements timesForRetry. While
        /// counts remain, it sends a handshake wait back to HANDSHAKE1 and clears the mark. At zero
        /// during HANDSHAKE2, it opens the next port name that opens, raises comstate and restarts
        /// the handshake. When the list runs out, or in any other state, it clears
        /// flagTransmitting.
        /// </summary>
        void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The list of port names is fetched again on every tick, so pIdx indexes the current
            // list.
            string[] comPortMap = SerialPort.GetPortNames();
            if (flagRetry == false)
            {
                flagRetry = true;
                // The third tick after timesForRetry was reset to 3 reaches zero here.
                if (--timesForRetry == 0)
                {
                    if (state == STATE.STATE_HANDSHAKE2)
                    {
                        CloseComPort();
                        // pIdx is advanced before use, so the port at the current index is not
                        // tried again, and names that fail to open are skipped.
                        pIdx++;
                        //打不开的串口跳过，继续找下一个
                        while ((pIdx < comPortMap.Length) && (ConfigComPort(comPortMap[pIdx]) == false))
                        {
                            pIdx++;
                        }
                        if (pIdx < comPortMap.Length)
                        {
                            if (sp.IsOpen == true)
                            {
                                // comstate runs on the timer thread and tells subscribers which
                                // port the handshake will use next.
                                comstate(comPortMap[pIdx]);
                                timesForRetry = 3;
                                flagRetry = false;
                                state = STATE.STATE_HANDSHAKE1;
                            }
                        }
                        else
                        {
                            // No further port could be opened, so the handshake loop ends with
                            // ILLEAGE_HANDSHAKE.
                            flagTransmitting = false;
                        }
                    }
                    else
                    {
                        // For any step other than a handshake wait, the running loop ends and
                        // returns its failure value.
                        flagTransmitting = false;
                    }
                }
                else
                {
                    // A handshake wait that still has ticks left goes back to HANDSHAKE1, so the
                    // handshake frame is sent again once per tick.
                    if (state == STATE.STATE_HANDSHAKE2)
                    {
                        state = STATE.STATE_HANDSHAKE1;
                    }
                    flagRetry = false;
                }
            }
        }
    }
}

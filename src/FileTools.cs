/*
 * Saves a radio's settings as XML to a stream and loads them back from an XML file. save opens a
 * root element named by theNameOfCompany and writes three sections in turn: the radio information,
 * sixteen channel elements, and the system parameters split into three child elements. Every value
 * goes out as an attribute named from the string tables. read walks the file node by node, matches
 * element names, and takes attributes by position rather than by name, so the attribute order in
 * the save methods and the indices in read must stay in step. Parsed values go into a fresh
 * DataApplication first and are copied into the caller's object only when the root marker was seen
 * and nothing threw.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;

using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;

namespace CPS_NoneDisplay.Data
{
    /// <summary>
    /// Holds no state besides the name tables, and nothing here modifies them, so one instance can
    /// serve both save and read.
    /// </summary>
    class FileTools
    {
        /// <summary>
        /// Index 0 is the element name; indices 1 to 6 are attribute names in the order
        /// saveRadioInfo writes them, and read takes the attribute named by nodeRadioInfo[k] with
        /// GetAttribute(k - 1).
        /// </summary>
        private string[] nodeRadioInfo = {
                "对讲机信息", "型号", "序列号", "版本号", "频率范围", "嵌入信息", "跳频模式"
        };
        /// <summary>
        /// Index 0 names each per-channel element and indices 1 to 11 its attributes; the attribute
        /// written from nodeOfChannel[6] is the sixth on the element, so read takes it with
        /// GetAttribute(5).
        /// </summary>
        private string[] nodeOfChannel = {
            "信道数据", "信道号", "接收频率", "发射频率", "亚音解码", "亚音编码",
            "发射功率", "宽窄带", "扫描添加", "繁忙锁定", "跳频", "测码"
        };
        /// <summary>
        /// One row per child of 系统参数配置信息: general settings (17 entries), short and long presses of
        /// three keys (7 entries), and two measuring codes for each of 16 channels (33 entries); in
        /// each row index 0 is the element name that read's switch repeats as a literal, and the
        /// rest are attribute names in write order.
        /// </summary>
        private string[][] nodeOfSystemInfo={
            new string[]
            {"系统参数", "静噪等级", "语音播报","发射超时", "省电功能", "扫描模式", "新编程密码",
                "编程密码", "声控等级","声控延时", "尾音消除", "提示音", "跳频", "判断", "测频跳频", "测频模式",
                "降噪"},
            new string[]
            {"可编程按键", "可编程按键1_短按","可编程按键1_长按", "可编程按键2_短按", "可编程按键2_长按",
               "可编程按键3_短按","可编程按键3_长按" },
         new string[]
            {"测频码数据", "信道1_测频码1","信道1_测频码2", "信道2_测频码1", "信道2_测频码2","信道3_测频码1","信道3_测频码2",
                 "信道4_测频码1", "信道4_测频码2",
                 "信道5_测频码1","信道5_测频码2", "信道6_测频码1", "信道6_测频码2", "信道7_测频码1","信道7_测频码2",
                 "信道8_测频码1", "信道8_测频码2", "信道9_测频码1", "信道9_测频码2",
                 "信道10_测频码1","信道10_测频码2", "信道11_测频码1", "信道11_测频码2", "信道12_测频码1","信道12_测频码2",
                 "信道13_测频码1", "信道13_测频码2", "信道14_测频码1", "信道14_测频码2","信道15_测频码1","信道15_测频码2",
                 "信道16_测频码1", "信道16_测频码2"}
};
        /// <summary>
        /// Name of the root element save opens; read treats meeting an element of this name as the
        /// sign the file is one of its own, and without it the caller's data is left unchanged.
        /// </summary>
        private const string theNameOfCompany = "AT";
        
        /// <summary>
        /// Writes the whole DataApplication into the given stream and returns true only if every
        /// section was written without throwing. The stream stays the caller's: default
        /// XmlWriterSettings leave CloseOutput false, so closing the writer flushes but does not
        /// close the stream.
        /// </summary>
        public bool save(Stream path, DataApplication dat)
        {
            bool isWriteDone = false;
            XmlWriterSettings writeSet = new XmlWriterSettings();
            // Indent with NewLineOnAttributes puts each attribute on its own line; this only
            // changes layout, and read does not depend on it.
            writeSet.Indent = true;
            writeSet.NewLineOnAttributes = true;
            // Created outside the try, so a failure here escapes to the caller instead of
            // producing a false result.
            XmlWriter xWri = XmlWriter.Create(path, writeSet);

            try
            {
                xWri.WriteStartDocument();
                // The root is opened here but never ended explicitly; closing the writer below
                // ends it, together with the document.
                xWri.WriteStartElement(theNameOfCompany);

                // Section order only shapes the file: read finds sections by element name, so
                // these calls may be reordered, but the order of channels inside saveChannelInfo
                // decides their slots on reload.
                saveRadioInfo(xWri, dat.dataRadioInfo);
                saveChannelInfo(xWri, dat.dataChannelInfor);
                saveSystemInfo(xWri, dat.dataSysInfor);

                // Reached only when all three sections returned without throwing.
                isWriteDone = true;
            }
            catch (Exception e)
            {
                // Any exception from a section, for example a null string reaching TrimEnd or a
                // channel array shorter than 16, lands here and the method reports false.
                isWriteDone = false;
            }
            // Runs whether or not a section threw.
            xWri.Close();
            return isWriteDone;
        }
        /// <summary>
        /// Writes one 对讲机信息 element with six attributes; numbers go out as ToString text and read
        /// turns Model, FrequencyBand and JmpFreq back with int.Parse.
        /// </summary>
        private void saveRadioInfo(XmlWriter xWri, DataRadioInfo dat)
        {
            xWri.WriteStartElement(nodeRadioInfo[0]);
            xWri.WriteAttributeString(nodeRadioInfo[1], dat.Model.ToString());
            // Trailing '\0' characters are trimmed because XML cannot carry U+0000 and the writer
            // rejects it by default; read gets the trimmed text back, so a serial 'AB\0\0' saves
            // and reloads as 'AB'.
            xWri.WriteAttributeString(nodeRadioInfo[2], dat.SerialNumber.TrimEnd('\0'));
            xWri.WriteAttributeString(nodeRadioInfo[3], dat.SoftwareVersion);
            xWri.WriteAttributeString(nodeRadioInfo[4], dat.FrequencyBand.ToString());
            // Same trimming as the serial number; SoftwareVersion above is written as stored.
            xWri.WriteAttributeString(nodeRadioInfo[5], dat.Embeddedinformation.TrimEnd('\0'));
            xWri.WriteAttributeString(nodeRadioInfo[6], dat.JmpFreq.ToString());
            xWri.WriteEndElement();
        }
        /// <summary>
        /// Wraps sixteen 信道数据 elements in one list element; dat must hold at least 16 entries,
        /// since dat[0] to dat[15] are written in that order and read refills slots in file order.
        /// </summary>
        private void saveChannelInfo(XmlWriter xWri, DataChannelInfo[] dat)
        {
            xWri.WriteStartElement("信道参数列表");
            // The count 16 also bounds read's copy loop; changing it in one place only breaks the
            // round trip.
            for (int i = 0; i < 16; i++)
            {
                xWri.WriteStartElement(nodeOfChannel[0]);
                // ChannelID, RxFreq and TxFreq are written as stored strings, without the '\0'
                // trimming used for the radio strings.
                xWri.WriteAttributeString(nodeOfChannel[1], dat[i].ChannelID);
                xWri.WriteAttributeString(nodeOfChannel[2], dat[i].RxFreq);
                xWri.WriteAttributeString(nodeOfChannel[3], dat[i].TxFreq);
                xWri.WriteAttributeString(nodeOfChannel[4], dat[i].RxCtsDcs.ToString());
                xWri.WriteAttributeString(nodeOfChannel[5], dat[i].TxCtsDcs.ToString());
                xWri.WriteAttributeString(nodeOfChannel[6], dat[i].PowerMode.ToString());
                xWri.WriteAttributeString(nodeOfChannel[7], dat[i].BandWide.ToString());
                xWri.WriteAttributeString(nodeOfChannel[8], dat[i].ScanAdd.ToString());
                xWri.WriteAttributeString(nodeOfChannel[9], dat[i].BusyLock.ToString());
                xWri.WriteAttributeString(nodeOfChannel[10], dat[i].JmpFreq.ToString());
                // Detected_Code is the last attribute, read at index 10; appending new attributes
                // after it keeps every existing read index pointing at the same value.
                xWri.WriteAttributeString(nodeOfChannel[11], dat[i].Detected_Code.ToString());
                xWri.WriteEndElement();
            }
            // Ends the list element so the system section that follows is its sibling, not its
            // child.
            xWri.WriteEndElement();
        }
        /// <summary>
        /// Writes one wrapper element holding three children built from the three rows of
        /// nodeOfSystemInfo; each child is ended before the next opens, and the final
        /// WriteEndElement ends the wrapper.
        /// </summary>
        private void saveSystemInfo(XmlWriter xWri, DataSystemInfo dat)
        {
            xWri.WriteStartElement("系统参数配置信息");
            xWri.WriteStartElement(nodeOfSystemInfo[0][0]);
            xWri.WriteAttributeString(nodeOfSystemInfo[0][1], dat.Sql.ToString());
            xWri.WriteAttributeString(nodeOfSystemInfo[0][2], dat.Voice.ToString());
            xWri.WriteAttributeString(nodeOfSystemInfo[0][3], dat.ToT.ToString());
            xWri.WriteAttributeString(nodeOfSystemInfo[0][4], dat.Save.ToString());
            xWri.WriteAttributeString(nodeOfSystemInfo[0][5], dat.Scanmode.ToString());
            // The passwords get the same trailing '\0' trimming as the radio strings; the
            // attribute from index 6 carries ProgramPwd and the one from index 7 carries OptPwd,
            // which read takes back with GetAttribute(5) and GetAttribute(6).
            xWri.WriteAttributeString(nodeOfSystemInfo[0][6], dat.ProgramPwd.TrimEnd('\0'));
            xWri.WriteAttributeString(nodeOfSystemInfo[0][7], dat.OptPwd.TrimEnd('\0'));
            xWri.WriteAttributeString(nodeOfSystemInfo[0][8], dat.VoxLv.ToString());
            xWri.WriteAttributeString(nodeOfSystemInfo[0][9], dat.VoxDelay.ToString());
            xWri.WriteAttributeString(nodeOfSystemInfo[0][10], dat.Tail.ToString());
            xWri.WriteAttributeString(nodeOfSystemInfo[0][11], dat.Beep.ToString());
            xWri.WriteAttributeString(nodeOfSystemInfo[0][12], dat.Jmp.ToString());
            xWri.WriteAttributeString(nodeOfSystemInfo[0][13], dat.Pd.ToString());
            xWri.WriteAttributeString(nodeOfSystemInfo[0][14], dat.Testjump.ToString());
            xWri.WriteAttributeString(nodeOfSystemInfo[0][15], dat.Testmode.ToString());
            // 降噪 is written last, as attribute 15, which is the position read's nested try treats
            // as optional.
            xWri.WriteAttributeString(nodeOfSystemInfo[0][16], dat.Noise_Cancellation.ToString());
            xWri.WriteEndElement();
            // Each key gets a short-press then a long-press value, key 1 before key 2 before key
            // 3, matching read's indices 0 to 5.
            xWri.WriteStartElement(nodeOfSystemInfo[1][0]);
            xWri.WriteAttributeString(nodeOfSystemInfo[1][1], dat.PF1Short.ToString());
            xWri.WriteAttributeString(nodeOfSystemInfo[1][2], dat.PF1Long.ToString());
            xWri.WriteAttributeString(nodeOfSystemInfo[1][3], dat.PF2Short.ToString());
            xWri.WriteAttributeString(nodeOfSystemInfo[1][4], dat.PF2Long.ToString());
            xWri.WriteAttributeString(nodeOfSystemInfo[1][5], dat.PF3Short.ToString());
            xWri.WriteAttributeString(nodeOfSystemInfo[1][6], dat.PF3Long.ToString());
            xWri.WriteEndElement();
            // Thirty-two strings, two per channel: nodeOfSystemInfo[2][2k-1] and [2k] hold channel
            // k's first and second code, so channel 3 uses indices 5 and 6 and is read back with
            // GetAttribute(4) and GetAttribute(5).
            xWri.WriteStartElement(nodeOfSystemInfo[2][0]);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][1],dat.Frequency_measuring_code_1_1);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][2],dat.Frequency_measuring_code_1_2);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][3], dat.Frequency_measuring_code_2_1);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][4],dat.Frequency_measuring_code_2_2);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][5],dat.Frequency_measuring_code_3_1);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][6],dat.Frequency_measuring_code_3_2);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][7],dat.Frequency_measuring_code_4_1);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][8],dat.Frequency_measuring_code_4_2);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][9],dat.Frequency_measuring_code_5_1);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][10],dat.Frequency_measuring_code_5_2);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][11],dat.Frequency_measuring_code_6_1);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][12],dat.Frequency_measuring_code_6_2);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][13],dat.Frequency_measuring_code_7_1);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][14],dat.Frequency_measuring_code_7_2);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][15],dat.Frequency_measuring_code_8_1);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][16],dat.Frequency_measuring_code_8_2);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][17],dat.Frequency_measuring_code_9_1);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][18],dat.Frequency_measuring_code_9_2);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][19],dat.Frequency_measuring_code_10_1);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][20],dat.Frequency_measuring_code_10_2);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][21],dat.Frequency_measuring_code_11_1);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][22],dat.Frequency_measuring_code_11_2);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][23],dat.Frequency_measuring_code_12_1);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][24],dat.Frequency_measuring_code_12_2);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][25],dat.Frequency_measuring_code_13_1);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][26],dat.Frequency_measuring_code_13_2);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][27],dat.Frequency_measuring_code_14_1);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][28],dat.Frequency_measuring_code_14_2);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][29],dat.Frequency_measuring_code_15_1);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][30],dat.Frequency_measuring_code_15_2);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][31],dat.Frequency_measuring_code_16_1);
            xWri.WriteAttributeString(nodeOfSystemInfo[2][32],dat.Frequency_measuring_code_16_2);
            // The first call ends 测频码数据; the second ends the 系统参数配置信息 wrapper.
            xWri.WriteEndElement();
            xWri.WriteEndElement();
        }
        /// <summary>
        /// Loads a file written by save into dat and returns true only when the root marker was
        /// found and every step succeeded. Unlike save it opens a file path itself. All parsing
        /// goes into temp first, so a parse failure, an absent attribute or an absent root leaves
        /// dat as it was.
        /// </summary>
        public bool read(string path, DataApplication dat)
        {
            // Staging copy; for anything the file does not supply, such as channels after the last
            // 信道数据 element, its constructed values are what later get copied into dat.
            DataApplication temp = new DataApplication();

            try
            {
                // Slot the next 信道数据 element fills: the first fills 0, the sixteenth fills 15. An
                // extra channel element beyond the array's length throws, and the outer catch
                // returns false.
                int idx = 0;
                // Set only by meeting an element named theNameOfCompany; it gates the copy into
                // dat and is the return value.
                bool isCompanyOk = false;
                // The using disposes the reader even when a parse throws out of the loop.
                using (XmlReader rd = XmlReader.Create(path))
                {
                while (rd.Read())
                {
                    // Name is matched on every node, not only start tags. Leaf elements from save
                    // have no content and are written self-closing, so each is visited once. The
                    // wrapper elements and the XML declaration fall through unmatched, and the
                    // root's closing tag only sets the flag again.
                    string n = rd.Name;
                    switch (n)
                    {
                        // Case labels must be constants, which is why the root name is a const;
                        // the other labels repeat element names from the tables as literals and
                        // have to change with them.
                        case theNameOfCompany:
                            isCompanyOk = true;
                            break; 
                        case "对讲机信息":
                            // Attributes are taken by position in the order saveRadioInfo wrote
                            // them; int.Parse throws on empty or non-numeric text, and the outer
                            // catch turns that into false.
                            temp.dataRadioInfo.Model = int.Parse(rd.GetAttribute(0));
                            temp.dataRadioInfo.SerialNumber = (rd.GetAttribute(1));
                            temp.dataRadioInfo.SoftwareVersion = (rd.GetAttribute(2));
                            temp.dataRadioInfo.FrequencyBand = int.Parse(rd.GetAttribute(3));
                            temp.dataRadioInfo.Embeddedinformation = (rd.GetAttribute(4));
                            temp.dataRadioInfo.JmpFreq = int.Parse(rd.GetAttribute(5));
                            break;
                        case "信道数据":
                            // Position k here is nodeOfChannel[k+1] on the writing side; an
                            // element with fewer than eleven attributes throws from GetAttribute.
                            temp.dataChannelInfor[idx].ChannelID = (rd.GetAttribute(0));
                            temp.dataChannelInfor[idx].RxFreq = (rd.GetAttribute(1));
                            temp.dataChannelInfor[idx].TxFreq = (rd.GetAttribute(2));
                            temp.dataChannelInfor[idx].RxCtsDcs = (rd.GetAttribute(3));
                            temp.dataChannelInfor[idx].TxCtsDcs = (rd.GetAttribute(4));
                            temp.dataChannelInfor[idx].PowerMode = int.Parse(rd.GetAttribute(5));
                            temp.dataChannelInfor[idx].BandWide = int.Parse(rd.GetAttribute(6));
                            temp.dataChannelInfor[idx].ScanAdd = int.Parse(rd.GetAttribute(7));
                            temp.dataChannelInfor[idx].BusyLock = int.Parse(rd.GetAttribute(8));
                            temp.dataChannelInfor[idx].JmpFreq = int.Parse(rd.GetAttribute(9));
                            temp.dataChannelInfor[idx].Detected_Code = int.Parse(rd.GetAttribute(10));
                            // The slot follows element order in the file, not the 信道号 value, so an
                            // edited ChannelID does not move a channel to another slot.
                            idx++;
                            break;
                        case "系统参数":
                            temp.dataSysInfor.Sql = int.Parse(rd.GetAttribute(0));
                            temp.dataSysInfor.Voice = int.Parse(rd.GetAttribute(1));
                            temp.dataSysInfor.ToT = int.Parse(rd.GetAttribute(2));
                            temp.dataSysInfor.Save = int.Parse(rd.GetAttribute(3));
                            temp.dataSysInfor.Scanmode = int.Parse(rd.GetAttribute(4));
                            temp.dataSysInfor.ProgramPwd = (rd.GetAttribute(5));
                            temp.dataSysInfor.OptPwd = (rd.GetAttribute(6));
                            temp.dataSysInfor.VoxLv = int.Parse(rd.GetAttribute(7));
                            temp.dataSysInfor.VoxDelay = int.Parse(rd.GetAttribute(8));
                            temp.dataSysInfor.Tail = int.Parse(rd.GetAttribute(9));
                            temp.dataSysInfor.Beep = int.Parse(rd.GetAttribute(10));
                            temp.dataSysInfor.Jmp = int.Parse(rd.GetAttribute(11));
                            temp.dataSysInfor.Pd = int.Parse(rd.GetAttribute(12));
                            temp.dataSysInfor.Testjump = int.Parse(rd.GetAttribute(13));
                            temp.dataSysInfor.Testmode = int.Parse(rd.GetAttribute(14));
                            // The nested try lets a file without the trailing 降噪 attribute, or
                            // with a non-numeric one, load with Noise_Cancellation set to 0
                            // instead of failing the whole read; no other attribute gets this
                            // leniency.
                            try
                            {
                                temp.dataSysInfor.Noise_Cancellation = int.Parse(rd.GetAttribute(15));
                            }
                            catch (Exception e)
                            {
                                temp.dataSysInfor.Noise_Cancellation = 0;
                            }
                            break;
                        case "可编程按键":
                            // Same positions that saveSystemInfo writes from
                            // nodeOfSystemInfo[1][1] to [1][6].
                            temp.dataSysInfor.PF1Short = int.Parse(rd.GetAttribute(0));
                            temp.dataSysInfor.PF1Long = int.Parse(rd.GetAttribute(1));
                            temp.dataSysInfor.PF2Short = int.Parse(rd.GetAttribute(2));
                            temp.dataSysInfor.PF2Long = int.Parse(rd.GetAttribute(3));
                            temp.dataSysInfor.PF3Short = int.Parse(rd.GetAttribute(4));
                            temp.dataSysInfor.PF3Long = int.Parse(rd.GetAttribute(5));
                            break;
                        case "测频码数据":
                            // Measuring codes stay strings with no parsing, so any text loads, but
                            // an absent attribute still throws from GetAttribute.
                            temp.dataSysInfor.Frequency_measuring_code_1_1 = rd.GetAttribute(0);
                            temp.dataSysInfor.Frequency_measuring_code_1_2 = rd.GetAttribute(1);
                            temp.dataSysInfor.Frequency_measuring_code_2_1 = rd.GetAttribute(2);
                            temp.dataSysInfor.Frequency_measuring_code_2_2 = rd.GetAttribute(3);
                            temp.dataSysInfor.Frequency_measuring_code_3_1 = rd.GetAttribute(4);
                            temp.dataSysInfor.Frequency_measuring_code_3_2 = rd.GetAttribute(5);
                            temp.dataSysInfor.Frequency_measuring_code_4_1 = rd.GetAttribute(6);
                            temp.dataSysInfor.Frequency_measuring_code_4_2 = rd.GetAttribute(7);
                            temp.dataSysInfor.Frequency_measuring_code_5_1 = rd.GetAttribute(8);
                            temp.dataSysInfor.Frequency_measuring_code_5_2 = rd.GetAttribute(9);
                            temp.dataSysInfor.Frequency_measuring_code_6_1 = rd.GetAttribute(10);
                            temp.dataSysInfor.Frequency_measuring_code_6_2 = rd.GetAttribute(11);
                            temp.dataSysInfor.Frequency_measuring_code_7_1 = rd.GetAttribute(12);
                            temp.dataSysInfor.Frequency_measuring_code_7_2 = rd.GetAttribute(13);
                            temp.dataSysInfor.Frequency_measuring_code_8_1 = rd.GetAttribute(14);
                            temp.dataSysInfor.Frequency_measuring_code_8_2 = rd.GetAttribute(15);
                            temp.dataSysInfor.Frequency_measuring_code_9_1 = rd.GetAttribute(16);
                            temp.dataSysInfor.Frequency_measuring_code_9_2 = rd.GetAttribute(17);
                            temp.dataSysInfor.Frequency_measuring_code_10_1 = rd.GetAttribute(18);
                            temp.dataSysInfor.Frequency_measuring_code_10_2 = rd.GetAttribute(19);
                            temp.dataSysInfor.Frequency_measuring_code_11_1 = rd.GetAttribute(20);
                            temp.dataSysInfor.Frequency_measuring_code_11_2 = rd.GetAttribute(21);
                            temp.dataSysInfor.Frequency_measuring_code_12_1 = rd.GetAttribute(22);
                            temp.dataSysInfor.Frequency_measuring_code_12_2 = rd.GetAttribute(23);
                            temp.dataSysInfor.Frequency_measuring_code_13_1 = rd.GetAttribute(24);
                            temp.dataSysInfor.Frequency_measuring_code_13_2 = rd.GetAttribute(25);
                            temp.dataSysInfor.Frequency_measuring_code_14_1 = rd.GetAttribute(26);
                            temp.dataSysInfor.Frequency_measuring_code_14_2 = rd.GetAttribute(27);
                            temp.dataSysInfor.Frequency_measuring_code_15_1 = rd.GetAttribute(28);
                            temp.dataSysInfor.Frequency_measuring_code_15_2 = rd.GetAttribute(29);
                            temp.dataSysInfor.Frequency_measuring_code_16_1 = rd.GetAttribute(30);
                            temp.dataSysInfor.Frequency_measuring_code_16_2 = rd.GetAttribute(31);

                            break;
                    }

                }
                rd.Close();
                }

                // Runs only after the reader is disposed and every element parsed; it assigns
                // field by field into what dat already holds instead of replacing dat's members.
                if (isCompanyOk == true)
                {
                    //----------------对讲机信息-----------------------
                    //对讲机型号
                    dat.dataRadioInfo.Model = temp.dataRadioInfo.Model;
                    //对讲机产品号
                    dat.dataRadioInfo.SerialNumber = temp.dataRadioInfo.SerialNumber;
                    //对讲机固件版本号
                    dat.dataRadioInfo.SoftwareVersion = temp.dataRadioInfo.SoftwareVersion;
                    //频率范围
                    dat.dataRadioInfo.FrequencyBand = temp.dataRadioInfo.FrequencyBand;
                    dat.dataRadioInfo.JmpFreq = temp.dataRadioInfo.JmpFreq;
                    dat.dataRadioInfo.Embeddedinformation = temp.dataRadioInfo.Embeddedinformation;
                    //---------------信道数据-------------------------
                    for (int i = 0; i < 16; i++)
                    {
                        // Copies all 16 slots, including any the file did not fill, which take
                        // temp's constructed values.
                        dat.dataChannelInfor[i].ChannelID = temp.dataChannelInfor[i].ChannelID;
                        dat.dataChannelInfor[i].RxFreq = temp.dataChannelInfor[i].RxFreq;
                        dat.dataChannelInfor[i].TxFreq = temp.dataChannelInfor[i].TxFreq;
                        //接收数字亚音
                        dat.dataChannelInfor[i].RxCtsDcs = temp.dataChannelInfor[i].RxCtsDcs;
                        //发射数字亚音
                        dat.dataChannelInfor[i].TxCtsDcs = temp.dataChannelInfor[i].TxCtsDcs;
                        //发射功率
                        dat.dataChannelInfor[i].PowerMode = temp.dataChannelInfor[i].PowerMode;
                        //带宽
                        dat.dataChannelInfor[i].BandWide = temp.dataChannelInfor[i].BandWide;
                        //扫描添加
                        dat.dataChannelInfor[i].ScanAdd = temp.dataChannelInfor[i].ScanAdd;
                        //繁忙锁定
                        dat.dataChannelInfor[i].BusyLock = temp.dataChannelInfor[i].BusyLock;
                        //跳频
                        dat.dataChannelInfor[i].JmpFreq = temp.dataChannelInfor[i].JmpFreq;
                        // A new channel field has to be added in saveChannelInfo, in the 信道数据 case
                        // and here, or it is saved but never reaches dat.
                        dat.dataChannelInfor[i].Detected_Code = temp.dataChannelInfor[i].Detected_Code;

                    }
                    //------------系统参数数据-----------------------
                    dat.dataSysInfor.Sql = temp.dataSysInfor.Sql;    //静噪等级
                    dat.dataSysInfor.Jmp = temp.dataSysInfor.Jmp; //跳频
                    dat.dataSysInfor.Pd = temp.dataSysInfor.Pd; //判断
                    dat.dataSysInfor.Voice = temp.dataSysInfor.Voice;    //启用语音播报
                    dat.dataSysInfor.ToT = temp.dataSysInfor.ToT;       //启用发射超时
                    dat.dataSysInfor.Save = temp.dataSysInfor.Save;    //启用省电功能
                    dat.dataSysInfor.Scanmode = temp.dataSysInfor.Scanmode;  //启用扫描模式
                    dat.dataSysInfor.ProgramPwd = temp.dataSysInfor.ProgramPwd;    //编程时密码
                    dat.dataSysInfor.OptPwd = temp.dataSysInfor.OptPwd;    //操作时密码
                    dat.dataSysInfor.Tail = temp.dataSysInfor.Tail;      //尾音消除
                    dat.dataSysInfor.Beep = temp.dataSysInfor.Beep;       //提示音
                    dat.dataSysInfor.VoxLv = temp.dataSysInfor.VoxLv;    //VOX等级
                    dat.dataSysInfor.VoxDelay = temp.dataSysInfor.VoxDelay;    //VOX延时
                    // Carries the 0 set by the nested catch when the file lacked a usable 降噪
                    // value.
                    dat.dataSysInfor.Noise_Cancellation = temp.dataSysInfor.Noise_Cancellation;    //降噪
                    dat.dataSysInfor.Testjump = temp.dataSysInfor.Testjump;   //测频跳频
                    dat.dataSysInfor.Testmode = temp.dataSysInfor.Testmode;  //测频模式
                    //-------可编程按键--------------------
                    dat.dataSysInfor.PF1Short = temp.dataSysInfor.PF1Short;
                    dat.dataSysInfor.PF1Long = temp.dataSysInfor.PF1Long; 
                    dat.dataSysInfor.PF2Short = temp.dataSysInfor.PF2Short;
                    dat.dataSysInfor.PF2Long = temp.dataSysInfor.PF2Long;
                    dat.dataSysInfor.PF3Short = temp.dataSysInfor.PF3Short;
                    dat.dataSysInfor.PF3Long = temp.dataSysInfor.PF3Long;
                    // Every field parsed above needs its copy in this block; one parsed into temp
                    // but left out here would be read and then silently dropped.
                    dat.dataSysInfor.Frequency_measuring_code_1_1 = temp.dataSysInfor.Frequency_measuring_code_1_1;
                    dat.dataSysInfor.Frequency_measuring_code_1_2 = temp.dataSysInfor.Frequency_measuring_code_1_2;
                    dat.dataSysInfor.Frequency_measuring_code_2_1 = temp.dataSysInfor.Frequency_measuring_code_2_1;
                    dat.dataSysInfor.Frequency_measuring_code_2_2 = temp.dataSysInfor.Frequency_measuring_code_2_2;
                    dat.dataSysInfor.Frequency_measuring_code_3_1 = temp.dataSysInfor.Frequency_measuring_code_3_1;
                    dat.dataSysInfor.Frequency_measuring_code_3_2 = temp.dataSysInfor.Frequency_measuring_code_3_2;
                    dat.dataSysInfor.Frequency_measuring_code_4_1 = temp.dataSysInfor.Frequency_measuring_code_4_1;
                    dat.dataSysInfor.Frequency_measuring_code_4_2 = temp.dataSysInfor.Frequency_measuring_code_4_2;
                    dat.dataSysInfor.Frequency_measuring_code_5_1 = temp.dataSysInfor.Frequency_measuring_code_5_1;
                    dat.dataSysInfor.Frequency_measuring_code_5_2 = temp.dataSysInfor.Frequency_measuring_code_5_2;
                    dat.dataSysInfor.Frequency_measuring_code_6_1 = temp.dataSysInfor.Frequency_measuring_code_6_1;
                    dat.dataSysInfor.Frequency_measuring_code_6_2 = temp.dataSysInfor.Frequency_measuring_code_6_2;
                    dat.dataSysInfor.Frequency_measuring_code_7_1 = temp.dataSysInfor.Frequency_measuring_code_7_1;
                    dat.dataSysInfor.Frequency_measuring_code_7_2 = temp.dataSysInfor.Frequency_measuring_code_7_2;
                    dat.dataSysInfor.Frequency_measuring_code_8_1 = temp.dataSysInfor.Frequency_measuring_code_8_1;
                    dat.dataSysInfor.Frequency_measuring_code_8_2 = temp.dataSysInfor.Frequency_measuring_code_8_2;
                    dat.dataSysInfor.Frequency_measuring_code_9_1 = temp.dataSysInfor.Frequency_measuring_code_9_1;
                    dat.dataSysInfor.Frequency_measuring_code_9_2 = temp.dataSysInfor.Frequency_measuring_code_9_2;
                    dat.dataSysInfor.Frequency_measuring_code_10_1 = temp.dataSysInfor.Frequency_measuring_code_10_1;
                    dat.dataSysInfor.Frequency_measuring_code_10_2 = temp.dataSysInfor.Frequency_measuring_code_10_2;
                    dat.dataSysInfor.Frequency_measuring_code_11_1 = temp.dataSysInfor.Frequency_measuring_code_11_1;
                    dat.dataSysInfor.Frequency_measuring_code_11_2 = temp.dataSysInfor.Frequency_measuring_code_11_2;
                    dat.dataSysInfor.Frequency_measuring_code_12_1 = temp.dataSysInfor.Frequency_measuring_code_12_1;
                    dat.dataSysInfor.Frequency_measuring_code_12_2 = temp.dataSysInfor.Frequency_measuring_code_12_2;
                    dat.dataSysInfor.Frequency_measuring_code_13_1 = temp.dataSysInfor.Frequency_measuring_code_13_1;
                    dat.dataSysInfor.Frequency_measuring_code_13_2 = temp.dataSysInfor.Frequency_measuring_code_13_2;
                    dat.dataSysInfor.Frequency_measuring_code_14_1 = temp.dataSysInfor.Frequency_measuring_code_14_1;
                    dat.dataSysInfor.Frequency_measuring_code_14_2 = temp.dataSysInfor.Frequency_measuring_code_14_2;
                    dat.dataSysInfor.Frequency_measuring_code_15_1 = temp.dataSysInfor.Frequency_measuring_code_15_1;
                    dat.dataSysInfor.Frequency_measuring_code_15_2 = temp.dataSysInfor.Frequency_measuring_code_15_2;
                    dat.dataSysInfor.Frequency_measuring_code_16_1 = temp.dataSysInfor.Frequency_measuring_code_16_1;
                    dat.dataSysInfor.Frequency_measuring_code_16_2 = temp.dataSysInfor.Frequency_measuring_code_16_2;
                } //endof if isCompanyOk == true
                // A well-formed file without the root marker still returns false here, with dat
                // untouched.
                return isCompanyOk;
            }
            catch
            {
                // Exceptions from opening the path, malformed XML, an absent attribute, int.Parse
                // or an out-of-range channel slot end here; dat is unchanged because the copy runs
                // only after all parsing.
                return false;
            }
        } //endof read
    }
}

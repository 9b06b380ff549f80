/*
 * Finds a keyboard and a mouse among the present HID interfaces by vendor and product ids read
 * from the application settings, opens read and write handles to each, and runs one reader thread
 * per device that decodes incoming reports. ExitfindMyDevice and ExitfindMyDeviceMouse stop any
 * running reader, then try each configured id pair in turn through FindTheHid or FindTheHidMouse;
 * a reader starts only when a matching interface is found and notification registration succeeds.
 * The readers dispatch on the report's second byte, storing values in public fields, filling the
 * shared MacroNameList collections, raising events on the reader thread and posting window
 * messages to frmMainHandle. Commands go out through SendToDevice64, whose tag picks the keyboard
 * or mouse write handle. endthread and endthreadMouse are the shared stop flags: a probe sets one
 * false when its reader starts, and setting it true makes that reader leave its loop.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections;
using System.Configuration;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Common
{
    public class HIDCommonClass
    {

        public enum ShowForm { 显示, 不显示 }

        public enum DeviceType
        {
            GK1050,
            GK1100,
            无设备
        }

        public enum MouseType
        { 
            MG400,
            MG400A,
            NoDecive
        }

        public bool isHaveDevice = false;
        /// <summary>
        /// True whenever no keyboard reader runs or a stop has been asked for. FindTheHid sets it
        /// false only just before starting MyThreadMethod, which polls it on each pass.
        /// ExitfindMyDevice and OnDeviceChange also read it to tell whether a probe started a
        /// reader.
        /// </summary>
        public bool endthread = true;
        /// <summary>
        /// Mouse counterpart of endthread. FindTheHidMouse clears it just before starting
        /// MyThreadMouseMethod, and ExitfindMyDeviceMouse reads it to decide whether to try its
        /// next id pair.
        /// </summary>
        public bool endthreadMouse = true;
        public Thread myThread;
        public Thread myMouseThread;
        public DeviceManagement MyDeviceManagement = new DeviceManagement();
        /// <summary>
        /// Shared by both probes. DeviceAttributes and Capabilities are overwritten by whichever of
        /// FindTheHid or FindTheHidMouse ran last, and each reader sizes its report buffer from
        /// Capabilities as they stand when that reader starts.
        /// </summary>
        public Hid MyHid = new Hid();
        /// <summary>
        /// Holds intvp entries that GetVendorAndProductIDCompare reads. An entry of any other type
        /// makes that method return false through its catch.
        /// </summary>
        public ArrayList IntVidPid = new ArrayList();
        static Object obj=new object();
        public bool isKeyboardManage = false;

        public int KeyBoardVID;
        public int KeyBoardPID;
        public int MouseVID;
        public int MousePID;

        /// <summary>
        /// Set by FindTheHid once a read path is chosen, and cleared by OnDeviceChange when the
        /// removed path matches. OnDeviceChange only re-probes the keyboard while this is false.
        /// </summary>
        public bool myDeviceDetected;
        public bool myDeviceDetectedMouse;

        /// <summary>
        /// Path of the keyboard read handle, also used to match removals. myDevicePathOutput holds
        /// the write path. The probe picks both from the same enumerated list with the same tests,
        /// so the two can be the same string.
        /// </summary>
        public string myDevicePathName;
        /// <summary>
        /// Path the mouse read handle is opened on. myDevicePathOutputMouse comes from a looser
        /// scan of the path list; it gets the write handle and is the mouse path that
        /// RegisteDeviceNotification registers.
        /// </summary>
        public string myDevicePathMouseName;
        SafeFileHandle hidHandle;
        SafeFileHandle hidHandleMouse;

        private string myDevicePathOutput;
        private string myDevicePathOutputMouse;
        private string hidUsage;

        /// <summary>
        /// Opened by the probes after detection. Each probe closes the previous pair before it
        /// searches again, and SendToDevice64 writes through the write handles.
        /// </summary>
        SafeFileHandle readHandle;
        SafeFileHandle writeHandle;
        SafeFileHandle readHandleMouse;
        SafeFileHandle writeHandleMouse;

        IntPtr deviceNotificationHandle;
        /// <summary>
        /// Both FindTheHid and FindTheHidMouse clear and refill this list, so it holds the
        /// interface paths seen by whichever probe ran last.
        /// </summary>
        private List<string> devicePathNameList = new List<string>();

        private IntPtr _frmMainHandle; 
        private IntPtr _frmMouseHandle;

        /// <summary>
        /// Filled by the mouse reader with a whole 65-byte report when command 0x0B arrives with
        /// subcommand 0x01.
        /// </summary>
        public byte[] GlobalDataBuffer = new byte[65];

        /// <summary>
        /// Collects relation bytes streamed by mouse command 0x0B subcommand 0x02. Subcommand 0x01
        /// and each mouse probe clear it.
        /// </summary>
        public ArrayList RelationDataList = new ArrayList();

        public int DPIvalueX = 0;
        public int DPIvalueY = 0;
        public int MousRPdata = 1;
        public bool IsDPIaction = false;
        public int KeyBoardMode = 0;       
        /// <summary>
        /// Big-endian value taken from bytes 4 and 5 of keyboard command 0x01. The value 0xffff
        /// also triggers a posted message.
        /// </summary>
        public int DataAccess = 0;
        /// <summary>
        /// Big-endian value from bytes 2 and 3 of keyboard command 0x05, set before SIZERead_event
        /// is raised.
        /// </summary>
        public int FLASHSize = 0;
        public int MouseFLASHSize = 0;
        /// <summary>
        /// Set by ExitfindMyDeviceMouse on each find, whether or not a reader started for that
        /// find.
        /// </summary>
        public MouseType mouseType;
        private bool isCount = false;
        public int DataAccessMouse = 0;
        public int LastAccessMouse = 0;
        /// <summary>
        /// Mouse command 0x02 raises Mousedown_event only while this is true. LastAccessMouse is
        /// updated either way.
        /// </summary>
        public bool MouseEnd = false;

        public int MouseAutoheightH = 0;
        public int MouseAutoheightL = 0;
        public int MouseMinheightH = 0;
        public int MouseMinheightL = 0;

        /// <summary>
        /// Reused by toConvertList on the mouse reader thread. It is emptied at the start of each
        /// call, so after a call it holds only the last report.
        /// </summary>
        public StringBuilder sb = new StringBuilder();
        /// <summary>
        /// Gets one decimal text line for each mouse report with command 0x07 and subcommand 0x03.
        /// </summary>
        public ArrayList _showCmdList = new ArrayList();
        public ArrayList RelationKeyboardList = new ArrayList();

        public int DeviceTag = 0;

        /// <summary>
        /// Window that receives the post for mouse command 0x0E subcommand 0x04. The owner sets it;
        /// the reader posts to whatever value it holds when the reply arrives.
        /// </summary>
        public IntPtr SettingHegHandle;

        /// <summary>
        /// Set true by mouse command 0x0E subcommand 0x07.
        /// </summary>
        public bool CanSet400Ahegiht = false;
        public bool MacroSend = true;
        /// <summary>
        /// USBState and RFState come from bytes 2 and 3 of mouse command 0x0D.
        /// </summary>
        public int USBState = 1;
        public int RFState = 1;
        public int KeyboardlightType = 0;
        public int KeyboardlightSpeed = 0;
        public int KeyboardlightLV = 0;
        public int KeyboardlightMode1Color = 0;
        public int KeyboardlightMode5Color = 0;
        public int KeyboardlightMode6Color = 0;
        public int MouseVersion = 0;
        public bool IsKeyboardinUpdateMode = false;
        /// <summary>
        /// Starts as GK1050. ExitfindMyDevice sets it when one of its attempts starts a reader.
        /// </summary>
        public HIDCommonClass.DeviceType _deviceType = DeviceType.GK1050;
        public bool IsFKNPable = true;

        
        /// <summary>
        /// Flat list of RGB triples from keyboard command 0x0B subcommand 0x05. A report with index
        /// byte 0 starts a new list.
        /// </summary>
        public ArrayList MyRGBColorList = new ArrayList();
        public ArrayList LockKeyColorList = new ArrayList();

        public int MyColorNum = 0;

        /// <summary>
        /// Wave colour components from bytes 3 to 5 of keyboard command 0x0F.
        /// </summary>
        public int WaveColorR = 0;
        public int WaveColorG = 0;
        public int WaveColorB = 0;        
        /// <summary>
        /// 当前型号显示标识
        /// </summary>
        public ShowForm myShow;        
        /// <summary>
        /// 当前是哪个键盘
        /// </summary>
        public int KeyBoardType = 0;
        /// <summary>
        /// Chooses the path for keyboard command 0x02. When true, down_event is raised. When false,
        /// a message is posted only if byte 5 is zero.
        /// </summary>
        public bool End = false;
        public int LastAccess = 0;
        /// <summary>
        /// 键盘窗口句柄
        /// </summary>
        public IntPtr frmMainHandle{get {return _frmMainHandle; }set { _frmMainHandle = value;} }
        /// <summary>
        /// 鼠标窗口句柄
        /// </summary>        
        public IntPtr frmMouseHandle {get{return _frmMouseHandle;}set{ _frmMouseHandle = value;} }
               

        #region
        /// <summary>
        /// The readers raise these events on their own thread, not on the thread that created the
        /// windows, so handlers that touch controls must marshal back themselves.
        /// </summary>
        public event MouseMacroDown Mousedown_event;
        public event MouseMacroNameRead MouseReadMacro_event;
        public event KeyBordRead KeyRead_event;
        public event MacroDown down_event;
        public event MacroGet Get_event;
        public event MacroNameRead ReadMacro_event;
        public event SetModeData Mode_event;
        public event MacroSIZERead SIZERead_event;
        public event MouseMacroSIZERead MouseSIZERead_event;
        public event GetPower Power_event;
        public event GetMousePower MousePower_event;
        #endregion
        #region
        /// <summary>
        /// 鼠标宏数据接收事件
        /// </summary>
        public delegate void MouseMacroDown();
        /// <summary>
        /// 鼠标宏名获取事件
        /// </summary>
        public delegate void MouseMacroNameRead();
        /// <summary>
        /// 键盘信息数据读取完成事件
        /// </summary>
        public delegate void KeyBordRead();
        /// <summary>
        /// 键盘宏数据接收事件
        /// </summary>
        public delegate void MacroDown();
        /// <summary>
        /// 键盘数据获取事件
        /// </summary>
        public delegate void MacroGet(byte[] byteinput);
        /// <summary>
        /// 键盘宏名获取事件
        /// </summary>
        public delegate void MacroNameRead();
        /// <summary>
        /// 设置键盘模式事件
        /// </summary>
        public delegate void SetModeData();
        /// <summary>
        /// 键盘flash读取事件
        /// </summary>
        public delegate void MacroSIZERead();
        /// <summary>
        /// 鼠标flash读取事件
        /// </summary>
        public delegate void MouseMacroSIZERead();

        /// <summary>
        /// 键盘中断上报
        /// </summary>
        public delegate void GetPower();
        /// <summary>
        /// 鼠标中断上报
        /// </summary>
        public delegate void GetMousePower();
        #endregion

        /// <summary>
        /// 查找键盘设备
        /// </summary>
        #region KeyBoard
        public bool ExitfindMyDevice()
        {
            // Stops any running keyboard reader, then tries three configured id pairs in a fixed
            // order. Each pair is tried only while endthread is still true, that is, while no
            // earlier attempt has started a reader. An attempt that finds the device but fails to
            // register or to open the read handle leaves endthread true, so the next pair is still
            // tried.
            try
            {
                bool found = false;
                // Setting the flag before the join lets MyThreadMethod leave its loop. Without it,
                // Join would wait forever on a running reader.
                endthread = true;
                if (myThread != null)
                {
                    if (myThread.ThreadState != System.Threading.ThreadState.Stopped)
                    {
                        endthread = true;
                        Thread.Sleep(200);
                        // Join has no timeout. It returns once the reader finishes its current
                        // pass, which waits at most 200 ms for a report.
                        myThread.Join();
                    }
                }

                if (endthread)
                {
                    devicePathNameList.Clear();
                    // The settings are parsed as hexadecimal, so "1a2b" gives 6699. For a missing
                    // key, AppSettings returns null, the ToString call throws, and the catch
                    // returns false.
                    KeyBoardVID = Convert.ToInt32(ConfigurationManager.AppSettings["KG611KeyboardVID"].ToString(), 16);
                    KeyBoardPID = Convert.ToInt32(ConfigurationManager.AppSettings["KG611KeyboardPID"].ToString(), 16);
                    found = FindTheHid(KeyBoardVID, KeyBoardPID, 1);
                    // Reset after the first attempt only. An update-mode flag set by the first
                    // attempt's failed search is discarded, while the second and third attempts
                    // can still set it.
                    IsKeyboardinUpdateMode = false;

                    // endthread false here means the first pair started a reader, which records
                    // GK1100. A hit on either later pair records 无设备.
                    if (!endthread)
                    {
                        _deviceType = DeviceType.GK1100;                        
                    }
                }
                if (endthread)
                {
                    devicePathNameList.Clear();
                    KeyBoardVID = Convert.ToInt32(ConfigurationManager.AppSettings["TK500UPDATEVID"].ToString(), 16);
                    KeyBoardPID = Convert.ToInt32(ConfigurationManager.AppSettings["TK500UPDATEPID"].ToString(), 16);
                    found = FindTheHid(KeyBoardVID, KeyBoardPID, 1);

                    if (!endthread)
                    {
                        _deviceType = DeviceType.无设备;
                    }
                }
                if (endthread)
                {
                    devicePathNameList.Clear();
                    KeyBoardVID = Convert.ToInt32(ConfigurationManager.AppSettings["NEWUPDATEVID"].ToString(), 16);
                    KeyBoardPID = Convert.ToInt32(ConfigurationManager.AppSettings["NEWUPDATEPID"].ToString(), 16);
                    found = FindTheHid(KeyBoardVID, KeyBoardPID, 1);

                    if (!endthread)
                    {
                        _deviceType = DeviceType.无设备;
                    }
                }
                
                // found is the result of the last attempt made, not of the whole search.
                return found;
            }
            catch (Exception)
            {
                // Any exception, including a bad or missing setting, ends the search with false.
                // Flags and handles keep whatever state the failed step left.
                return false;
            }
        }
        #endregion
        #region  MOUSE
        /// <summary>
        /// Mouse counterpart of ExitfindMyDevice. It stops the mouse reader, then tries the MG400
        /// pair and, only if no reader started, the MG400A pair. mouseType is set on each find even
        /// without a reader, so it can name MG400 while the returned found, from the MG400A
        /// attempt, is false.
        /// </summary>
        public bool ExitfindMyDeviceMouse()
        {
            devicePathNameList.Clear();
            // Reset first, so a search that finds nothing leaves NoDecive rather than a stale
            // type.
            mouseType = HIDCommonClass.MouseType.NoDecive;

            try
            {
                bool found = false;
                endthreadMouse = true;
                if (myMouseThread != null)
                {
                    if (myMouseThread.ThreadState != System.Threading.ThreadState.Stopped)
                    {
                        // Join waits without a timeout for the reader to leave. That takes at most
                        // one 200 ms wait after endthreadMouse is set above.
                        Thread.Sleep(200);
                        myMouseThread.Join();
                    }
                }
                

                if (endthreadMouse)
                {
                    devicePathNameList.Clear();
                    MouseVID = Convert.ToInt32(ConfigurationManager.AppSettings["MG400VIDMouse"].ToString(), 16);
                    MousePID = Convert.ToInt32(ConfigurationManager.AppSettings["MG400PIDMouse"].ToString(), 16);
                    found = FindTheHidMouse(MouseVID, MousePID, 1);
                    if (found)
                    {
                        mouseType = HIDCommonClass.MouseType.MG400;
                        // wParam 4000 marks an MG400 find, and 4001 below marks an MG400A find.
                        // PostMessage returns without waiting for the window to handle the
                        // message.
                        FileIO.PostMessage(frmMainHandle, 1125, 4000,0);
                    }
                }

                if (endthreadMouse)
                {
                    devicePathNameList.Clear();
                    MouseVID = Convert.ToInt32(ConfigurationManager.AppSettings["MG400AVIDMouse"].ToString(), 16);
                    MousePID = Convert.ToInt32(ConfigurationManager.AppSettings["MG400APIDMouse"].ToString(), 16);
                    found = FindTheHidMouse(MouseVID, MousePID, 1);  
                    if (found)
                    {
                        mouseType = HIDCommonClass.MouseType.MG400A;
                        FileIO.PostMessage(frmMainHandle, 1125, 4001,0);
                    }
                }

                return found;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Enumerates the present HID interfaces and keeps, as the read path, the first one whose
        /// attributes match the ids and whose path contains "mi_01". The write path comes from
        /// scanning the collected path strings. If notification registration also succeeds, it
        /// opens read and write handles, flushes queued input and starts MyThreadMouseMethod. The
        /// return value says whether a device was detected, which can be true even when no reader
        /// started.
        /// </summary>
        public bool FindTheHidMouse(int myVendorID, int myProductID, int flag)
        {
            // DPI state and relation data from an earlier device are dropped before the search.
            IsDPIaction = false;
            RelationDataList.Clear();
            devicePathNameList.Clear();

            Guid hidGuid = Guid.Empty;
            int myMemberIndex = 0;
            bool tem = false;
            bool IsPathOutput = true;
            int bufferSize = 0;
            IntPtr detailDataBuffer = IntPtr.Zero;
            IntPtr deviceInfoSet = IntPtr.Zero;
            DeviceManagement.SP_DEVICE_INTERFACE_DATA deviceInterfaceData = new DeviceManagement.SP_DEVICE_INTERFACE_DATA();
            bool success;

            try
            {
                myDeviceDetectedMouse = false;
                // The handles of an earlier probe are closed before this one replaces them.
                if (hidHandleMouse != null)
                {
                    hidHandleMouse.Close();
                }
                if (readHandleMouse != null)
                {
                    readHandleMouse.Close();
                    writeHandleMouse.Close();
                }
                // The HID class GUID obtained here is also passed to the notification registration
                // after the walk.
                Hid.HidD_GetHidGuid(ref hidGuid);
                // The info set holds only present devices that expose an interface of the HID
                // class. It is destroyed in the finally block.
                deviceInfoSet = DeviceManagement.SetupDiGetClassDevs(ref hidGuid, IntPtr.Zero, IntPtr.Zero, DeviceManagement.DIGCF_PRESENT | DeviceManagement.DIGCF_INTERFACEDEVICE);
                myMemberIndex = 0;
                deviceInterfaceData.cbSize = Marshal.SizeOf(deviceInterfaceData);

                // Each pass asks for the interface at myMemberIndex. The loop ends when
                // enumeration fails past the last interface or once myDeviceDetectedMouse is set,
                // which happens only in the failure branch.
                do
                {
                    success = DeviceManagement.SetupDiEnumDeviceInterfaces(deviceInfoSet,
                    IntPtr.Zero,
                    ref hidGuid,
                    myMemberIndex,
                    ref deviceInterfaceData);

                    if (!success)
                    {
                        // Runs only after a read path was found. This final scan over every
                        // collected path sets myDeviceDetectedMouse, so detection is decided once
                        // the whole list is known, and the last matching path becomes the write
                        // path.
                        if (!IsPathOutput)
                        {
                            try
                            {
                                foreach (string myString in devicePathNameList)
                                {
                                    // MousePID holds the same value as myProductID, because
                                    // ExitfindMyDeviceMouse sets it to the id it passes in just
                                    // before the call.
                                    if (myString.IndexOf(Convert.ToString(MousePID, 16)) > -1)
                                    {
                                        // Convert.ToString with base 16 gives lowercase hex
                                        // without leading zeros, so the two zeros restore a
                                        // four-digit id only for ids below 0x1000: 0xab gives
                                        // "00ab". IndexOf here is case-sensitive, so the path must
                                        // spell the hex the same way.
                                        string paddedPid = "00" + Convert.ToString(myProductID, 16);
                                        if (myString.IndexOf("mi_01") > -1 && (myString.IndexOf(paddedPid) > -1))
                                        {
                                            myDeviceDetectedMouse = true;
                                            myDevicePathOutputMouse = myString;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                WriteInLog("获取设备输出路径异常：" + ex.ToString(), 0);
                            }
                        }
                    }
                    else
                    {
                        // The first call passes no buffer and only fills bufferSize with the
                        // size needed for the detail structure.
                        success = DeviceManagement.SetupDiGetDeviceInterfaceDetail(deviceInfoSet,
                          ref deviceInterfaceData, IntPtr.Zero, 0, ref bufferSize, IntPtr.Zero);

                        if (detailDataBuffer != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(detailDataBuffer);
                        }
                        // The buffer is reallocated for each interface because the size needed can
                        // differ from one interface path to the next.
                        detailDataBuffer = Marshal.AllocHGlobal(bufferSize);
                        // The size field of the detail structure is written before the second
                        // call. SetupAPI expects 8 in a 64-bit process and 4 plus the character
                        // size in a 32-bit one.
                        Marshal.WriteInt32(detailDataBuffer, (IntPtr.Size == 4) ?
                          (4 + Marshal.SystemDefaultCharSize) : 8);
                        success = (DeviceManagement.SetupDiGetDeviceInterfaceDetail(deviceInfoSet,
                          ref deviceInterfaceData, detailDataBuffer, bufferSize, ref bufferSize, IntPtr.Zero));

                        // The path string starts right after the 4-byte size field.
                        IntPtr pDevicePathName = new IntPtr(detailDataBuffer.ToInt64() + 4);
                        string devicePathName = Marshal.PtrToStringAuto(pDevicePathName);

                        devicePathNameList.Add(devicePathName);

                        // Only interfaces met before the first match are opened and queried. After
                        // that, IsPathOutput stays false and only path strings are compared.
                        if (IsPathOutput)
                        {
                            hidHandleMouse =
                              FileIO.CreateFile(devicePathName, FileIO.GENERIC_READ,
                              FileIO.FILE_SHARE_READ | FileIO.FILE_SHARE_WRITE, IntPtr.Zero,
                              FileIO.OPEN_EXISTING, 0x40000000, 0);

                            if (!hidHandleMouse.IsInvalid)
                            {

                                MyHid.DeviceAttributes.Size = Marshal.SizeOf(MyHid.DeviceAttributes);
                                tem = Hid.HidD_GetAttributes(hidHandleMouse, ref MyHid.DeviceAttributes);
                                if (tem)
                                {
                                    // A match keeps hidHandleMouse open, because
                                    // GetDeviceCapabilities later reads through it. Handles of
                                    // non-matching interfaces are closed at once.
                                    if (MyHid.DeviceAttributes.VendorID == myVendorID && MyHid.DeviceAttributes.ProductID == myProductID && devicePathName.IndexOf("mi_01") > -1)
                                    {
                                        myDevicePathMouseName = devicePathName;
                                        // Clearing IsPathOutput stops further attribute queries.
                                        // myDeviceDetectedMouse stays false until the final scan
                                        // at the end of enumeration.
                                        IsPathOutput = false;
                                    }
                                    else
                                    {
                                        myDeviceDetectedMouse = false;
                                        hidHandleMouse.Close();
                                    }
                                }
                                else
                                {
                                    myDeviceDetectedMouse = false;
                                    hidHandleMouse.Close();
                                }
                            }
                        }
                        else
                        {
                            // Once the read path is known, each further interface triggers a
                            // rescan of all paths. The last entry that has the vendor hex, "mi_01"
                            // and the padded product id becomes the write path.
                            try
                            {
                                foreach (string myString in devicePathNameList)
                                {
                                    if (myString.IndexOf(Convert.ToString(myVendorID, 16)) > -1)
                                    {
                                        string paddedPid = "00" + Convert.ToString(myProductID, 16);
                                        if (myString.IndexOf("mi_01") > -1 && (myString.IndexOf(paddedPid) > -1))
                                        {
                                            myDevicePathOutputMouse = myString;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                WriteInLog("获取设备输出路径异常：" + ex.ToString(), 0);
                            }
                        }
                    }

                    // After an interface was returned, success holds the result of the second
                    // detail call, so a failed detail call ends the walk just as the end of
                    // enumeration does.
                    myMemberIndex++;
                } while (!myDeviceDetectedMouse && success);

            }
            catch (Exception ex)
            {

                WriteInLog("遍历设备异常：" + ex.ToString(), 0);
            }
            finally
            {

                if (detailDataBuffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(detailDataBuffer);
                }

                if (deviceInfoSet != IntPtr.Zero)
                {
                    DeviceManagement.SetupDiDestroyDeviceInfoList(deviceInfoSet);
                }
            }

            try
            {
                // Detection alone does not start the reader. Notification registration must
                // succeed too.
                if (myDeviceDetectedMouse)
                {
                    try
                    {
                        // If this throws, tem keeps the true from the matched interface's
                        // attribute read, so the steps below still run.
                        tem = (MyDeviceManagement.RegisterForDeviceNotifications(myDevicePathMouseName, frmMainHandle, hidGuid, ref deviceNotificationHandle));
                    }
                    catch (Exception ex)
                    {

                        WriteInLog("注册设备或者设备类型" + ex.ToString(), 0);
                    }
                    // Capabilities are read through the probe handle, and their input report
                    // length later sizes the reader's buffer.
                    MyHid.Capabilities = MyHid.GetDeviceCapabilities(hidHandleMouse);
                    if (tem)
                    {
                        hidUsage = MyHid.GetHidUsage(MyHid.Capabilities);
                        GetMouseInputReportBufferSize();

                        // Kept true until the read handle proves valid. A failed open leaves the
                        // reader stopped and lets ExitfindMyDeviceMouse try its next id pair.
                        endthreadMouse = true;

                        readHandleMouse = FileIO.CreateFile(myDevicePathMouseName, FileIO.GENERIC_READ, FileIO.FILE_SHARE_READ | FileIO.FILE_SHARE_WRITE,
                                                IntPtr.Zero, FileIO.OPEN_EXISTING, 0x40000000, 0);

                        writeHandleMouse = FileIO.CreateFile(myDevicePathOutputMouse, (FileIO.GENERIC_WRITE | FileIO.GENERIC_READ), (FileIO.FILE_SHARE_READ | FileIO.FILE_SHARE_WRITE),
                                               IntPtr.Zero, FileIO.OPEN_EXISTING, 0, 0);
                        if (readHandleMouse.IsInvalid)
                        {
                            endthreadMouse = true;
                        }
                        else
                        {
                            // Reports queued before this point are discarded, so the reader starts
                            // with fresh input.
                            MyHid.FlushQueue(readHandleMouse);

                            endthreadMouse = false;
                            Thread.Sleep(50);

                            ParameterizedThreadStart pts = new ParameterizedThreadStart(MyThreadMouseMethod);
                            myMouseThread = new Thread(pts);
                            myMouseThread.Start(null);
                            // Marks the mouse reader as background, so it does not keep the
                            // process alive. FindTheHid does not do this for the keyboard reader.
                            myMouseThread.IsBackground = true;
                        }

                    }
                }
                return myDeviceDetectedMouse;
            }
            catch (Exception)
            {
                return myDeviceDetectedMouse;
            }
        }
        #endregion
        #region  KEYBOARD
        //遍历计算机系统已安装的全部HID的方法
        private bool FindTheHid(int myVendorID, int myProductID, int flag)
        {
            // Keyboard probe that works like FindTheHidMouse, except a path must also contain
            // "col06". The first interface whose attributes match and whose path has "mi_01" and
            // "col06" becomes the write path and keeps hidHandle open. A later scan of the
            // collected paths for the product and vendor hex with the same markers sets the read
            // path and myDeviceDetected. When nothing is detected, any path containing both ids
            // marks the keyboard as being in update mode.
            Guid hidGuid = Guid.Empty;
            int myMemberIndex = 0;
            bool tem = false;
            bool IsPathOutput = true;
            int bufferSize = 0;
            IntPtr detailDataBuffer = IntPtr.Zero;
            IntPtr deviceInfoSet = IntPtr.Zero;
            DeviceManagement.SP_DEVICE_INTERFACE_DATA deviceInterfaceData = new DeviceManagement.SP_DEVICE_INTERFACE_DATA();
            bool success;

            try
            {
                myDeviceDetected = false;
                // The handles of an earlier probe are closed before this one replaces them.
                if (hidHandle != null)
                {
                    hidHandle.Close();
                }
                if (readHandle != null)
                {
                    readHandle.Close();
                    writeHandle.Close();
                }
                Hid.HidD_GetHidGuid(ref hidGuid);   
                deviceInfoSet = DeviceManagement.SetupDiGetClassDevs(ref hidGuid, IntPtr.Zero, IntPtr.Zero, DeviceManagement.DIGCF_PRESENT | DeviceManagement.DIGCF_INTERFACEDEVICE);
                myMemberIndex = 0;
                deviceInterfaceData.cbSize = Marshal.SizeOf(deviceInterfaceData);

                do
                {
                    success = DeviceManagement.SetupDiEnumDeviceInterfaces(deviceInfoSet,
                    IntPtr.Zero,
                    ref hidGuid,
                    myMemberIndex,
                    ref deviceInterfaceData);

                    if (!success)
                    {
                        // Reached when enumeration runs out. This final scan catches a match when
                        // the matched interface was the last one enumerated.
                        if (!IsPathOutput)
                        {
                            try
                            {
                                foreach (string myString in devicePathNameList)
                                {
                                    if (myString.IndexOf(Convert.ToString(KeyBoardPID, 16)) > -1)
                                    {
                                        if (myString.IndexOf("mi_01") > -1 && myString.IndexOf(Convert.ToString(KeyBoardPID, 16)) > -1 && myString.IndexOf("col06") > -1)
                                        {
                                            myDeviceDetected = true;
                                            myDevicePathName = myString;
                                            // VersionNumber still belongs to the matched
                                            // interface, because attributes stop being read once
                                            // IsPathOutput is false; 0x0110 gives 110. Hex letters
                                            // make ChangeTheMouseVersion throw, and the catch logs
                                            // it after myDeviceDetected is already true, so
                                            // detection still succeeds.
                                            MouseVersion = ChangeTheMouseVersion(MyHid.DeviceAttributes.VersionNumber);
                                            IsPathOutput = false;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                WriteInLog("获取设备输出路径异常：" + ex.ToString(), 0);
                            }
                        }
                    }
                    else
                    {
                        success = DeviceManagement.SetupDiGetDeviceInterfaceDetail(deviceInfoSet,
                          ref deviceInterfaceData, IntPtr.Zero, 0, ref bufferSize, IntPtr.Zero);

                        if (detailDataBuffer != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(detailDataBuffer);
                        }
                        detailDataBuffer = Marshal.AllocHGlobal(bufferSize);
                        Marshal.WriteInt32(detailDataBuffer, (IntPtr.Size == 4) ?
                          (4 + Marshal.SystemDefaultCharSize) : 8);
                        success = (DeviceManagement.SetupDiGetDeviceInterfaceDetail(deviceInfoSet,
                          ref deviceInterfaceData, detailDataBuffer, bufferSize, ref bufferSize, IntPtr.Zero));
                        IntPtr pDevicePathName = new IntPtr(detailDataBuffer.ToInt64() + 4);
                        string devicePathName = Marshal.PtrToStringAuto(pDevicePathName);

                        devicePathNameList.Add(devicePathName);

                        if (IsPathOutput)
                        {
                            hidHandle =
                              FileIO.CreateFile(devicePathName, FileIO.GENERIC_READ,
                              FileIO.FILE_SHARE_READ | FileIO.FILE_SHARE_WRITE, IntPtr.Zero,
                              FileIO.OPEN_EXISTING, 0x40000000, 0);

                            if (!hidHandle.IsInvalid)
                            {

                                MyHid.DeviceAttributes.Size = Marshal.SizeOf(MyHid.DeviceAttributes);
                                tem = Hid.HidD_GetAttributes(hidHandle, ref MyHid.DeviceAttributes);
                                if (tem)
                                {
                                    // The write path must carry both interface markers as well as
                                    // the matching ids from the device attributes.
                                    if (MyHid.DeviceAttributes.VendorID == myVendorID && MyHid.DeviceAttributes.ProductID == myProductID && devicePathName.IndexOf("mi_01") > -1 && devicePathName.IndexOf("col06") > -1)
                                    {
                                        myDevicePathOutput = devicePathName;
                                        IsPathOutput = false;
                                    }
                                    else
                                    {
                                        myDeviceDetected = false;
                                        hidHandle.Close();
                                    }
                                }
                                else
                                {
                                    myDeviceDetected = false;
                                    hidHandle.Close();
                                }
                            }
                            else
                            {
                                myDeviceDetected = false;
                                hidHandle.Close();
                            }
                        }
                        else
                        {
                            // On the first interface after the match, this scan already finds the
                            // matched path in the list, so detection usually ends the walk one
                            // interface later. The last matching entry in list order becomes the
                            // read path.
                            try
                            {
                                foreach (string myString in devicePathNameList)
                                {
                                    if (myString.IndexOf(Convert.ToString(myProductID, 16)) > -1)
                                    {
                                        if (myString.IndexOf("mi_01") > -1 && (myString.IndexOf(Convert.ToString(myVendorID, 16)) > -1 && myString.IndexOf("col06") > -1))
                                        {
                                            myDeviceDetected = true;
                                            myDevicePathName = myString;
                                            MouseVersion = ChangeTheMouseVersion(MyHid.DeviceAttributes.VersionNumber);
                                            IsPathOutput = false;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                WriteInLog("获取设备输出路径异常：" + ex.ToString(), 0);
                            }
                        }
                    }
                    // After an interface was returned, success holds the second detail call's
                    // result, so a failed detail call ends the walk as the end of enumeration
                    // does.
                    ++myMemberIndex;

                } while (!myDeviceDetected && success);
            }

            catch (Exception ex)
            {

                WriteInLog("遍历设备异常：" + ex.ToString(), 0);
            }
            finally
            {

                if (detailDataBuffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(detailDataBuffer);
                }

                if (deviceInfoSet != IntPtr.Zero)
                {
                    DeviceManagement.SetupDiDestroyDeviceInfoList(deviceInfoSet);
                }
            }

            try
            {
                if (myDeviceDetected)
                {
                    try
                    {
                        // If registration throws, tem keeps the true from the matched attribute
                        // read, and the reader still starts.
                        tem = (MyDeviceManagement.RegisterForDeviceNotifications(myDevicePathName, frmMainHandle, hidGuid, ref deviceNotificationHandle));
                    }
                    catch (Exception ex)
                    {

                        WriteInLog("注册设备或者设备类型" + ex.ToString(), 0);
                    }
                    MyHid.Capabilities = MyHid.GetDeviceCapabilities(hidHandle);
                    if (tem)
                    {
                        hidUsage = MyHid.GetHidUsage(MyHid.Capabilities);
                        // GetInputReportBufferSize rethrows on failure. Control then goes to the
                        // outer catch, which returns myDeviceDetected, still true, without opening
                        // handles or starting the reader.
                        GetInputReportBufferSize();

                        endthread = true;

                        readHandle = FileIO.CreateFile(myDevicePathName, FileIO.GENERIC_READ, FileIO.FILE_SHARE_READ | FileIO.FILE_SHARE_WRITE,
                                IntPtr.Zero, FileIO.OPEN_EXISTING, 0x40000000, 0);

                        writeHandle = FileIO.CreateFile(myDevicePathOutput, (FileIO.GENERIC_WRITE | FileIO.GENERIC_READ), (FileIO.FILE_SHARE_READ | FileIO.FILE_SHARE_WRITE),
                                               IntPtr.Zero, FileIO.OPEN_EXISTING, 0, 0);
                        if (readHandle.IsInvalid)
                        {
                            endthread = true;
                        }
                        else
                        {
                            Debug.WriteLine("\r\n" + myDevicePathName);
                            MyHid.FlushQueue(readHandle);
                            endthread = false;

                            Thread.Sleep(50);

                            ParameterizedThreadStart pts = new ParameterizedThreadStart(MyThreadMethod);
                            myThread = new Thread(pts);
                            myThread.Start(null);
                        }

                    }
                }

                // Update mode is inferred from a path that carries both ids when the interface
                // markers did not match. ExitfindMyDevice resets this flag only after its first
                // attempt.
                if (!myDeviceDetected)
                {
                    foreach (string myString in devicePathNameList)
                    {
                        if (myString.IndexOf(Convert.ToString(myProductID, 16)) > -1)
                        {
                            if (myString.IndexOf(Convert.ToString(myVendorID, 16)) > -1)
                            {
                                IsKeyboardinUpdateMode = true;
                            }
                        }
                    }                   
                }

                return myDeviceDetected;
            }
            catch (Exception ex)
            {

                WriteInLog("发现设备尝试读取数据异常：" + ex.ToString(), 0);

                // Any exception after detection returns the detection flag, possibly with no
                // reader running.
                return myDeviceDetected;
            }
        }

        /// <summary>
        /// Returns true when IntVidPid holds an intvp whose vid and pid both equal the arguments.
        /// An entry of another type throws, and the catch returns false.
        /// </summary>
        private bool GetVendorAndProductIDCompare(int myVendorID, int myProductID)
        {
            try
            {
                foreach (object obj in IntVidPid)
                {
                    intvp myintvp = (intvp)obj;
                    if (myintvp.vid == myVendorID && myintvp.pid == myProductID)
                    {
                        myVendorID = myintvp.vid;
                        myProductID = myintvp.pid;
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                WriteInLog("比对VID和PID异常" + ex.ToString(), 0);
                return false;
            }

        }


        /// <summary>
        /// Queries the driver's input buffer count through hidHandle, which must still be open from
        /// the probe. Logs and rethrows on failure.
        /// </summary>
        private void GetInputReportBufferSize()
        {
            Int32 numberOfInputBuffers = 0;
            try
            {
                MyHid.GetNumberOfInputBuffers(hidHandle, ref numberOfInputBuffers);
            }
            catch (Exception ex)
            {
                WriteInLog("获取 HID设备驱动中的buffer大小异常:" + ex.ToString(), 0);
                throw;
            }
        }
        private void GetMouseInputReportBufferSize()
        {
            Int32 numberOfInputBuffers = 0;
            try
            {
                MyHid.GetNumberOfInputBuffers(hidHandleMouse, ref numberOfInputBuffers);
            }
            catch (Exception ex)
            {
                WriteInLog("获取 HID设备驱动中的buffer大小异常:" + ex.ToString(), 0);
                throw;
            }
        }
        /// <summary>
        /// Keyboard reader. Each pass issues one read into unmanaged memory, waits up to 200 ms for
        /// its event and, on completion, dispatches on byte 1 of the report. Results go to public
        /// fields, the shared MacroNameList collections, events raised on this thread and messages
        /// posted to frmMainHandle. Replies go out through SendToDevice64 with tag 0. A timeout or
        /// any other wait result cancels the pending read, so the next pass can issue a fresh one.
        /// </summary>
        private void MyThreadMethod(Object FormHandle)
        {

            IntPtr DeviceEvent = IntPtr.Zero;
            NativeOverlapped myHIDOverlapped = new NativeOverlapped();
            IntPtr pOverlapped = IntPtr.Zero;
            IntPtr DataBuffer = IntPtr.Zero;
            int MyDataRead = 0;
            bool result;

            byte[] reportBuff = null;
            Int32 numberOfDeviceBuffers = 0;
            try
            {
                // Sized from MyHid.Capabilities as they stand when the thread starts; a later
                // mouse probe overwrites that field but not this buffer. Indexes up to 36 are read
                // below, so a buffer shorter than 37 bytes makes those branches throw and ends the
                // thread.
                reportBuff = new byte[MyHid.Capabilities.InputReportByteLength];


                Hid.HidD_GetNumInputBuffers(readHandle, ref numberOfDeviceBuffers);
                // Auto-reset event, initially not signaled. The overlapped structure that carries
                // it is copied to unmanaged memory, so its address stays fixed while a read is
                // pending.
                DeviceEvent = FileIO.CreateEvent(IntPtr.Zero, false, false, "");
                myHIDOverlapped.OffsetLow = 0;
                myHIDOverlapped.OffsetHigh = 0;
                myHIDOverlapped.EventHandle = DeviceEvent;
                DataBuffer = Marshal.AllocHGlobal(reportBuff.Length);
                pOverlapped = Marshal.AllocHGlobal(Marshal.SizeOf(myHIDOverlapped));
                Marshal.StructureToPtr(myHIDOverlapped, pOverlapped, false);

                // The loop is polled once per pass, and each pass waits at most 200 ms for a
                // report, so after endthread is set the thread leaves within about one wait plus
                // the handling of any report in hand. An exception anywhere in the loop ends the
                // thread through the catch, which sets endthread.
                while (!endthread)
                {
                    if ((readHandle != null) || (!readHandle.IsInvalid))
                    {
                        // A false result normally means the read is still pending. The wait below
                        // decides what happens next.
                        result = FileIO.ReadFile(readHandle, DataBuffer, reportBuff.Length, ref MyDataRead, pOverlapped);
                        Int32 MyError = 0;
                        if (result == false)
                        {

                            MyError = Hid.GetLastError();
                            MyError = Marshal.GetLastWin32Error();
                        }

                        Int32 waitResult = FileIO.WaitForSingleObject(DeviceEvent, 200);

                        switch (waitResult)
                        {
                            case (FileIO.WAIT_OBJECT_0):
                                {
                                    // MyDataRead receives the byte count of the completed read.
                                    // Only that many bytes are copied over the cleared buffer, so
                                    // bytes past a short report read as zero.
                                    FileIO.GetOverlappedResult(readHandle, pOverlapped, ref MyDataRead, false);
                                    Array.Clear(reportBuff, 0, reportBuff.Length);
                                    Marshal.Copy(DataBuffer, reportBuff, 0, MyDataRead);
                                    // Byte 1 holds the command. Byte 0 is not inspected.
                                    byte command = reportBuff[1];
                                    #region

                                    switch (command)
                                    {
                                        case 0x01:
                                            {
                                                // Example: bytes 4 and 5 of 0x01 and 0x2C give 256 +
                                                // 44 = 300.
                                                DataAccess = (reportBuff[4] << 8) + reportBuff[5];
                                                if (DataAccess == 0xffff)
                                                {
                                                    FileIO.PostMessage(frmMainHandle, 1125, 1020, 0);//中断写FLASH成功
                                                }
                                                if (Power_event != null)
                                                {
                                                    Power_event();
                                                }
                                            }
                                            break;
                                        case 0x02:
                                            {
                                                // Bytes 3 and 4 form LastAccess, big-endian.
                                                LastAccess = (reportBuff[3] << 8) + reportBuff[4];
                                                if (down_event != null && End)
                                                {
                                                    down_event();
                                                }

                                                if (!End)
                                                {
                                                    if (reportBuff[5] == 0)
                                                    {
                                                        FileIO.PostMessage(frmMainHandle, 1125, 2100, reportBuff[5]);
                                                    }
                                                }
                                            }
                                            break;
                                        case 0x03:
                                            {
                                                if (reportBuff[2] != 0x00)
                                                {
                                                    // A nonzero byte 2 is answered with a 64-byte report
                                                    // starting 0x06, 0x05. It is written from this
                                                    // thread, so the next read is issued only after the
                                                    // write returns.
                                                    byte[] outputBuffer = new byte[64];
                                                    outputBuffer[0] = 0x06;
                                                    outputBuffer[1] = 0x05;
                                                    SendToDevice64(outputBuffer, false, 0);
                                                }
                                            }
                                            break;
                                        case 0x04:
                                            {
                                                // Host actions run only when byte 4 is 0xfa and byte
                                                // 6 is 0x03. Byte 5 picks the action, and other
                                                // values do nothing.
                                                if (reportBuff[4] == 0xfa)
                                                {
                                                    if (reportBuff[6] == 0x03)
                                                    {
                                                        switch (reportBuff[5])
                                                        {
                                                            case 0x01:
                                                                {
                                                                    List<int> keys = new List<int>();
                                                                    keys.Add(0x12);
                                                                    keys.Add(0x20);
                                                                    keys.Add(0x58);
                                                                    // All three keys go down before any is released, so
                                                                    // the system sees them held together. The release
                                                                    // loop then lifts them in the order they were
                                                                    // pressed.
                                                                    foreach (int i in keys)
                                                                    {
                                                                        FileIO.keybd_event((byte)i, FileIO.MapVirtualKey((byte)i, 0), 1, 0);
                                                                    }
                                                                    foreach (int i in keys)
                                                                    {
                                                                        FileIO.keybd_event((byte)i, FileIO.MapVirtualKey((byte)i, 0), 3, 0);
                                                                        FileIO.keybd_event((byte)i, 0, 2, 0);
                                                                    }
                                                                }
                                                                break;
                                                            case 0x02:
                                                                {
                                                                    List<int> keys = new List<int>();
                                                                    keys.Add(0x12);
                                                                    keys.Add(0x20);
                                                                    keys.Add(0x4E);
                                                                    foreach (int i in keys)
                                                                    {
                                                                        FileIO.keybd_event((byte)i, FileIO.MapVirtualKey((byte)i, 0), 1, 0);
                                                                    }
                                                                    foreach (int i in keys)
                                                                    {
                                                                        FileIO.keybd_event((byte)i, FileIO.MapVirtualKey((byte)i, 0), 3, 0);
                                                                        FileIO.keybd_event((byte)i, 0, 2, 0);
                                                                    }
                                                                }
                                                                break;
                                                            case 0x03:
                                                                {
                                                                    // Starts control.exe from this thread. If the start
                                                                    // throws, the outer catch ends the reader.
                                                                    Process.Start("control.exe");
                                                                }
                                                                break;
                                                            case 0x04:
                                                                {
                                                                    List<int> keys = new List<int>();
                                                                    keys.Add(0x5B);
                                                                    keys.Add(0x11);
                                                                    keys.Add(0x44);
                                                                    foreach (int i in keys)
                                                                    {
                                                                        FileIO.keybd_event((byte)i, FileIO.MapVirtualKey((byte)i, 0), 1, 0);
                                                                    }
                                                                    foreach (int i in keys)
                                                                    {
                                                                        FileIO.keybd_event((byte)i, FileIO.MapVirtualKey((byte)i, 0), 3, 0);
                                                                        FileIO.keybd_event((byte)i, 0, 2, 0);
                                                                    }
                                                                }
                                                                break;
                                                            case 0x05:
                                                                {
                                                                    List<int> keys = new List<int>();
                                                                    keys.Add(0x5B);
                                                                    keys.Add(0x11);
                                                                    keys.Add(0x73);
                                                                    foreach (int i in keys)
                                                                    {
                                                                        FileIO.keybd_event((byte)i, FileIO.MapVirtualKey((byte)i, 0), 1, 0);
                                                                    }
                                                                    foreach (int i in keys)
                                                                    {
                                                                        FileIO.keybd_event((byte)i, FileIO.MapVirtualKey((byte)i, 0), 3, 0);
                                                                        FileIO.keybd_event((byte)i, 0, 2, 0);
                                                                    }
                                                                }
                                                                break;
                                                            default: break;
                                                        }
                                                    }
                                                }
                                                else if (reportBuff[4] == 0xc0)
                                                {
                                                    // Posts byte 5 when byte 4 is 0xc0 and byte 6 is
                                                    // 0x03.
                                                    if (reportBuff[6] == 0x03)
                                                    {
                                                        if (reportBuff[4] == 0xc0)
                                                        {
                                                            FileIO.PostMessage(frmMainHandle, 1125, 3192, reportBuff[5]);
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        case 0x05:
                                            {
                                                // Bytes 2 and 3 big-endian: 0x01 and 0x00 give 256.
                                                FLASHSize = reportBuff[2] << 8;
                                                FLASHSize |= reportBuff[3];
                                                if (SIZERead_event != null)
                                                {
                                                    SIZERead_event();
                                                }
                                            }
                                            break;
                                        case 0x06:
                                            {
                                                KeyBoardMode = reportBuff[2];
                                                // The mode is posted as a message when no handler is
                                                // subscribed or when byte 4 is nonzero, so exactly
                                                // one of the two paths runs.
                                                if (Mode_event != null && (reportBuff[4] == 0))
                                                {
                                                    Mode_event();
                                                }
                                                else
                                                {
                                                    FileIO.PostMessage(frmMainHandle, 1125, 1099, reportBuff[2]);
                                                }
                                            }
                                            break;
                                        case 0x07:
                                            {
                                                switch (reportBuff[2])
                                                {
                                                    case 0x01:
                                                        // Streams macro data. Byte 4 is the payload length
                                                        // and the payload starts at byte 5. A report with
                                                        // length zero ends the stream and raises
                                                        // ReadMacro_event. A length reaching past the buffer
                                                        // throws and ends the reader.
                                                        if (reportBuff[4] != 0)//有数据
                                                        {
                                                            int length = reportBuff[4];//数据长度
                                                            for (int i = 0; i < length; i++)
                                                            {
                                                                //宏名录制状态表添加数据
                                                                MacroNameList.myMacroData.Add(reportBuff[i + 5]);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (ReadMacro_event != null)
                                                            {
                                                                ReadMacro_event();
                                                            }
                                                        }
                                                        break;
                                                    case 0x02:
                                                        if (reportBuff[3] != 0)
                                                        {
                                                            // The name is taken from bytes 5 to 34. The array's
                                                            // 31st byte stays zero, and ByteTOWore reads only 15
                                                            // pairs from it. Size comes from bytes 35 and 36
                                                            // big-endian, and the id from byte 3.
                                                            byte[] newname = new byte[31];
                                                            Array.Copy(reportBuff, 5, newname, 0, 30);
                                                            MacroNameStruct macroName = new MacroNameStruct();
                                                            macroName.Size = reportBuff[35] << 8;
                                                            macroName.Size = macroName.Size | reportBuff[36];
                                                            macroName.MacroID = reportBuff[3];
                                                            macroName.PowerType = reportBuff[4];
                                                            macroName.Name = ByteTOWore(newname);
                                                            MacroNameList.myMacroName.Add(macroName);
                                                        }
                                                        else
                                                        {
                                                            // A zero id ends the name list and requests data
                                                            // with command bytes 0x07, 0x03, the pair handled by
                                                            // the 0x03 branch below.
                                                            GetInfoData();
                                                        }
                                                        break;
                                                    case 0x03:
                                                        if (reportBuff[4] != 0)
                                                        {
                                                            int length = reportBuff[4];//数据长度
                                                            for (int i = 0; i < length; i++)
                                                            {
                                                                //宏名录制状态表添加数据
                                                                MacroNameList.myInfoData.Add(reportBuff[i + 5]);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Only a closing report with byte 3 equal to 0x03
                                                            // raises KeyRead_event. After that handler runs, a
                                                            // pending isKeyboardManage request clears both
                                                            // itself and MacroSend.
                                                            if (KeyRead_event != null && (reportBuff[3] == 0x03) && (reportBuff[4] == 0))
                                                            {
                                                                KeyRead_event();                                                                
                                                                if (isKeyboardManage)
                                                                {
                                                                    MacroSend = false;
                                                                    isKeyboardManage = false;
                                                                }
                                                            }
                                                        }
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }
                                            break;
                                        case 0x0B:
                                            {
                                                switch (reportBuff[2])
                                                {
                                                    // Light settings for one mode. The colour in byte 6
                                                    // goes to the field for the reported type, 1, 5 or
                                                    // 6; other types change no colour field. The type is
                                                    // then posted.
                                                    case 0x02:                                                        
                                                            KeyboardlightType = reportBuff[3];
                                                            KeyboardlightLV = reportBuff[4];
                                                            KeyboardlightSpeed = reportBuff[5];
                                                            if (KeyboardlightType == 1)
                                                            {
                                                                KeyboardlightMode1Color = reportBuff[6];
                                                            }
                                                            else if (KeyboardlightType == 0x05)
                                                            {
                                                                KeyboardlightMode5Color = reportBuff[6];
                                                            }
                                                            else if (KeyboardlightType == 0x06)
                                                            {
                                                                KeyboardlightMode6Color = reportBuff[6];
                                                            }
                                                            FileIO.PostMessage(frmMainHandle, 1125, 2211, reportBuff[3]);
                                                        break;
                                                    // Full light state in one report, with all three
                                                    // mode colours in bytes 6 to 8. No message is
                                                    // posted.
                                                    case 0x03:
                                                        {
                                                            KeyboardlightType = reportBuff[3];
                                                            KeyboardlightLV = reportBuff[4];
                                                            KeyboardlightSpeed = reportBuff[5];
                                                            KeyboardlightMode1Color = reportBuff[6];
                                                            KeyboardlightMode5Color = reportBuff[7];
                                                            KeyboardlightMode6Color = reportBuff[8];

                                                        }break;
                                                    // Byte 3 is the entry index, and index 0 empties the
                                                    // list. Reports with indexes 0, 1 and 2 leave nine
                                                    // bytes, three per colour.
                                                    case 0x05:
                                                        if (reportBuff[3] == 00)
                                                        {
                                                            MyRGBColorList.Clear();
                                                        }
                                                        MyRGBColorList.Add(reportBuff[4]);
                                                        MyRGBColorList.Add(reportBuff[5]);
                                                        MyRGBColorList.Add(reportBuff[6]);
                                                        break;
                                                    case 0x06:
                                                        // Same indexing scheme as the RGB list, applied to
                                                        // LockKeyColorList.
                                                        if (reportBuff[3] == 00)
                                                        {
                                                            LockKeyColorList.Clear();
                                                        }
                                                        LockKeyColorList.Add(reportBuff[4]);
                                                        LockKeyColorList.Add(reportBuff[5]);
                                                        LockKeyColorList.Add(reportBuff[6]);
                                                        break;
                                                }

                                            }
                                            break;
                                        case 0x0D:
                                            {
                                                // Only byte 3 values 0 and 1 change IsFKNPable. Any
                                                // other value leaves it as it was.
                                                if (reportBuff[2] == 0x01)
                                                {
                                                    if (reportBuff[3] == 0x00)
                                                    {
                                                        IsFKNPable = true;
                                                    }
                                                    else if (reportBuff[3] == 0x01)
                                                    {
                                                        IsFKNPable =false;
                                                    }
                                                }
                                            }
                                            break;
                                        case 0x0F:
                                            {
                                                WaveColorR = reportBuff[3];
                                                WaveColorG = reportBuff[4];
                                                WaveColorB = reportBuff[5];
                                            }
                                            break;
                                        case 0x64:
                                            {
                                                if (reportBuff[2] == 0xc0)
                                                {
                                                    FileIO.PostMessage(frmMainHandle, 1125, 2192, reportBuff[3]);
                                                }
                                            }
                                            break;
                                        default:
                                            break;
                                    }

                                    #endregion

                                }
                                break;
                            // On timeout the pending read is cancelled, so the next pass can reuse
                            // DataBuffer and the overlapped structure for a new read.
                            case (FileIO.WAIT_TIMEOUT):
                                {
                                    if (!readHandle.IsClosed)
                                    {
                                        FileIO.CancelIo(readHandle);
                                    }
                                }
                                break;
                            default:
                                {
                                    if (!readHandle.IsClosed)
                                    {
                                        FileIO.CancelIo(readHandle);
                                    }
                                }
                                break;
                        }

                    }
                    else
                    {
                        endthread = true;
                    }
                }

            }
            catch (Exception)
            {
                // Any exception stops the reader by setting endthread, which ExitfindMyDevice and
                // OnDeviceChange then read as no reader running.
                endthread = true;
            }
        }
        /// <summary>
        /// Builds the 64-byte request 0x06, 0x07, 0x03 and writes it to the keyboard. The reader
        /// thread calls it when the macro name list ends.
        /// </summary>
        private void GetInfoData()
        {
            byte[] outputBuffer = new byte[64];
            outputBuffer[0] = 6;
            outputBuffer[1] = 0x07;
            outputBuffer[2] = 0x03;//get data

            SendToDevice64(outputBuffer, false, 0);

        }
        #endregion
        #region MOUSE
        /// <summary>
        /// Mouse reader with the same read, wait and cancel cycle as MyThreadMethod, working on
        /// readHandleMouse and polling endthreadMouse. Replies go through SendToDevice64 with tag 1
        /// as 65-byte reports that start with 0x00. Many commands only hand their value to the
        /// window by PostMessage.
        /// </summary>
        private void MyThreadMouseMethod(Object FormHandle)
        {

            IntPtr DeviceEvent = IntPtr.Zero;
            NativeOverlapped myHIDOverlapped = new NativeOverlapped();
            IntPtr pOverlapped = IntPtr.Zero;
            IntPtr DataBuffer = IntPtr.Zero;
            int MyDataRead = 0;
            bool result;

            byte[] reportBuff = null;
            Int32 numberOfDeviceBuffers = 0;
            try
            {
                // Sized from MyHid.Capabilities at thread start. Command 0x0B subcommand 0x01
                // copies 65 bytes and needs at least that length, or the copy throws and the
                // thread ends.
                reportBuff = new byte[MyHid.Capabilities.InputReportByteLength];


                Hid.HidD_GetNumInputBuffers(readHandleMouse, ref numberOfDeviceBuffers);
                DeviceEvent = FileIO.CreateEvent(IntPtr.Zero, false, false, "");
                myHIDOverlapped.OffsetLow = 0;
                myHIDOverlapped.OffsetHigh = 0;
                myHIDOverlapped.EventHandle = DeviceEvent;
                DataBuffer = Marshal.AllocHGlobal(reportBuff.Length);
                pOverlapped = Marshal.AllocHGlobal(Marshal.SizeOf(myHIDOverlapped));
                Marshal.StructureToPtr(myHIDOverlapped, pOverlapped, false);

                while (!endthreadMouse)
                {
                    if ((readHandleMouse != null) || (!readHandleMouse.IsInvalid))
                    {
                        result = FileIO.ReadFile(readHandleMouse, DataBuffer, reportBuff.Length, ref MyDataRead, pOverlapped);
                        Int32 MyError = 0;
                        if (result == false)
                        {

                            MyError = Hid.GetLastError();
                            MyError = Marshal.GetLastWin32Error();
                        }
                        Int32 waitResult = FileIO.WaitForSingleObject(DeviceEvent, 200);
                        switch (waitResult)
                        {
                            case (FileIO.WAIT_OBJECT_0):
                                {
                                    FileIO.GetOverlappedResult(readHandleMouse, pOverlapped, ref MyDataRead, false);
                                    Array.Clear(reportBuff, 0, reportBuff.Length);
                                    Marshal.Copy(DataBuffer, reportBuff, 0, MyDataRead);
                                    byte command = reportBuff[1];
                                    #region

                                    switch (command)
                                    {
                                        case 0x01:
                                            {
                                                DataAccessMouse = (reportBuff[4] << 8) + reportBuff[5];
                                                if (DataAccessMouse == 0xffff)
                                                {
                                                    FileIO.PostMessage(frmMainHandle, 1125, 1020, 0);//中断写FLASH成功
                                                }
                                                if (MousePower_event != null)
                                                {
                                                    MousePower_event();
                                                }
                                            }
                                            break;
                                        case 0x02:
                                            {
                                                // Unlike the keyboard branch, nothing is posted when
                                                // MouseEnd is false.
                                                LastAccessMouse = (reportBuff[3] << 8) + reportBuff[4];
                                                if (Mousedown_event != null && MouseEnd)
                                                {
                                                    Mousedown_event();
                                                }
                                            }
                                            break;
                                        case 0x03:
                                            {
                                                if (reportBuff[2] != 0x00)
                                                {
                                                    byte[] outputBuffer = new byte[65];                                                    
                                                    outputBuffer[0] = 0x00;
                                                    outputBuffer[1] = 0x05;
                                                    // Same answer as the keyboard branch, but as a
                                                    // 65-byte report starting 0x00, 0x05, sent through
                                                    // the mouse write handle.
                                                    SendToDevice64(outputBuffer, false,1);

                                                }
                                            }
                                            break;
                                        case 0x05:
                                            {
                                                // Bytes 2 and 3 big-endian, set before
                                                // MouseSIZERead_event is raised.
                                                MouseFLASHSize = reportBuff[2] << 8;
                                                MouseFLASHSize |= reportBuff[3];
                                                if (MouseSIZERead_event != null)
                                                {
                                                    MouseSIZERead_event();
                                                }
                                            }
                                            break;
                                        case 0x06:
                                            {
                                                // The 200 ms sleep runs on the reader thread, so no
                                                // new read is issued during it.
                                                Thread.Sleep(200);
                                                FileIO.PostMessage(frmMainHandle, 1125, 1006, reportBuff[2]);
                                            }
                                            break;
                                        case 0x07:
                                            {
                                                switch (reportBuff[2])
                                                {
                                                    case 0x01:
                                                        if (reportBuff[4] != 0)//有数据
                                                        {
                                                            int length = reportBuff[4];//数据长度
                                                            for (int i = 0; i < length; i++)
                                                            {
                                                                //宏名录制状态表添加数据
                                                                MacroNameList.myMouseMacroData.Add(reportBuff[i + 5]);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (MouseReadMacro_event != null)
                                                            {
                                                                MouseReadMacro_event();
                                                            }
                                                        }
                                                        break;
                                                    case 0x02:
                                                        if (reportBuff[3] != 0)
                                                        {
                                                            // A 65-byte array receives 30 name bytes, so
                                                            // ByteTOWore sees 32 pairs and skips the trailing
                                                            // zero pairs.
                                                            byte[] newname = new byte[65];
                                                            Array.Copy(reportBuff, 5, newname, 0, 30);
                                                            MacroNameStruct macroName = new MacroNameStruct();
                                                            macroName.Size = reportBuff[35] << 8;
                                                            macroName.Size = macroName.Size | reportBuff[36];
                                                            macroName.MacroID = reportBuff[3];
                                                            macroName.PowerType = reportBuff[4];
                                                            macroName.Name = ByteTOWore(newname);
                                                            MacroNameList.myMouseMacroName.Add(macroName);
                                                        }
                                                        // A zero id ends the list and sends GetInfoInmouse's
                                                        // request to the mouse.
                                                        if (reportBuff[3] == 0)
                                                        {
                                                            GetInfoInmouse();
                                                        }
                                                        break;
                                                    case 0x03:
                                                        // Each report of this kind is stored as a decimal
                                                        // text line in _showCmdList.
                                                        toConvertList(reportBuff);
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }
                                            break;
                                        case 0x09:
                                            {
                                                // Subcommand 1 posts byte 3. Subcommand 3 toggles
                                                // IsDPIaction and posts only when it turns off.
                                                // Subcommand 2 stores DPI X and Y from bytes 4 and 5
                                                // and posts byte 3.
                                                if (reportBuff[2] == 1)
                                                {
                                                    FileIO.PostMessage(frmMainHandle, 1125, 1094, reportBuff[3]);//鼠标故障信息
                                                }
                                                if (reportBuff[2] == 0x03)
                                                {
                                                    if (reportBuff[3] == 0)
                                                    {
                                                        IsDPIaction = false;
                                                        FileIO.PostMessage(frmMainHandle, 1125, 1093, reportBuff[3]);
                                                    }
                                                    if (reportBuff[3] == 1)
                                                    {
                                                        IsDPIaction = true;
                                                    }
                                                }
                                                if (reportBuff[2] == 0x02)
                                                {
                                                    DPIvalueX = reportBuff[4];
                                                    DPIvalueY = reportBuff[5];
                                                    FileIO.PostMessage(frmMainHandle, 1125, 1009, reportBuff[3]);
                                                }
                                            }
                                            break;
                                        case 0x0A:
                                            {
                                                // The value travels in lParam, because the field is
                                                // assigned only after the post.
                                                FileIO.PostMessage(frmMainHandle, 1125, 1010, reportBuff[2]);//轮巡数据
                                                MousRPdata = reportBuff[2];
                                            }
                                            break;
                                        case 0x0B:
                                            {
                                                // Subcommand 1 starts a new relation transfer. The
                                                // list is cleared and the whole report is kept in
                                                // GlobalDataBuffer before the post.
                                                if (reportBuff[2] == 0x01)
                                                {
                                                    RelationDataList.Clear();
                                                    Array.Copy(reportBuff, GlobalDataBuffer, 65);
                                                    FileIO.PostMessage(frmMainHandle, 1125, 1011, reportBuff[16]);
                                                }
                                                if (reportBuff[2] == 0x02)
                                                {
                                                    // Each chunk has its length in byte 5 and its data
                                                    // from byte 6. Completion is posted only when the
                                                    // list holds exactly 750 bytes and byte 3 equals
                                                    // byte 4; fifteen 50-byte chunks reach 750. A total
                                                    // that passes 750 never posts until subcommand 1
                                                    // clears the list.
                                                    byte[] chunk = new byte[reportBuff[5]];
                                                    Array.Copy(reportBuff, 6, chunk, 0, reportBuff[5]);
                                                    for (int i = 0; i < chunk.Length; i++)
                                                    {
                                                        RelationDataList.Add(chunk[i]);
                                                    }
                                                    if (RelationDataList.Count == 750 && (reportBuff[3] == reportBuff[4]))
                                                    {
                                                        FileIO.PostMessage(frmMainHandle, 1125, 1012, reportBuff[3]);
                                                    }
                                                }
                                            }
                                            break;
                                        case 0x0D:
                                            {
                                                // Only the RF state is posted. The USB state stays
                                                // in its field.
                                                USBState = reportBuff[2];
                                                RFState = reportBuff[3];
                                                FileIO.PostMessage(frmMainHandle, 1125, 1013, reportBuff[3]);
                                            }
                                            break;
                                        case 0x0E:
                                            {
                                                if (reportBuff[2] == 0x04)//鼠标高度设置返回
                                                {
                                                    // This reply goes to SettingHegHandle, not to
                                                    // frmMainHandle.
                                                    FileIO.PostMessage(SettingHegHandle, 1125, 1, 1);
                                                }
                                                // Subcommand 5 fills both heights, each as separate
                                                // high and low bytes. Subcommand 6 fills only the
                                                // minimum.
                                                if (reportBuff[2] == 0x05)//鼠标高度读取
                                                {
                                                    MouseMinheightH = reportBuff[3];
                                                    MouseMinheightL = reportBuff[4];
                                                    MouseAutoheightH = reportBuff[5];
                                                    MouseAutoheightL = reportBuff[6];
                                                }
                                                if (reportBuff[2] == 0x06)
                                                {
                                                    MouseMinheightH = reportBuff[3];
                                                    MouseMinheightL = reportBuff[4];
                                                }
                                                if (reportBuff[2] == 07)
                                                {
                                                    CanSet400Ahegiht = true;
                                                }

                                            }
                                            break;
                                        case 0x0F:
                                            {
                                                FileIO.PostMessage(frmMainHandle, 1125, 1099, reportBuff[2]);
                                            }
                                            break;
                                        default:
                                            break;
                                    }

                                    #endregion

                                }
                                break;
                            case (FileIO.WAIT_TIMEOUT):
                                {
                                    if (!readHandleMouse.IsClosed)
                                    {
                                        FileIO.CancelIo(readHandleMouse);
                                    }
                                }
                                break;
                            default:
                                {
                                    if (!readHandleMouse.IsClosed)
                                    {
                                        FileIO.CancelIo(readHandleMouse);
                                    }
                                }
                                break;
                        }

                    }
                }
            }
            catch (Exception)
            {
                // Any exception ends the mouse reader by setting endthreadMouse.
                endthreadMouse = true;
            }
        }
        /// <summary>
        /// Sends the 65-byte request 0x00, 0x0b to the mouse. The mouse reader calls it when the
        /// macro name list ends.
        /// </summary>
        public void GetInfoInmouse()
        {
            byte[] outputBuffer = new byte[65];
            outputBuffer[0] = 0;
            outputBuffer[1] = 0x0b;
            SendToDevice64(outputBuffer, false, 1);
        }
        #endregion



        /// <summary>
        /// Returns bit index-1 of input, counting from 1: input 4 with index 3 gives 4 &gt;&gt; 2 =
        /// 1, then 1 &amp; 1 = 1. An index of 0 or below returns the lowest bit, the same as index
        /// 1.
        /// </summary>
        public int GetBitValue(byte input,int index)
        {
            int temp = index > 0 ? input >> index-1: input;
            return temp & 0x01;
        }
        /// <summary>
        /// Handles a device-change message. Its WParam decides between re-registering
        /// notifications, re-probing the keyboard when none is detected, and stopping the keyboard
        /// reader when the removed path matches. The mouse is not re-probed here, and every
        /// exception is swallowed.
        /// </summary>
        public void OnDeviceChange(Message m)
        {

            #region

            try
            {
                Debug.WriteLine(m.WParam.ToString());
                if (m.WParam.ToInt32() == 0x12)
                {
                    RegisteDeviceNotification();
                }
                // This value re-registers only once. isCount is cleared again when a matching
                // removal is seen, so the next such message registers anew.
                if (m.WParam.ToInt32() == 0x219 && !isCount)
                {
                    RegisteDeviceNotification();
                    isCount = true;
                }
                // The re-probe runs on the caller's thread. With the 1.5 s sleep after it, it
                // blocks that thread for the probe's join plus the sleep.
                if ((m.WParam.ToInt32() == 0x8000) || (m.WParam.ToInt32() == 0x07))
                {

                    if (!myDeviceDetected)
                    {
                        ExitfindMyDevice();
                        Thread.Sleep(1500);
                        // endthread false means the probe started a reader. The post carries
                        // wParam 1 and lParam 0, while the removal branch below posts lParam 1.
                        if (!endthread)
                        {
                            FileIO.PostMessage(frmMainHandle, 1125, 1, 0);//让主界面刷新AT0AT1
                        }
                    }
                }
                else if (m.WParam.ToInt32() == 0x8004)
                {
                    // Only a removal of the keyboard's read path counts. Setting endthread makes
                    // the reader leave within one wait, and clearing myDeviceDetected lets the
                    // next arrival re-probe.
                    if (MyDeviceManagement.DeviceNameMatch(m, myDevicePathName))
                    {
                        isCount = false;
                        endthread = true;
                        myDeviceDetected = false;
                        if (endthread)
                        {
                            FileIO.PostMessage(frmMainHandle, 1125, 1, 1);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            #endregion

        }
        /// <summary>
        /// 注册设备通知
        /// </summary>
        public void RegisteDeviceNotification()
        {
            Guid hidGuid = Guid.Empty;
            Hid.HidD_GetHidGuid(ref hidGuid);
            // Registers the keyboard read path and the mouse write path with the main window. Both
            // calls pass the same deviceNotificationHandle field.
            MyDeviceManagement.RegisterForDeviceNotifications(myDevicePathName, frmMainHandle, hidGuid, ref deviceNotificationHandle);
            MyDeviceManagement.RegisterForDeviceNotifications(myDevicePathOutputMouse, frmMainHandle, hidGuid, ref deviceNotificationHandle);
        }

        /// <summary>
        /// Writes the whole buffer to the keyboard write handle (tag 0) or the mouse write handle
        /// (tag 1) and returns WriteFile's result. Any other tag, a null handle or an exception
        /// returns false. Callers size the buffer themselves: keyboard requests here are 64 bytes,
        /// mouse requests 65.
        /// </summary>
        public bool SendToDevice64(byte[] outputBuffer, bool isWrite, int tag)
        {
            bool sent = false;
            try
            {
                int numberOfBytesWritten;
                switch (tag)
                {
                    case 0:
                        {
                            if (writeHandle != null)
                            {
                                numberOfBytesWritten = 0;
                                // No overlapped structure is passed, and the write handle was
                                // opened with flags 0, so the call returns only after the write
                                // completes.
                                sent = FileIO.WriteFile(writeHandle, outputBuffer, outputBuffer.Length, ref numberOfBytesWritten, IntPtr.Zero);
                            }
                        }
                        break;
                    case 1:
                        {
                            if (writeHandleMouse != null)
                            {
                                numberOfBytesWritten = 0;
                                sent = FileIO.WriteFile(writeHandleMouse, outputBuffer, outputBuffer.Length, ref numberOfBytesWritten, IntPtr.Zero);
                            }
                        }
                        break;
                    default: break;
                }
                return sent;
            }
            catch (Exception)
            {
                return sent;
            }
        }
        public static void WriteInLog(string content, int flag)
        {
        }
        /// <summary>
        /// Decodes a name stored as big-endian 16-bit code units: bytes 0x00, 0x41, 0x00, 0x42 give
        /// "AB". Pairs that are both zero are skipped rather than ending the name, and an odd final
        /// byte is ignored.
        /// </summary>
        public string ByteTOWore(byte[] namebyte)
        {
            ArrayList hexPairs = new ArrayList();
            string name = "";
            for (int i = 0; i < namebyte.Length / 2; i++)
            {
                string s1 = namebyte[i * 2].ToString("x");
                string s2 = namebyte[i * 2 + 1].ToString("x");
                // Each byte is padded to two hex digits, so the joined pair parses back to the
                // exact 16-bit value.
                if (s2.Length == 1)
                {
                    s2 = "0" + s2;
                }
                if (s1.Length == 1)
                {
                    s1 = "0" + s1;
                }
                string s = s1 + s2;
                if (s != "0000")
                {
                    hexPairs.Add(s);
                }
            }
            for (int i = 0; i < hexPairs.Count; i++)
            {
                name = name + (char)int.Parse(hexPairs[i].ToString(), System.Globalization.NumberStyles.HexNumber);
            }
            return name;
        }


        /// <summary>
        /// Formats the report as decimal bytes, each followed by a space: {6, 7} gives "6 7 ". The
        /// list receives the text, so each entry keeps its own report.
        /// </summary>
        public void toConvertList(byte[] Input)
        {
            // Clearing first drops the text of the previous report.
            sb.Remove(0, sb.Length);

            foreach (byte b in Input)
            {
                sb.Append(b.ToString() + " ");
            }
            _showCmdList.Add(sb.ToString());
        }


        /// <summary>
        /// Reads the hex digits of the value as a decimal number: 0x0110 becomes "110" and then
        /// 110. A value whose hex contains letters, such as 0x01a0, throws FormatException.
        /// </summary>
        public int ChangeTheMouseVersion(int hidVersion)
        {
            int versionNumber=0;
            string hexVersion = hidVersion.ToString("x");
            versionNumber = Convert.ToInt32(hexVersion);
            return versionNumber;
        }
    }
}

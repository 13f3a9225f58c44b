using System;
using System.Collections.Generic;
using IDTechSDK;

namespace L100_lcd
{
    partial class IDTech_lcd
    {       
        /// <summary>
        /// One IDTech_lcd instance is kept per connection key, and it serves the ip overloads
        /// below. classDict creates instances on first use and nothing here removes them, so the
        /// dictionary grows by one entry for each distinct key. Static methods without an ip
        /// parameter send through IDTechComm.sendCommand. The ip overloads send through the
        /// IDTechComm resolved for that ip.
        /// </summary>
        static Dictionary<String, IDTech_lcd> _classDict = null;
        /// <summary>
        /// Every read and write of _classDict goes through this lock, including the lazy creation
        /// of the dictionary itself.
        /// </summary>
        static object dictLock = new object();
        static bool clearFlag = Convert.ToBoolean(0);

        /// <summary>
        /// Returns the shared instance for a connection key and creates it on the first request for
        /// that key. The same key always yields the same instance for the life of the process.
        /// </summary>
        public static IDTech_lcd classDict(String ip)
        {
            lock (dictLock)
            {
                // With singleClassInstance set, the ip argument is discarded and every caller
                // shares the single instance stored under the nQpCF key.
                if (IDT_Device.singleClassInstance)
                {
                    ip = UID.myRandomStringObject.nQpCF;
                }
                // A null or empty ip is replaced by the fQpxG key, so such callers share one
                // instance instead of failing.
                if (ip == null || ip.Length == Convert.ToInt32(0)) ip = UID.myRandomStringObject.fQpxG;
                // The dictionary is created inside the lock, so two first callers cannot each
                // build their own and lose one another's entries.
                if (_classDict == null)
                {
                    _classDict = new Dictionary<String, IDTech_lcd>();
                }
                // The lookup and the insert happen under the same lock, so concurrent first calls
                // for one key still produce exactly one instance.
                if (!_classDict.ContainsKey(ip))
                {
                    IDTech_lcd classInstance = new IDTech_lcd();
                    _classDict.Add(ip, classInstance);
                    return classInstance;
                }
                return _classDict[ip];
            }
        }

    //*********************************************************************************
    /// \brief
    /// 		DLL_Version, get the .NET DLL version
    /// 		
    ///\code
    /// IDTechSDK.LCD.DLL_Version();
    ///\endcode
    /// \param N/A 
    /// 
    /// \return return DLL version, ex: NETDLL 1.0.0.0
    /// 	
    //*********************************************************************************
    // NET LCD function
    public static string DLL_Version() {
	    // Both values are read from the version resource of the executing assembly's file. A
	    // change to AssemblyVersion alone does not change what this reports.
	    String productName=System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductName;
        String version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
        // productName is format argument 0 and version is format argument 1 of the LbkJQ format
        // string.
        return String.Format(UID.myRandomStringObject.LbkJQ, productName, version); 
    } 

    //*********************************************************************************
    /// \brief
    /// 		Lcd_CustomDisplayMode , This command allows the MagTek NEO to operate in a manner that is different than default, see description of Data_Entry sequence.
    ///        While in Terminal Mode it is recommended that the UI buttons be disabled and the scanner is in UPOS/HID mode.
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// bool enabled = true; 
    /// IDTech_lcd.lcd_customDisplayMode(enabled);
    /// 
    /// IDT_Device.stopUART();
    ///\endcode    
    /// \param enabled A Boolean value indicating if Terminal Mode enabled (if TRUE) to disable it 
    /// 
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function
    public static RETURN_CODE lcd_customDisplayMode(bool enable)
    {
        // Both sizes come from constants, so the length check below gives the same answer on every
        // call. When that check fails, nothing is sent.
        byte[] response1 = new byte[UID.myRandomIntObject.KvVrn];
        byte[] buffer = new byte[UID.myRandomIntObject.RlCTf];
        if (buffer.Length < UID.myRandomIntObject.dwhVm)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;

        // This goes through the static IDTechComm.sendCommand, so it reaches whatever connection
        // that class is using at the time, not a comm chosen by ip.
        RETURN_CODE rt0 = IDTechComm.sendCommand(buffer,ref response1, UID.myRandomBoolObject.eklAS, UID.myRandomIntObject.OCHJf);
        // Codes ordered above DO_SUCCESS count as failures and are returned unchanged. Anything at
        // or below DO_SUCCESS goes on to response parsing. This depends on the numeric order of
        // RETURN_CODE.
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;

        // offset starts at pdPlZ. It switches to JAKFY only when the response is longer than wNNcJ
        // and both marker bytes match. Every status and error index that follows is shifted by it.
        int offset =UID.myRandomIntObject.pdPlZ;
        if (response1.Length > UID.myRandomIntObject.wNNcJ && response1[UID.myRandomIntObject.zXmtU] == UID.myRandomIntObject.ZxIzz && response1[Convert.ToInt32(2)] == UID.myRandomIntObject.QNdlK) offset =UID.myRandomIntObject.JAKFY;

        // A status byte above zero at offset + yYYQi means the device reported an error, and its
        // code is then taken from the response.
        if ((null != response1) && (response1.Length > UID.myRandomIntObject.pOYoN) && (response1[offset + UID.myRandomIntObject.yYYQi] > Convert.ToInt32(0)))
        {
            // Byte 3 is read without the shift, while the error byte sits at 4 + offset. When
            // offset changes, the two indexes move apart.
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            // A zero status byte, or a response too short to hold one, counts as success.
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
    }

    //*********************************************************************************
    /// \brief
    /// 		Lcd_ClearInputEvents , Clears input events queue.
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// IDTech_lcd.lcd_clearInputEvents();
    /// 
    /// IDT_Device.stopUART();
    ///\endcode       
    /// \param N/A 
    ///     
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function
    public static RETURN_CODE lcd_clearInputEvents()
    {
        // Sized from constants like the other commands. The length check that follows returns
        // EXECUTEFAIL without sending anything when it fails.
        byte[] response1 = new byte[UID.myRandomIntObject.oAgDi];
        byte[] buffer = new byte[UID.myRandomIntObject.oBGtf];
        if (buffer.Length < UID.myRandomIntObject.utXFW)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        // This uses the static sendCommand with the wQIXu flag and the MdoXX value, so it acts on
        // the connection IDTechComm currently holds.
        RETURN_CODE rt0 = IDTechComm.sendCommand(buffer, ref response1, UID.myRandomBoolObject.wQIXu, UID.myRandomIntObject.MdoXX);
        // A failure code from the send is passed back unchanged.
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        
        int offset = UID.myRandomIntObject.PWgwf;
        if (response1.Length > UID.myRandomIntObject.gxirP && response1[UID.myRandomIntObject.LWPsO] == UID.myRandomIntObject.aIRnH && response1[UID.myRandomIntObject.EoFwL] == UID.myRandomIntObject.NNEQA) offset = UID.myRandomIntObject.bSXsf;
        // The result is rt0 exactly as sendCommand gave it. No status byte in response1 decides
        // the outcome on this path.
        return rt0;        
    }

    //*********************************************************************************
    /// \brief
    /// 		Lcd_getInputEvent , Gets an input event from the queue. If there are no events, blocks for the specified timeout. Events include button presses and inputs on the NEO touchscreen.
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// byte timeout = 5; 
    /// IDTech_lcd.lcd_getInputEvent(timeout);
    /// 
    /// IDT_Device.stopUART();
    ///\endcode       
    /// \param timeout timeout value , second
    ///     
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function    
    public static RETURN_CODE lcd_getInputEvent(byte timeout)
    {
        byte[] data = { UID.myRandomByteObject.LbRmB, timeout };
        byte[] response1 = new byte[UID.myRandomIntObject.LzoyO];
        // A timeout below xIrML is raised to rQklP instead of being rejected.
        if (timeout < UID.myRandomIntObject.xIrML)
            timeout = (byte)UID.myRandomIntObject.rQklP;

        // Both calls run before sendCommand, so they are in effect while the command runs. The
        // device-error branch and the event-data branch below each call
        // cancelWaitForAdditionalData before returning.
        IDTechComm.possibleResponse();
        IDTechComm.waitForAdditionalData(UID.myRandomBoolObject.uuKtF);

        if (response1.Length < UID.myRandomIntObject.TFCfv)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;

        // This uses the static sendCommand, so it reads from the connection IDTechComm currently
        // holds, not from one chosen by ip.
        RETURN_CODE rt0 = IDTechComm.sendCommand(response1, ref data, UID.myRandomBoolObject.vrgSl, UID.myRandomIntObject.bwpCr);
        // A timeout means no event arrived during the wait. It becomes success so that an empty
        // queue is not reported to the caller as a failure.
        if (RETURN_CODE.RETURN_CODE_TIMEOUT == rt0)
            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        // Failures other than the timeout are returned at once, and this path does not cancel the
        // additional-data wait.
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;

        // offset starts at oLZFY and becomes mMUMo when the data is longer than ePutY and both
        // marker bytes match. The status and error indexes below depend on it.
        int offset = UID.myRandomIntObject.oLZFY;
        if (data.Length > UID.myRandomIntObject.ePutY && data[UID.myRandomIntObject.tMTgD] == UID.myRandomIntObject.EkOMY && data[UID.myRandomIntObject.PxVqg] == UID.myRandomIntObject.NVqgX) offset = UID.myRandomIntObject.mMUMo;

        // The status byte at offset + zJjIr being above zero marks a device error. Otherwise the
        // data is treated as an event, or as no event.
        if ((null != data) && (data.Length > UID.myRandomIntObject.PubtM) && (data[offset + UID.myRandomIntObject.zJjIr] > Convert.ToInt32(0)))
        {
            // The wait is cancelled before returning, so the wait armed above does not outlive a
            // device error.
            IDTechComm.cancelWaitForAdditionalData();
            return IDTechSDK.Common.getIDGError(data[3], data[4 + offset]);
        }
        else
        {
            // comm is looked up from the current device type, connection type and IDT_Device._ip,
            // and may be null. Each use below checks for null separately.
            IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), IDT_Device._ip);
            if(null != comm)
                comm.getEvent = UID.myRandomBoolObject.FAIIT;

            // Only data longer than Yuelj carries an event. Shorter data returns without
            // cancelling the wait and without parsing.
            if (data.Length > UID.myRandomIntObject.Yuelj)
            {
                IDTechComm.cancelWaitForAdditionalData();
                if (null != comm)
                {
                    // The whole response goes to the parser for the current device type, along
                    // with the comm it belongs to.
                    comm.parse.processReceivedData(IDT_Device.getDeviceType(), data, comm);
                } 
            }
        }
        // rt0 is the send result, with TIMEOUT already turned into DO_SUCCESS.
        return rt0;
    }

    //*********************************************************************************
    /// \brief
    /// 		Lcd_captureSignature , Puts the NEO into signature mode, this command starts a screen/stylus based signature capture.
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// int timeout = 5; 
    /// int format = 1;
    /// IDTech_lcd.lcd_captureSignature(timeout, format);
    /// 
    /// IDT_Device.stopUART();
    ///\endcode       
    /// \param timeout a given number of timeout value
    /// \param format a given number of format value, 1 Raw (x,y) and MTSC bitmap format, Won't decrypt KSN provided and 2 K3 format, encrypted KSN provided 
    ///     
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function    
    public static RETURN_CODE lcd_captureSignature(int timeout, int format)
    {
        byte[] response1 = new byte[UID.myRandomIntObject.VtmUa];
        byte[] buffer = new byte[UID.myRandomIntObject.zXNAF];
        // The listen timeout is one second longer than the capture timeout and is given in
        // milliseconds. A timeout of 5 gives (5 + 1) * 1000 = 6000. Very large timeouts overflow
        // int.
        IDTechComm.setListenTimeout((timeout + 1) * 1000, "");
        // This is stored on IDT_Device before the length check, so it is set even when that check
        // then returns EXECUTEFAIL.
        IDT_Device._timeout = timeout;
        if (buffer.Length < UID.myRandomIntObject.ECdAM)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        // The wait is armed before the command. This method cancels it on no path, including the
        // failure return after the send.
        IDTechComm.waitForAdditionalData(UID.myRandomBoolObject.okhiz);

        // sigEvent is set before sending, so it is already in place when the reply is handled.
        IDT_Device.sigEvent = UID.myRandomBoolObject.ahcBr;
        RETURN_CODE rt0 = IDTechComm.sendCommand(buffer, ref response1, UID.myRandomBoolObject.eUyIT, UID.myRandomIntObject.PAGIt);
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        
        // Any code that is not a failure, including codes ordered below DO_SUCCESS, is normalized
        // to DO_SUCCESS. The response bytes are not examined.
        rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        return rt0;
    }

    //*********************************************************************************
    /// \brief
    /// 		Lcd_cloneScreen , Clones (make a copy of) an existing Screen.
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// string screenName = "Main screen"; 
    /// string cloneName = "clone main screen"; 
    /// ushort screenID;
    /// IDTech_lcd.lcd_cloneScreen(screenName,cloneName,ref screenID);
    /// 
    /// IDT_Device.stopUART();
    ///\endcode       
    /// \param cloneName Destination of the name of cloned objects, The maximum string length of each of these strings is 64 characters; In ASCII format
    /// \param screenName Name of object to be cloned, The maximum string length of each of these strings is 64 characters; In ASCII format 
    /// \param cloneID Returns cloned ID
    ///     
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function
    public static RETURN_CODE lcd_cloneScreen(string screenName, string cloneName, ref ushort cloneID, string ip)//v1.04.0055
    {
        // A null or empty ip falls back to the device's current ip, so the plain single-device
        // call needs no ip.
        if (ip == null || ip.Length == Convert.ToInt32(0)) ip = IDT_Device._ip;
        // The comm is chosen by device type, connection type and the resolved ip. Every per-ip
        // command below runs over it.
        IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
        // This check runs before classDict, so a missing reader creates no dictionary entry.
        if (null == comm) return RETURN_CODE.RETURN_CODE_NO_READER;
        // The resolved ip is the key here, so a caller passing null and one passing IDT_Device._ip
        // share one instance unless singleClassInstance overrides the key.
        return classDict(ip).lcd_cloneScreen(screenName, cloneName, ref cloneID, ip, comm);
    }

    /// <summary>
    /// This is the instance side of lcd_cloneScreen. It sends through the comm handed in and fills
    /// cloneID from the reply.
    /// </summary>
    private RETURN_CODE lcd_cloneScreen(string screenName, string cloneName, ref ushort cloneID, string ip, IDTechComm comm)//v1.04.0055
    {
        byte[] response1 = new byte[UID.myRandomIntObject.IeJOD];
        byte[] buffer = new byte[UID.myRandomIntObject.bjlFJ];

        // Only screenName must be non-empty. The check runs before anything is sent, and a failure
        // returns RCC_PARAM.
        if (screenName == null || screenName.Length == Convert.ToInt32(0))
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        else if (buffer.Length < UID.myRandomIntObject.GBiqB)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;

        // Instance overloads send through the comm resolved for this ip, not through the static
        // sendCommand.
        RETURN_CODE rt0 = comm.executeCommand(buffer,ref response1, UID.myRandomBoolObject.oxXPe, UID.myRandomIntObject.BMlCJ);
        // A failure code from executeCommand is returned unchanged, and cloneID is left as the
        // caller passed it.
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        
        // offset is ABPmR unless the response is longer than YmqAq and both marker bytes match, in
        // which case it is MBQyB.
        int offset =UID.myRandomIntObject.ABPmR;
        if (response1.Length >UID.myRandomIntObject.YmqAq && response1[UID.myRandomIntObject.WsNnZ] == UID.myRandomIntObject.PmVPl && response1[UID.myRandomIntObject.GLJfL] == UID.myRandomIntObject.OVvzK) offset =UID.myRandomIntObject.MBQyB;

        // A status byte above zero at fkRnK + offset is a device error, and the code is built from
        // bytes 3 and 4 + offset.
        if ((response1 != null && response1.Length >UID.myRandomIntObject.NSYdy && response1[UID.myRandomIntObject.fkRnK + offset] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            // cloneID is written only when the response is longer than UpQMr. Otherwise the
            // caller's value stays as it was, and success is still returned.
            if (response1.Length > UID.myRandomIntObject.UpQMr)
                cloneID = (ushort)(response1[7] << 8 | response1[8]);

            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }        
        return rt0;
    }    

    /// <summary>
    /// Returns str as ASCII bytes followed by one zero byte, as a C string reader expects.
    /// </summary>
    private static byte[] convertCString(string str)
    {
        // Encoding.ASCII turns any character outside 0 to 127 into '?'. A null str throws
        // ArgumentNullException.
        byte[] ascii = System.Text.Encoding.ASCII.GetBytes(str);
        // There is one extra byte for the terminator: "AB" becomes 41 42 00, which has length 3.
        byte[] cString = new byte[ascii.Length + 1];
        Array.Copy(ascii, cString, ascii.Length);
        // new byte[] is already zero-filled, and this line makes the terminator explicit. A NUL
        // inside str would still end the string early for a C reader.
        cString[cString.Length - 1] = 0;
        return cString;
    }

    //*********************************************************************************
    /// \brief
    /// 		Lcd_createScreen , Create addtional screens for the NEO
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// string screenName = "Main screen"; 
    /// ushort screenID;
    /// IDTech_lcd.lcd_createScreen(screenName,ref screenID);
    /// 
    /// IDT_Device.stopUART();
    ///\endcode       
    /// \param screenName Name of object to be cloned, The maximum string length of each of these strings is 64 characters; In ASCII format
    /// \param screenID Returns create ID
    /// 
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function     
    public static RETURN_CODE lcd_createScreen( string screenName, ref ushort screenID, string ip)//v1.04.0055
    {
        // A null or empty ip means the device's current ip.
        if (ip == null || ip.Length == Convert.ToInt32(0)) ip = IDT_Device._ip;
        // The comm lookup uses the same device type and connection type as every other per-ip
        // command.
        IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
        // NO_READER is returned before any instance is created for this ip.
        if (null == comm) return RETURN_CODE.RETURN_CODE_NO_READER;
        return classDict(ip).lcd_createScreen(screenName, ref screenID, ip, comm);
    }

    /// <summary>
    /// This is the instance side of lcd_createScreen. screenID is written from the reply only on
    /// success with a long enough response.
    /// </summary>
    private RETURN_CODE lcd_createScreen(string screenName, ref ushort screenID, string ip, IDTechComm comm)//v1.04.0055
    {
        byte[] response1 = new byte[UID.myRandomIntObject.lEjTt];
        byte[] buffer = new byte[UID.myRandomIntObject.ZkRCN];
        // A failed length check returns EXECUTEFAIL before any traffic.
        if (buffer.Length < UID.myRandomIntObject.jkXBT)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        // The command goes out on the comm for this ip.
        RETURN_CODE rt0 = comm.executeCommand(buffer, ref response1, UID.myRandomBoolObject.IQFal, UID.myRandomIntObject.bheZw);
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        
        // offset is zyanx unless the response is longer than ZpcGr and both marker bytes match, in
        // which case it is fOfaX.
        int offset =UID.myRandomIntObject.zyanx;
        if (response1.Length >UID.myRandomIntObject.ZpcGr && response1[UID.myRandomIntObject.vBoSo] == UID.myRandomIntObject.SyHlB && response1[UID.myRandomIntObject.CXCTM] == UID.myRandomIntObject.DJvca) offset =UID.myRandomIntObject.fOfaX;

        // A status byte above zero at offset + LMEMY is reported through getIDGError, and screenID
        // is then left untouched.
        if ((null != response1) && (response1.Length >UID.myRandomIntObject.wlecx) && (response1[offset +UID.myRandomIntObject.LMEMY] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            // A response of UpQMr-style minimum length is needed, here CHZLJ. Otherwise screenID
            // keeps the caller's value.
            if (response1.Length > UID.myRandomIntObject.CHZLJ)
                screenID = (ushort)(response1[7] << 8 | response1[8]);
            // Success is reported whether or not an ID was present in the reply.
            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        return rt0;
    }

    //*********************************************************************************
    /// \brief
    /// 		Lcd_destroyScreen , Deletes an existing screen. The ID specified will no longer be valid.
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// string screenName = "Main screen"; 
    /// IDTech_lcd.lcd_destroyScreen(screenName);
    /// 
    /// IDT_Device.stopUART();
    ///\endcode       
    /// \param screenName Name of screen to be removed, The maximum string length of each of these strings is 64 characters; In ASCII format 
    ///     
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function      
    public static RETURN_CODE lcd_destroyScreen(string screenName, string ip)//v1.04.0055
    {
        // A null or empty ip falls back to IDT_Device._ip.
        if (ip == null || ip.Length == Convert.ToInt32(0)) ip = IDT_Device._ip;
        IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
        // Without a comm for this ip, the call stops here with NO_READER.
        if (null == comm) return RETURN_CODE.RETURN_CODE_NO_READER;
        // The instance is shared by every command on the same resolved ip.
        return classDict(ip).lcd_destroyScreen(screenName, ip, comm);
    }

    /// <summary>
    /// This is the instance side of lcd_destroyScreen. It returns only a status, with nothing
    /// parsed out of the reply.
    /// </summary>
    private RETURN_CODE lcd_destroyScreen(string screenName, string ip, IDTechComm comm)//v1.04.0055
    {
        byte[] response1 = new byte[UID.myRandomIntObject.dZPbU];
        byte[] buffer = new byte[UID.myRandomIntObject.rjnIP];
        if (buffer.Length < UID.myRandomIntObject.OAwMJ)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        // The command goes through the comm for this ip.
        RETURN_CODE rt0 = comm.executeCommand(buffer, ref response1, UID.myRandomBoolObject.ilAWZ, UID.myRandomIntObject.xIeVH);
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        
        int offset =UID.myRandomIntObject.convQ;
        // offset is convQ unless the response is longer than BUWhv and both marker bytes match, in
        // which case it is XabCl.
        if (response1.Length >UID.myRandomIntObject.BUWhv && response1[UID.myRandomIntObject.FofoU] == UID.myRandomIntObject.KKOtV && response1[UID.myRandomIntObject.wTFCj] == UID.myRandomIntObject.qLDfI) offset =UID.myRandomIntObject.XabCl;

        // Only a status byte above zero at offset + dwLgi counts as an error.
        if ((null != response1) && (response1.Length >UID.myRandomIntObject.mHdXi) && (response1[offset +UID.myRandomIntObject.dwLgi] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            // A response too short to hold a status byte is treated as success.
            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        return rt0;
    }
   
    //*********************************************************************************
    /// \brief
    /// 		Lcd_getActiveScreen , Gets the screen number of the screen currently displayed
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// string screenName;
    /// IDTech_lcd.lcd_getActiveScreen(ref screenName);
    /// 
    /// IDT_Device.stopUART();
    ///\endcode       
    /// \param screenName Returns screen name, The maximum string length of each of these strings is 64 characters; In ASCII format
    /// 
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function    
    public static RETURN_CODE lcd_getActiveScreen(ref string screenName, string ip)//v1.04.0055
    {
        // A null or empty ip falls back to the device's current ip.
        if (ip == null || ip.Length == Convert.ToInt32(0)) ip = IDT_Device._ip;
        IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
        // NO_READER is returned without touching screenName.
        if (null == comm) return RETURN_CODE.RETURN_CODE_NO_READER;
        // screenName is passed by ref, so the instance method can replace the caller's string.
        return classDict(ip).lcd_getActiveScreen(ref screenName, ip, comm);
    }

    /// <summary>
    /// This is the instance side of lcd_getActiveScreen. It fills screenName from the reply.
    /// </summary>
    private RETURN_CODE lcd_getActiveScreen(ref string screenName, string ip, IDTechComm comm)//v1.04.0055
    {
        byte[] response1 = new byte[UID.myRandomIntObject.dhNdS];
        byte[] buffer = new byte[UID.myRandomIntObject.puRXe];
        if (buffer.Length < UID.myRandomIntObject.PUcUI)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        // The command goes through the comm for this ip.
        RETURN_CODE rt0 = comm.executeCommand(buffer,ref response1, UID.myRandomBoolObject.VWNWQ, UID.myRandomIntObject.kktqc);
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        
        int offset =UID.myRandomIntObject.EfnaJ;
        // offset is EfnaJ unless the response is longer than Mqzit and both marker bytes match, in
        // which case it is xMqXI.
        if (response1.Length >UID.myRandomIntObject.Mqzit && response1[UID.myRandomIntObject.kRAoS] == UID.myRandomIntObject.MREtE && response1[UID.myRandomIntObject.VcxeB] == UID.myRandomIntObject.oawhY) offset =UID.myRandomIntObject.xMqXI;

        // A status byte above zero at offset + wfkeO means error, and screenName is then left as
        // the caller passed it.
        if ((null != response1) && (response1.Length >UID.myRandomIntObject.pRLTo) && (response1[offset +UID.myRandomIntObject.wfkeO] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            // screenName keeps its prior value when the response is not longer than AXDLw.
            if (response1.Length > UID.myRandomIntObject.AXDLw)
            {
                // The name is every byte from index Pvskc onward, sized as Length minus QWpMj.
                // Whatever bytes the device puts there become part of the name.
                byte[] screenName_byte = new byte[response1.Length -UID.myRandomIntObject.QWpMj];
                Array.Copy(response1,UID.myRandomIntObject.Pvskc, screenName_byte,UID.myRandomIntObject.suOVA, screenName_byte.Length);
                // The name is decoded as UTF-8, so ASCII names come out unchanged.
                screenName = System.Text.Encoding.UTF8.GetString(screenName_byte);
            }

            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        return rt0;
    }    

    //*********************************************************************************
    /// \brief
    /// 		Lcd_showScreen , Shows the screen with the specified ID
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// string screenName = "Main screen"; 
    /// IDTech_lcd.lcd_showScreen(screenName);
    /// 
    /// IDT_Device.stopUART();
    ///\endcode
    /// \param screenName Name of screen to be shown, The maximum string length of each of these strings is 64 characters; In ASCII format
    /// 
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function    
    public static RETURN_CODE lcd_showScreen(string screenName, string ip)//v1.04.0055
    {
        // A null or empty ip falls back to IDT_Device._ip.
        if (ip == null || ip.Length == Convert.ToInt32(0)) ip = IDT_Device._ip;
        IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
        // NO_READER is returned before any instance lookup.
        if (null == comm) return RETURN_CODE.RETURN_CODE_NO_READER;
        // The call is forwarded to the instance kept for the resolved ip.
        return classDict(ip).lcd_showScreen(screenName, ip, comm);
    }

    /// <summary>
    /// This is the instance side of lcd_showScreen. It returns a status only.
    /// </summary>
    private RETURN_CODE lcd_showScreen(string screenName, string ip, IDTechComm comm)//v1.04.0055
    {
        byte[] response1 = new byte[UID.myRandomIntObject.EULME];
        byte[] buffer = new byte[UID.myRandomIntObject.HueBx];
        // An empty or null screenName is rejected with RCC_PARAM before the buffer length check
        // and before sending.
        if (screenName == null || screenName.Length == Convert.ToInt32(0))
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        else if (buffer.Length < UID.myRandomIntObject.meXEi)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;

        // The command goes through the comm for this ip.
        RETURN_CODE rt0 = comm.executeCommand(buffer,ref response1, UID.myRandomBoolObject.OpeXI, UID.myRandomIntObject.akMnC);
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
                
        int offset =UID.myRandomIntObject.RcNMU;
        // offset is RcNMU unless the response is longer than TSJtD and both marker bytes match, in
        // which case it is zsjHj.
        if (response1.Length >UID.myRandomIntObject.TSJtD && response1[UID.myRandomIntObject.MpuHc] == UID.myRandomIntObject.XJXcn && response1[UID.myRandomIntObject.ZVnUn] == UID.myRandomIntObject.Ikjbr) offset =UID.myRandomIntObject.zsjHj;

        // A status byte above zero at offset + alLjp is a device error.
        if ((null != response1) && (response1.Length >UID.myRandomIntObject.wKYHp) && (response1[offset +UID.myRandomIntObject.alLjp] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            // A short response or a zero status byte counts as success.
            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        return rt0;
    }    
     
    //*********************************************************************************
    /// \brief
    /// 		Lcd_addLED , Adds a LED indicator LED to the current screen
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// string screenName = "Main screen"; 
    /// string objectName = "Keyboard led"; 
    /// byte alignment = 2;
    /// ushort xCord = 40;
    /// ushort yCord = 5; 
    /// byte[] LED= {0xFF,0xFF,0x00};
    /// lcdItem returnItem = new lcdItem();
    /// IDTech_lcd.lcd_addLED(screenName, objectName, alignment, xCord, yCord, ref returnItem,LED);
    /// 
    /// IDT_Device.stopUART();
    ///\endcode      
    /// LED RMKY
    /// \param screenName Name of screen to be added, The maximum string length of each of these strings is 64 characters; In ASCII format ;In ASCII format
    /// \param objectName Name of object to be added; The maximum string length of each of these strings is 64 characters; In ASCII format
    /// \param alignment 
    /// Position anchor point, which is the set of point in the screen/element that the coordinate will be relative to, and determines where it expands from:
    ///   0 - Top Left (Default)
    ///   1 - Top Right
    ///   2 - Top
    ///   3 - Bottom
    ///   4 - Left
    ///   5 - Right
    ///   6 - Bottom Left
    ///   7 - Bottom Right
    ///   8 - Center
    /// \param xCord X coordinate in pixels, which will be relative to the element’s anchor point; minimum value 0; max value 800;
    /// \param yCord Y coordinate in pixels, which will be relative to the element’s anchor point; minimum value 0; max value 480;
    /// \param returnItem return information when add screen successful
    /// \param LED For creating LED indicators only, this attribute controls the color of the LED, 3 bytes denoting red, green, blue, respectively (e.g. 0XFF,0X00,0XFF)
    ///      
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function                  
    public static RETURN_CODE lcd_addLED(string screenName, string objectName, byte alignment, ushort xCord, ushort yCord, ref lcdItem returnItem, byte[] LED, string ip)
    {
        // A null or empty ip falls back to the device's current ip.
        if (ip == null || ip.Length == Convert.ToInt32(0)) ip = IDT_Device._ip;
        IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
        // NO_READER is returned before any instance is created or the arguments are checked.
        if (null == comm) return RETURN_CODE.RETURN_CODE_NO_READER;
        // returnItem is passed through by ref and is only replaced on success in lcd_addItem.
        return classDict(ip).lcd_addLED(screenName, objectName, alignment, xCord, yCord, ref returnItem, LED, ip, comm);
    }

    /// <summary>
    /// Checks the LED-specific arguments, then defers to lcd_addItem with fixed type, size and font
    /// values.
    /// </summary>
    private RETURN_CODE lcd_addLED(string screenName, string objectName, byte alignment, ushort xCord, ushort yCord, ref lcdItem returnItem, byte[] LED, string ip, IDTechComm comm)
    {
        // The checks run in order: alignment, x, y, then LED. The first one that fails returns
        // RCC_PARAM. The x and y upper limits are 800 and 480, both inclusive.
        if (alignment <UID.myRandomIntObject.wEGry ||alignment >UID.myRandomIntObject.WRRUo)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        else if (xCord <UID.myRandomIntObject.qvGVV ||xCord > 800)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        else if (yCord <UID.myRandomIntObject.REfEZ ||yCord > 480)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        else if (null == LED || LED.Length !=UID.myRandomIntObject.JMuhk)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;

        // color, label, callback and callback2 go in as null, and the LED bytes are passed in the
        // LED slot. Since the type is BdMFG, lcd_addItem registers a null callback only if that
        // value is one of its three button types.
        return classDict(ip).lcd_addItem(screenName, objectName, (byte)UID.myRandomIntObject.BdMFG, alignment, xCord, yCord, (ushort)UID.myRandomIntObject.VZFKN, (ushort)UID.myRandomIntObject.MQrdx, (byte)UID.myRandomIntObject.ShAKA, null, null, ref returnItem, null, ip, null, LED, comm);
    }
     
    //*********************************************************************************
    /// \brief
    /// 		Lcd_addEthernet , Adds a wired Ethernet LED indicator to the current screen
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// string screenName = "Main screen"; 
    /// string objectName = "Keyboard led"; 
    /// byte alignment = 2;
    /// ushort xCord = 40;
    /// ushort yCord = 5; 
    /// lcdItem returnItem = new lcdItem();
    /// IDTech_lcd.lcd_addEthernet(screenName, objectName, alignment, xCord, yCord, ref returnItem);
    /// 
    /// IDT_Device.stopUART();
    ///\endcode      
    /// \param screenName Name of screen to be added, The maximum string length of each of these strings is 64 characters; In ASCII format ;In ASCII format
    /// \param objectName Name of object to be added; The maximum string length of each of these strings is 64 characters; In ASCII format
    /// \param alignment 
    /// Position anchor point, which is the set of point in the screen/element that the coordinate will be relative to, and determines where it expands from:
    ///   0 - Top Left (Default)
    ///   1 - Top Right
    ///   2 - Top
    ///   3 - Bottom
    ///   4 - Left
    ///   5 - Right
    ///   6 - Bottom Left
    ///   7 - Bottom Right
    ///   8 - Center
    /// \param xCord X coordinate in pixels, which will be relative to the element’s anchor point; minimum value 0; max value 800;
    /// \param yCord Y coordinate in pixels, which will be relative to the element’s anchor point; minimum value 0; max value 480;
    /// \param returnItem return information when add screen successful
    ///      
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function               
    public static RETURN_CODE lcd_addEthernet(string screenName, string objectName, byte alignment, ushort xCord, ushort yCord, ref lcdItem returnItem, string ip)
    {
        // A null or empty ip falls back to IDT_Device._ip.
        if (ip == null || ip.Length == Convert.ToInt32(0)) ip = IDT_Device._ip;
        IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
        // NO_READER is returned before validation.
        if (null == comm) return RETURN_CODE.RETURN_CODE_NO_READER;
        // The call is forwarded to the instance for the resolved ip.
        return classDict(ip).lcd_addEthernet(screenName, objectName, alignment, xCord, yCord, ref returnItem, ip, comm);
    }

    /// <summary>
    /// This works the same way as lcd_addLED but without the LED array. The fixed type, size and
    /// font values come from GYstZ, IWcfm, BjXNv and Qnvzv.
    /// </summary>
    private RETURN_CODE lcd_addEthernet(string screenName, string objectName, byte alignment, ushort xCord, ushort yCord, ref lcdItem returnItem, string ip, IDTechComm comm)
    {
        // Alignment, x and y are checked in that order. x must not exceed 800 and y must not
        // exceed 480.
        if (alignment <UID.myRandomIntObject.ZhzsA ||alignment >UID.myRandomIntObject.aNKZB)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        else if (xCord <UID.myRandomIntObject.bmPCX ||xCord > 800)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        else if (yCord <UID.myRandomIntObject.Kokep ||yCord > 480)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;

        // Every optional slot, including LED, is null, so only the position and names reach the
        // device.
        return classDict(ip).lcd_addItem(screenName, objectName, (byte)UID.myRandomIntObject.GYstZ, alignment, xCord, yCord, (ushort)UID.myRandomIntObject.IWcfm, (ushort)UID.myRandomIntObject.BjXNv, (byte)UID.myRandomIntObject.Qnvzv, null, null, ref returnItem, null, ip, null, null, comm);
    }

    //*********************************************************************************
    /// \brief
    /// 		Lcd_addButton , Defines a Button on the specified screen.If the LCD_ADDITEM()  or LCD_ ADDTEXT()  function are used as a substitute then the Custom Display Mode is enabled automatically. Custom Display Mode has to be enabled for the LCD_ADDLED(), LCD_ ADDETHERNET() , LCD_ SETBACKGROUNDIMAGE(), LCD_ DISPLAYIMAGE() and LCD_ STARTSLIDE() to work.
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// string buttonName = "Function 1"; 
    /// byte type =1;
    /// byte alignment = 3;
    /// ushort xCord = 40;
    /// ushort yCord = 100;
    /// string label = Function 1"; 
    /// IDTech_lcd.lcd_addButton(buttonName, type, alignment, xCord, yCord, label);
    /// 
    /// IDT_Device.stopUART();
    ///\endcode     
    /// \param buttonName Name of button to be added; The maximum string length of each of these strings is 64 characters; In ASCII format
    /// 
    /// \param type 
    ///   0 If the button will never be released (i.e. it represents a menu), use type 0;
    ///   1 If the button should behave like a normal button, use type 1 (e.g. a keyboard number). With Type 1, Button Up and Button Down (Long Press) events are generated.In a button down and button up event and a long button up event ,the NEO will play a sound.
    ///   2 To “buffer” the button so that Button Up events are not generated unless the Button Down event was in the app’s buffer, use type 2.
    ///   With Type 2, only Button Down events are generated, no button up events. In a button down event ,the NEO will play a sound.Note that Type 1 and 2 will only report events if there is enough room in the queue for both button up and down events. Therefore, it is imperative that the app calls lcd_getinputevent frequently.
    /// \param alignment 
    /// Position anchor point, which is the set of point in the screen/element that the coordinate will be relative to, and determines where it expands from:
    ///   0 - Top Left (Default)
    ///   1 - Top Right
    ///   2 - Top
    ///   3 - Bottom
    ///   4 - Left
    ///   5 - Right
    ///   6 - Bottom Left
    ///   7 - Bottom Right
    ///   8 - Center
    /// 
    /// \param xCord X coordinate in pixels, which will be relative to the element’s anchor point; minimum value 0; max value 800;
    /// \param yCord Y coordinate in pixels, which will be relative to the element’s anchor point; minimum value 0; max value 480;
    /// \param label Will be displayed onscreen, on the button if appropriate for the attribute type of the object’s definition. For Type 0 buttons only a transparent button is displayed; The maximum string length of each of these strings is 64 characters; In ASCII format
    /// \param returnItem return information when add screen successful
    /// \param callback call back function 
    ///         
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function             
    public static RETURN_CODE lcd_addButton(string screenName, string buttonName, byte type, byte alignment, ushort xCord, ushort yCord, string label, ref lcdItem returnItem, buttonCallback callback, string ip)
    {
        // A null or empty ip falls back to the device's current ip.
        if (ip == null || ip.Length == Convert.ToInt32(0)) ip = IDT_Device._ip;
        IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
        // NO_READER is returned before validation.
        if (null == comm) return RETURN_CODE.RETURN_CODE_NO_READER;
        // callback is carried through so lcd_addItem can register it under the button's key.
        return classDict(ip).lcd_addButton(screenName, buttonName, type, alignment, xCord, yCord, label, ref returnItem, callback, ip, comm);
    }

    /// <summary>
    /// Validates the button arguments and forwards them to lcd_addItem with the caller's type as
    /// the item type.
    /// </summary>
    private RETURN_CODE lcd_addButton(string screenName, string buttonName, byte type, byte alignment, ushort xCord, ushort yCord, string label, ref lcdItem returnItem, buttonCallback callback, string ip, IDTechComm comm)
    {
        // type must lie from ZUOEA to UMYsJ. The value becomes the item type lcd_addItem uses to
        // decide whether to register a callback.
        if (type <UID.myRandomIntObject.ZUOEA ||type >UID.myRandomIntObject.UMYsJ)
        {
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        }
        else if (alignment <UID.myRandomIntObject.BPMls ||alignment >UID.myRandomIntObject.zgqcY)
        {
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        }
        else if (xCord <UID.myRandomIntObject.wxwJd ||xCord > 800)
        {
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        }
        else if (yCord <UID.myRandomIntObject.fTZNV ||yCord > 480)
        {
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        }
        else if ((null == label || label.Length == Convert.ToInt32(0)) && type != 0)
        {
            // This is reached only when the label is null or empty and the type is not 0. A type 0
            // button may have no label.
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        }
        // Width, height and font are fixed from dUxLO, SyzgX and Mkvmt, and color is null. The
        // caller's label and callback are passed through.
        return classDict(ip).lcd_addItem(screenName, buttonName, type, alignment, xCord, yCord, (ushort)UID.myRandomIntObject.dUxLO, (ushort)UID.myRandomIntObject.SyzgX, (byte)UID.myRandomIntObject.Mkvmt, null, label, ref returnItem, callback, ip, null, null, comm);           
    }    
      
    //*********************************************************************************
    /// \brief
    /// 		Lcd_addText , Defines a Text Label on the specified screen. To remove the text label from the screen use “lcd_removeItem”
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// string screenName = "Main screen"; 
    /// string objectName = "message"; 
    /// byte alignment = 2;
    /// ushort xCord = 40;
    /// ushort yCord = 5; 
    /// ushort width = 250;
    /// ushort height = 20;
    /// byte fontID = 0;
    /// byte[] color = {0xFF,0xFF,0x00};
    /// string label = "welcome to IDT!"; 
    /// lcdItem returnItem = new lcdItem();
    /// IDTech_lcd.lcd_addText(screenName, objectName, alignment, xCord, yCord, width, height, fontID, color, label, ref returnItem);
    /// 
    /// IDT_Device.stopUART();
    ///\endcode      
    /// \param screenName Name of screen to be added; The maximum string length of each of these strings is 64 characters; In ASCII format ;In ASCII format
    /// \param objectName Name of object to be added; The maximum string length of each of these strings is 64 characters; In ASCII format
    /// \param alignment 
    /// Position anchor point, which is the set of point in the screen/element that the coordinate will be relative to, and determines where it expands from:
    ///   0 - Top Left (Default)
    ///   1 - Top Right
    ///   2 - Top
    ///   3 - Bottom
    ///   4 - Left
    ///   5 - Right
    ///   6 - Bottom Left
    ///   7 - Bottom Right
    ///   8 - Center
    /// \param xCord X coordinate in pixels, which will be relative to the element’s anchor point; minimum value 0; max value 800;
    /// \param yCord Y coordinate in pixels, which will be relative to the element’s anchor point; minimum value 0; max value 480;
    /// \param width The objects width in pixels; minimum value 0; max value 800;
    /// \param height The objects height in pixels; minimum value 0; max value 480;
    /// \param fontID Identifier of a valid font; minimum value 0; max value 5;
    /// \param color Text color, 3 byte byte array; 
    /// \param label Will be displayed onscreen, The maximum string length of each of these strings is 64 characters;In ASCII format
    /// \param returnItem return information when add screen successful
    ///         
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function     
    public static RETURN_CODE lcd_addText(string screenName, string objectName, byte alignment, ushort xCord, ushort yCord, ushort width, ushort height, byte fontID, byte[] color, string label, ref lcdItem returnItem, string ip)
    {
        // A null or empty ip falls back to IDT_Device._ip.
        if (ip == null || ip.Length == Convert.ToInt32(0)) ip = IDT_Device._ip;
        IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
        // NO_READER is returned before validation.
        if (null == comm) return RETURN_CODE.RETURN_CODE_NO_READER;
        // The call is forwarded with every text attribute to the instance for the resolved ip.
        return classDict(ip).lcd_addText(screenName, objectName, alignment, xCord, yCord, width, height, fontID,color, label, ref returnItem, ip, comm);
    }

    /// <summary>
    /// This is the only add method that passes the caller's width, height, font and color through
    /// to lcd_addItem.
    /// </summary>
    private RETURN_CODE lcd_addText(string screenName, string objectName, byte alignment, ushort xCord, ushort yCord, ushort width, ushort height, byte fontID, byte[] color, string label, ref lcdItem returnItem, string ip, IDTechComm comm)
    {
        // The checks run in order: alignment, x, y, width, height, font, color length, label.
        // Width and x share the limit of 800, and height and y share 480.
        if (alignment <UID.myRandomIntObject.xdSjR ||alignment >UID.myRandomIntObject.ODLcz)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        else if (xCord <UID.myRandomIntObject.MhkOC ||xCord > 800)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        else if (yCord <UID.myRandomIntObject.eRiDV ||yCord > 480)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        else if (width <UID.myRandomIntObject.dlfSy ||width > 800)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        else if (height <UID.myRandomIntObject.WpdKI ||height > 480)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        else if (fontID <UID.myRandomIntObject.UsWDJ ||fontID >UID.myRandomIntObject.mKgbY)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        else if (null == color || color.Length !=UID.myRandomIntObject.TxWpQ)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        else if (null == label)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
               
        // label may be empty here, since only null was rejected. No callback is passed, so a text
        // item gets no registered callback.
        return classDict(ip).lcd_addItem(screenName, objectName, (byte)UID.myRandomIntObject.UdTWH, alignment, xCord, yCord, width, height, fontID, color, label, ref returnItem, null, ip, null, null, comm);
    }

    //*********************************************************************************
    /// \brief
    /// 		Lcd_addImage , Adds a picture to the specified screen.To remove the picture from the screen use “lcd_removeItem”
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// string screenName = "Main screen"; 
    /// string objectName = "logo"; 
    /// byte alignment = 2;
    /// ushort xCord = 40;
    /// ushort yCord = 5; 
    /// string filename = "logo";
    /// lcdItem returnItem = new lcdItem();
    /// IDTech_lcd.lcd_addImage(screenName, objectName, alignment, xCord, yCord,filename, ref returnItem);
    /// 
    /// IDT_Device.stopUART();
    ///\endcode      
    /// \param screenName Name of screen to be added, The maximum string length of each of these strings is 64 characters; In ASCII format ;In ASCII format
    /// \param objectName Name of object to be added; The maximum string length of each of these strings is 64 characters; In ASCII format
    /// \param alignment 
    /// Position anchor point, which is the set of point in the screen/element that the coordinate will be relative to, and determines where it expands from:
    ///   0 - Top Left (Default)
    ///   1 - Top Right
    ///   2 - Top
    ///   3 - Bottom
    ///   4 - Left
    ///   5 - Right
    ///   6 - Bottom Left
    ///   7 - Bottom Right
    ///   8 - Center
    /// \param xCord X coordinate in pixels, which will be relative to the element’s anchor point; minimum value 0; max value 800;
    /// \param yCord Y coordinate in pixels, which will be relative to the element’s anchor point; minimum value 0; max value 480;
    /// \param file Name of image file; If the attribute file is not included, the object’s width and height need to be specified so a box occupying that specified area is displayed; in ASCII format
    /// \param returnItem return information when add screen successful
    ///         
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function            
    public static RETURN_CODE lcd_addImage(string screenName, string objectName, byte alignment, ushort xCord, ushort yCord,string filename,ref lcdItem returnItem, string ip)
    {
        // A null or empty ip falls back to the device's current ip.
        if (ip == null || ip.Length == Convert.ToInt32(0)) ip = IDT_Device._ip;
        IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
        // NO_READER is returned before validation.
        if (null == comm) return RETURN_CODE.RETURN_CODE_NO_READER;
        // filename is forwarded unchanged.
        return classDict(ip).lcd_addImage(screenName, objectName, alignment, xCord, yCord, filename, ref returnItem, ip, comm);
    }

    /// <summary>
    /// Validates the image position and file name, then adds the image through lcd_addItem.
    /// </summary>
    private RETURN_CODE lcd_addImage(string screenName, string objectName, byte alignment, ushort xCord, ushort yCord, string filename, ref lcdItem returnItem, string ip, IDTechComm comm)
    {
        // Alignment, x and y are checked first, with the same limits as the other add methods.
        if (alignment <UID.myRandomIntObject.mBlNF ||alignment >UID.myRandomIntObject.nrArB)
        {
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        }
        else if (xCord <UID.myRandomIntObject.IuYAq ||xCord > 800)
        {
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        }
        else if (yCord <UID.myRandomIntObject.aLEGR ||yCord > 480)
        {
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        }
        else if (null == filename || filename.Length ==UID.myRandomIntObject.dFNwW || filename.Length >UID.myRandomIntObject.TZZkf)
        {
            // This is reached when filename is null, has length dFNwW, or is longer than TZZkf.
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        }
        
        // The file name travels in the label slot of lcd_addItem, and width, height and font are
        // fixed from ctLlc, ltMkb and UuGVU.
        return classDict(ip).lcd_addItem(screenName, objectName, (byte)UID.myRandomIntObject.YaOnB, alignment, xCord, yCord, (ushort)UID.myRandomIntObject.ctLlc, (ushort)UID.myRandomIntObject.ltMkb, (byte)UID.myRandomIntObject.UuGVU, null, filename, ref returnItem, null, ip, null, null, comm);
    }
     
    //*********************************************************************************
    /// \brief
    /// 		Lcd_addItem , Parent function providing common interface for lcd_addButton,lcd_addText,lcd_addImage,lcd_addLED,lcd_addEthernet
    /// 		
    ///\code
    /// no sample code have)
    ///\endcode
    /// \param 
    /// 
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function   
    public static RETURN_CODE lcd_addItem(string screenName, string objectName, byte type, byte alignment, ushort xCord, ushort yCord, ushort width, ushort height, byte fontID, byte[] color, string label, ref lcdItem returnItem, buttonCallback callback=null,string ip="",tenKeyCallback callback2=null, byte[]LED=null)
    {
        // A null or empty ip falls back to IDT_Device._ip. Because ip defaults to "", the default
        // also takes this path.
        if (ip == null || ip.Length == Convert.ToInt32(0)) ip = IDT_Device._ip;
        IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
        // NO_READER is returned before any instance is created.
        if (null == comm) return RETURN_CODE.RETURN_CODE_NO_READER;
        // Both callbacks and LED are forwarded so lcd_addItem can build the command and register
        // the callback.
        return classDict(ip).lcd_addItem(screenName, objectName, type, alignment, xCord, yCord, width, height, fontID, color, label, ref returnItem, callback, ip, callback2, LED, comm);
    }

    /// <summary>
    /// This is the common sender for every add method. It returns the item's IDs and bounds in
    /// returnItem and records button callbacks for event dispatch.
    /// </summary>
    private RETURN_CODE lcd_addItem(string screenName, string objectName, byte type, byte alignment, ushort xCord, ushort yCord, ushort width, ushort height, byte fontID, byte[] color, string label, ref lcdItem returnItem, buttonCallback callback=null,string ip = "",tenKeyCallback callback2=null, byte[] LED =null,IDTechComm comm = null)//v1.04.0055
    {
        // comm defaults to null in the signature, so a direct call without it ends here rather
        // than at executeCommand.
        if (comm == null) return RETURN_CODE.RETURN_CODE_NO_READER;

        byte[] response1 = new byte[UID.myRandomIntObject.sZHWg];
        byte[] buffer = new byte[UID.myRandomIntObject.gdLJp];
        if (buffer.Length < UID.myRandomIntObject.vsxdf)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        // The command goes through the comm for this ip.
        RETURN_CODE rt0 = comm.executeCommand(buffer,ref response1, UID.myRandomBoolObject.EqXaI, UID.myRandomIntObject.QKWhn);
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        
        int offset =UID.myRandomIntObject.VVdGn;
        // offset is VVdGn unless the response is longer than pAQjw and both marker bytes match, in
        // which case it is xJHHs.
        if (response1.Length >UID.myRandomIntObject.pAQjw && response1[UID.myRandomIntObject.wdMWv] == UID.myRandomIntObject.hCUFn && response1[UID.myRandomIntObject.eaKRh] == UID.myRandomIntObject.KwPzy) offset =UID.myRandomIntObject.xJHHs;

        // On a device error, returnItem is left as the caller passed it and no callback is
        // registered.
        if ((null != response1) && (response1.Length >UID.myRandomIntObject.KVyyD) && (response1[UID.myRandomIntObject.ERLwe + offset] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            // returnItem is replaced with a new object, not updated in place. Any field the reply
            // is too short to carry stays at 0.
            returnItem = new lcdItem();
            returnItem.screenName = screenName;
            returnItem.objectName = objectName;
            if (response1.Length > UID.myRandomIntObject.mOBiK)
                returnItem.screenID = (ushort)(response1[7] << 8 | response1[8]);
            if (response1.Length > UID.myRandomIntObject.YwtsU)
                returnItem.objectID = (ushort)(response1[10] << 8 | response1[11]);
            if (response1.Length > UID.myRandomIntObject.Fcdjm)
                returnItem.topLeftX = (ushort)(response1[12] << 8 | response1[13]);
            if (response1.Length > UID.myRandomIntObject.aIqyT)
                returnItem.topLeftY = (ushort)(response1[14] << 8 | response1[15]);
            if (response1.Length > UID.myRandomIntObject.Cctlc)
                returnItem.bottomRightX = (ushort)(response1[16] << 8 | response1[17]);
            if (response1.Length > UID.myRandomIntObject.zRJsF)
                returnItem.bottomRightY = (ushort)(response1[18] << 8 | response1[19]);
            // Callbacks are registered only for these three type values. Other item kinds get no
            // entry even if a callback was passed.
            if (type ==UID.myRandomIntObject.DITmC || type ==UID.myRandomIntObject.JFZYA || type == 2)
            {
                // The key is plain concatenation, so screen "Main" and object "OK" give "MainOK".
                // lcd_removeItem removes by the same key. The registry is reached through
                // IDTechComm.currentComm(ip), not the comm argument, and a null callback is
                // registered as well.
                IDTechComm.currentComm(ip).addButtonToDict(screenName + objectName, callback);
            }
            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        return rt0;
    }

    //*********************************************************************************
    /// \brief
    /// 		Lcd_updateLabel , Used to update the label property of a button or text label.
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// string screenName = "Main screen"; 
    /// string objectName = "message"; 
    /// string label = "welcome to IDT!"; 
    /// IDTech_lcd.lcd_updateLabel(screenName, objectName,label);
    /// 
    /// IDT_Device.stopUART();
    ///\endcode      
    /// \param screenName Name of screen to update, The maximum string length of each of these strings is 64 characters;In ASCII format
    /// \param objectName Name of object to update; The maximum string length of each of these strings is 64 characters; In ASCII format
    /// \param label Will be displayed onscreen, The maximum string length of each of these strings is 64 characters; In ASCII format
    /// 
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function        
    public static RETURN_CODE lcd_updateLabel(string screenName, string objectName, string label, string ip)//v1.04.0055
    {
        // A null or empty ip falls back to the device's current ip.
        if (ip == null || ip.Length == Convert.ToInt32(0)) ip = IDT_Device._ip;
        IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
        // NO_READER is returned before the label is checked.
        if (null == comm) return RETURN_CODE.RETURN_CODE_NO_READER;
        // The call is forwarded to the instance for the resolved ip.
        return classDict(ip).lcd_updateLabel(screenName, objectName, label, ip, comm);
    }

    /// <summary>
    /// This is the instance side of lcd_updateLabel. It returns a status only.
    /// </summary>
    private RETURN_CODE lcd_updateLabel(string screenName, string objectName, string label, string ip, IDTechComm comm)//v1.04.0055
    {
        // A null label, or one of length xcCzH, is rejected with RCC_PARAM before anything is
        // allocated or sent.
        if (null == label || label.Length ==UID.myRandomIntObject.xcCzH)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;


        byte[] response1 = new byte[UID.myRandomIntObject.PHeRZ];
        byte[] buffer = new byte[UID.myRandomIntObject.FjeWG];
        if (buffer.Length < UID.myRandomIntObject.WbeDD)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        // The command goes through the comm for this ip.
        RETURN_CODE rt0 = comm.executeCommand(buffer,ref response1, UID.myRandomBoolObject.JcUND, UID.myRandomIntObject.TclXS);
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        
        int offset =UID.myRandomIntObject.CmtCp;
        // offset is CmtCp unless the response is longer than bQvcT and both marker bytes match, in
        // which case it is VWlns.
        if (response1.Length >UID.myRandomIntObject.bQvcT && response1[UID.myRandomIntObject.cyfmV] == UID.myRandomIntObject.lxzDf && response1[UID.myRandomIntObject.LwHff] == UID.myRandomIntObject.TODPv) offset =UID.myRandomIntObject.VWlns;

        // A status byte above zero at jkvKm + offset is a device error.
        if ((null != response1) && (response1.Length >UID.myRandomIntObject.JjQlS) && (response1[UID.myRandomIntObject.jkvKm + offset] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        return rt0;
    }
     
    //*********************************************************************************
    /// \brief
    /// 		Lcd_updateColor , Used to update the Color property of a button or text label
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// string screenName = "Main screen"; 
    /// string objectName = "message"; 
    /// byte[] color = {0xFF,0xFF,0x00};
    /// IDTech_lcd.lcd_updateColor(screenName, objectName,color);
    /// 
    /// IDT_Device.stopUART();
    ///\endcode      
    /// \param screenName Name of screen to update, The maximum string length of each of these strings is 64 characters; In ASCII format ;In ASCII format
    /// \param objectName Name of object to update; The maximum string length of each of these strings is 64 characters; In ASCII format
    /// \param color Text label new color; usually this value is a 3 byte array, ex {0xFF,0xFF,0x00};
    /// 
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function     
    public static RETURN_CODE lcd_updateColor(string screenName, string objectName,byte[] color, string ip)//v1.04.0055
    {
        // A null or empty ip falls back to IDT_Device._ip.
        if (ip == null || ip.Length == Convert.ToInt32(0)) ip = IDT_Device._ip;
        IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
        // NO_READER is returned before the color is checked.
        if (null == comm) return RETURN_CODE.RETURN_CODE_NO_READER;
        // The call is forwarded to the instance for the resolved ip.
        return classDict(ip).lcd_updateColor(screenName, objectName, color, ip, comm);
    }

    /// <summary>
    /// This is the instance side of lcd_updateColor. It returns a status only.
    /// </summary>
    private RETURN_CODE lcd_updateColor(string screenName, string objectName, byte[] color, string ip, IDTechComm comm)//v1.04.0055
    {
        // color must be non-null and exactly abAAi bytes long. Any other length is RCC_PARAM.
        if (null == color || color.Length !=UID.myRandomIntObject.abAAi)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;

        byte[] response1 = new byte[UID.myRandomIntObject.tThDK];
        byte[] buffer = new byte[UID.myRandomIntObject.clGNg];
        if (buffer.Length < UID.myRandomIntObject.MywcQ)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        // The command goes through the comm for this ip.
        RETURN_CODE rt0 = comm.executeCommand(buffer,ref response1, UID.myRandomBoolObject.CaLcA, UID.myRandomIntObject.doomQ);
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        
        int offset =UID.myRandomIntObject.obeTv;
        // offset is obeTv unless the response is longer than qquzi and both marker bytes match, in
        // which case it is vunOP.
        if (response1.Length >UID.myRandomIntObject.qquzi && response1[UID.myRandomIntObject.OYaIE] == UID.myRandomIntObject.rvCMH && response1[UID.myRandomIntObject.KKqYE] == UID.myRandomIntObject.HNPpK) offset =UID.myRandomIntObject.vunOP;

        // A status byte above zero at fJYXO + offset is a device error.
        if ((null != response1) && (response1.Length >UID.myRandomIntObject.wipEu) && (response1[UID.myRandomIntObject.fJYXO + offset] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        return rt0;
    } 
 
    //*********************************************************************************
    /// \brief
    /// 		Lcd_updatePosition , Used to update the position property of a button or text label
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// string screenName = "Main screen"; 
    /// string objectName = "message"; 
    /// byte alignment = 2;
    /// ushort new_xCord = 50;
    /// ushort new_yCord = 5;
    /// IDTech_lcd.lcd_updatePosition(screenName, objectName,alignment,new_xCord,new_yCord);
    /// 
    /// IDT_Device.stopUART();
    ///\endcode      
    /// \param screenName Name of screen to update, The maximum string length of each of these strings is 64 characters; In ASCII format
    /// \param objectName Name of object to update; The maximum string length of each of these strings is 64 characters; In ASCII format
    /// \param alignment 
    /// Position anchor point, which is the set of point in the screen/element that the coordinate will be relative to, and determines where it expands from:
    ///   0 - Top Left (Default)
    ///   1 - Top Right
    ///   2 - Top
    ///   3 - Bottom
    ///   4 - Left
    ///   5 - Right
    ///   6 - Bottom Left
    ///   7 - Bottom Right
    ///   8 - Center
    /// \param new_xCord X coordinate in pixels, which will be relative to the element’s anchor point; minimum value 0; max value 800;
    /// \param new_yCord Y coordinate in pixels, which will be relative to the element’s anchor point; minimum value 0; max value 480;
    ///         
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function        
    public static RETURN_CODE lcd_updatePosition(string screenName, string objectName, byte alignment,ushort new_xCord, ushort new_yCord, string ip)//v1.04.0055
    {
        // A null or empty ip falls back to the device's current ip.
        if (ip == null || ip.Length == Convert.ToInt32(0)) ip = IDT_Device._ip;
        IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
        // NO_READER is returned before validation.
        if (null == comm) return RETURN_CODE.RETURN_CODE_NO_READER;
        // The call is forwarded to the instance for the resolved ip.
        return classDict(ip).lcd_updatePosition(screenName, objectName, alignment, new_xCord, new_yCord, ip, comm);
    }

    /// <summary>
    /// This is the instance side of lcd_updatePosition. It applies the same alignment and
    /// coordinate limits as the add methods.
    /// </summary>
    private RETURN_CODE lcd_updatePosition(string screenName, string objectName, byte alignment, ushort new_xCord, ushort new_yCord, string ip, IDTechComm comm)//v1.04.0055
    {
        // Alignment is checked first, then x up to 800, then y up to 480. The first failure
        // returns RCC_PARAM.
        if (alignment <UID.myRandomIntObject.oFccX ||alignment >UID.myRandomIntObject.EStgD)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        else if (new_xCord <UID.myRandomIntObject.uzeZK ||new_xCord > 800)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        else if (new_yCord <UID.myRandomIntObject.YkfEy ||new_yCord > 480)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;

        byte[] response1 = new byte[UID.myRandomIntObject.kzSQW];
        byte[] buffer = new byte[UID.myRandomIntObject.lHllH];
        if (buffer.Length < UID.myRandomIntObject.xplFQ)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        // The command goes through the comm for this ip.
        RETURN_CODE rt0 = comm.executeCommand(buffer,ref response1, UID.myRandomBoolObject.nmRWw, UID.myRandomIntObject.PSbjR);
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        
        int offset =UID.myRandomIntObject.cVtnW;
        // offset is cVtnW unless the response is longer than tDSnu and both marker bytes match, in
        // which case it is JkTFt.
        if (response1.Length >UID.myRandomIntObject.tDSnu && response1[UID.myRandomIntObject.ELfgC] == UID.myRandomIntObject.icnJk && response1[UID.myRandomIntObject.KXKkq] == UID.myRandomIntObject.UWwXH) offset =UID.myRandomIntObject.JkTFt;

        // A status byte above zero at jqfJr + offset is a device error.
        if ((null != response1) && (response1.Length >UID.myRandomIntObject.improe) && (response1[UID.myRandomIntObject.jqfJr + offset] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        return rt0;
    }  
 
    //*********************************************************************************
    /// \brief
    /// 		Lcd_removeItem , Removes a Text, Image or Button from the specified screen
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// string screenName = "Main screen"; 
    /// string objectName = "message"; 
    /// IDTech_lcd.lcd_removeItem(screenName, objectName);
    /// 
    /// IDT_Device.stopUART();
    ///\endcode      
    /// \param screenName Name of screen to update;max length of the string 64; In ASCII format
    /// \param objectName Name of object to update; max length of the string 64; In ASCII format
    /// 
    /// 
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function            
    public static RETURN_CODE lcd_removeItem(string screenName, string objectName, string ip)//v1.04.0055
    {
        // A null or empty ip falls back to IDT_Device._ip.
        if (ip == null || ip.Length == Convert.ToInt32(0)) ip = IDT_Device._ip;
        IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
        // NO_READER is returned without touching the callback registry.
        if (null == comm) return RETURN_CODE.RETURN_CODE_NO_READER;
        // The call is forwarded to the instance for the resolved ip.
        return classDict(ip).lcd_removeItem(screenName, objectName, ip, comm);
    }

    /// <summary>
    /// Removes the item on the device and, only when that succeeds, drops its local callback
    /// entries.
    /// </summary>
    private RETURN_CODE lcd_removeItem(string screenName, string objectName, string ip, IDTechComm comm)//v1.04.0055
    {
        byte[] response1 = new byte[UID.myRandomIntObject.dbOWk];
        byte[] buffer = new byte[UID.myRandomIntObject.WPEIf];
        if (buffer.Length < UID.myRandomIntObject.VcGwG)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        // The command goes through the comm for this ip.
        RETURN_CODE rt0 = comm.executeCommand(buffer,ref response1, UID.myRandomBoolObject.Redyb, UID.myRandomIntObject.oXgeP);
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        
        int offset =UID.myRandomIntObject.dHtzq;
        // offset is dHtzq unless the response is longer than Sesqg and both marker bytes match, in
        // which case it is exsrI.
        if (response1.Length >UID.myRandomIntObject.Sesqg && response1[UID.myRandomIntObject.Scukb] == UID.myRandomIntObject.taxRb && response1[UID.myRandomIntObject.Dtffs] == UID.myRandomIntObject.NNRJH) offset =UID.myRandomIntObject.exsrI;

        // After a device error, the registry is left unchanged, so local callbacks still match
        // what the device holds.
        if ((null != response1) && (response1.Length >UID.myRandomIntObject.xnPHQ) && (response1[UID.myRandomIntObject.GbSiN + offset] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            // This uses the same screenName + objectName key that lcd_addItem registered under.
            IDTechComm.currentComm(ip).removeButtonFromDict(screenName + objectName);
            // The ten-key entry is keyed by screenName alone, so removing any object on a screen
            // clears that screen's ten-key registration.
            IDTechComm.currentComm(ip).removeTenKeyFromDict(screenName);
            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        return rt0;
    }   
  
    //*********************************************************************************
    /// \brief
    /// 		Lcd_getButtonEvent , Gets last button event; Function will block until an Button event is generated. Only useful if button feedback was enabled with lcd_getInputEvent 
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// ushort screenID = 0;
    ///    ushort objectID = 0;
    ///    string screenName = "";
    ///    string objectName = "";
    ///    bool isLongPress = false;
    /// IDTech_lcd.lcd_getButtonEvent(ref screenID, ref objectID, ref screenName, ref objectName, ref isLongPress);
    /// 
    /// IDT_Device.stopUART();
    ///\endcode      
    /// \param screenName Name of screen to update, The maximum string length of each of these strings is 64 characters; In ASCII format
    /// \param objectName Name of object to update; The maximum string length of each of these strings is 64 characters; In ASCII format
    /// \param screenID ScreenID
    /// \param objectID ObjectID
    ///    
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function       
    public static RETURN_CODE lcd_getButtonEvent(ref ushort screenID, ref ushort objectID, ref string screenName, ref string objectName, ref bool isLongPress, string ip)//v1.04.0055
    {
        // A null or empty ip falls back to the device's current ip.
        if (ip == null || ip.Length == Convert.ToInt32(0)) ip = IDT_Device._ip;
        IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
        // NO_READER is returned and none of the ref outputs are changed.
        if (null == comm) return RETURN_CODE.RETURN_CODE_NO_READER;
        // Every output is passed by ref, so the instance method can overwrite the caller's values.
        return classDict(ip).lcd_getButtonEvent(ref screenID, ref objectID, ref screenName, ref objectName, ref isLongPress, ip, comm);
    }

    /// <summary>
    /// Parses a button event reply of fixed length into the screen and object IDs, the names and
    /// the long-press flag.
    /// </summary>
    private RETURN_CODE lcd_getButtonEvent(ref ushort screenID, ref ushort objectID, ref string screenName, ref string objectName, ref bool isLongPress, string ip, IDTechComm comm)//v1.04.0055
    {
        bool isSunny =UID.myRandomBoolObject.kUOfg;
        byte[] response1 = new byte[UID.myRandomIntObject.TLKuP];
        byte[] buffer = new byte[UID.myRandomIntObject.pYqDI];
        if (buffer.Length < UID.myRandomIntObject.gUWkt)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;

        // The command goes through the comm for this ip, with isSunny as the flag argument.
        RETURN_CODE rt0 = comm.executeCommand(buffer,ref response1, isSunny,UID.myRandomIntObject.nfaic);
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;

        // This check runs before offset is computed. Any length other than IpfYk, or a wrong byte
        // at oCdNG, returns PARSE_ERROR without parsing.
        if (response1.Length !=UID.myRandomIntObject.IpfYk || response1[UID.myRandomIntObject.oCdNG] !=UID.myRandomIntObject.QFUQz)
        {
            return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
        }
        int offset =UID.myRandomIntObject.yiCln;
        // This uses the same length and marker constants as the offset check in lcd_removeItem,
        // starting from yiCln.
        if (response1.Length >UID.myRandomIntObject.Sesqg && response1[UID.myRandomIntObject.Scukb] == UID.myRandomIntObject.taxRb && response1[UID.myRandomIntObject.Dtffs] == UID.myRandomIntObject.NNRJH) offset =UID.myRandomIntObject.exsrI;

        // No null or length guard is needed here, because the exact-length check above already
        // passed.
        if (response1[UID.myRandomIntObject.qrUJD + offset] > Convert.ToInt32(0))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            // All outputs are written only when the response is longer than DXhxh. Otherwise they
            // keep the caller's values, and rt0 is returned.
            if (response1.Length > UID.myRandomIntObject.DXhxh)
            {
                // Screen ID is at bytes 7–8 and object ID at bytes 11–12, both big-endian and not
                // shifted by offset.
                screenID = (ushort)(response1[7] << 8 | response1[8]);
                objectID = (ushort)(response1[11] << 8 | response1[12]);
                // When both bytes match, no names are parsed and both come back empty.
                if (response1[16] == UID.myRandomIntObject.ZAwND && response1[17] ==UID.myRandomIntObject.jTIHg)//for led:xy 
                {
                    screenName = "";
                    objectName = "";
                }
                else
                {
                    //Screen name
                    int quadruple =UID.myRandomIntObject.KjnxT;
                    // Scans from KjnxT for the NUL that ends the screen name. With no NUL, the
                    // scan stops at the end of the response.
                    while (quadruple < response1.Length && response1[quadruple] != Convert.ToInt32(0))
                        quadruple +=UID.myRandomIntObject.jntTd;
                    // The name length is the terminator position minus suOVA, and the copy starts
                    // at 13 + offset, so those two values must agree for the copy to stay in
                    // range.
                    byte[] str_buffer = new byte[quadruple -UID.myRandomIntObject.suOVA];
                    Array.Copy(response1, 13 + offset, str_buffer,UID.myRandomIntObject.SIiqV, str_buffer.Length);
                    screenName = System.Text.Encoding.UTF8.GetString(str_buffer);
                    //objectName
                    int tripleA = quadruple = quadruple +UID.myRandomIntObject.yqAXZ;
                    while (quadruple < response1.Length && response1[quadruple] != Convert.ToInt32(0))
                        quadruple +=UID.myRandomIntObject.jntTd;
                    // Length is the distance from tripleA to the next NUL or to the end of the
                    // response.
                    byte[] str_buffer_2 = new byte[quadruple - tripleA];
                    Array.Copy(response1, tripleA, str_buffer_2,UID.myRandomIntObject.HrIrt, str_buffer_2.Length);
                    objectName = System.Text.Encoding.UTF8.GetString(str_buffer_2);
                }
                // The long-press flag is the byte psDnY from the end. It is read whether or not
                // the names were parsed.
                isLongPress = response1[response1.Length -UID.myRandomIntObject.psDnY] ==UID.myRandomIntObject.zDSix;
            }
        }
        return rt0;
    }

    //*********************************************************************************
    /// \brief
    /// 		Lcd_storeScreenInfo , Save the screen info to NEO memory.After STORESCREENINFO. the existing screens will load automatically when NEO power up  
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// IDTech_lcd.lcd_storeScreenInfo();
    /// 
    /// IDT_Device.stopUART();
    ///\endcode       
    /// \param N/A    
    /// 
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function            
    public static RETURN_CODE lcd_storeScreenInfo(string ip)//v1.04.0055
    {
        // A null or empty ip falls back to IDT_Device._ip.
        if (ip == null || ip.Length == Convert.ToInt32(0)) ip = IDT_Device._ip;
        IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
        // NO_READER is returned before any instance is created.
        if (null == comm) return RETURN_CODE.RETURN_CODE_NO_READER;
        // The call is forwarded to the instance for the resolved ip.
        return classDict(ip).lcd_storeScreenInfo(ip, comm);
    }

    private RETURN_CODE lcd_storeScreenInfo(string ip, IDTechComm comm)//v1.04.0055
    {
        byte[] response1 = new byte[UID.myRandomIntObject.aEdic];
        byte[] buffer = new byte[UID.myRandomIntObject.XiDzR];
        if (buffer.Length < UID.myRandomIntObject.JvFvP)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        // The command goes through the comm for this ip, and its reply is checked like the other
        // status-only commands.
        RETURN_CODE rt0 = comm.executeCommand(buffer,ref response1, UID.myRandomBoolObject.VXQdO, UID.myRandomIntObject.BYheF);
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        
        int offset =UID.myRandomIntObject.MFnSJ;
        // offset is MFnSJ unless the response is longer than NlVHh and both marker bytes match, in
        // which case it is Qvofs.
        if (response1.Length >UID.myRandomIntObject.NlVHh && response1[UID.myRandomIntObject.hNeaX] == UID.myRandomIntObject.UzloX && response1[UID.myRandomIntObject.dPajZ] == UID.myRandomIntObject.iDZqJ) offset =UID.myRandomIntObject.Qvofs;

        if ((null != response1) && (response1.Length >UID.myRandomIntObject.wniev) && (response1[UID.myRandomIntObject.YJacn + offset] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        return rt0;
    }

    //*********************************************************************************
    /// \brief
    /// 		Lcd_loadScreenInfo , Load the screen info in NEO memory after power up  
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// IDTech_lcd.lcd_loadScreenInfo();
    /// 
    /// IDT_Device.stopUART();
    ///\endcode       
    /// \param N/A    
    /// 
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function                
    public static RETURN_CODE lcd_loadScreenInfo(string ip)//v1.04.0055
    {
        // A null or empty ip falls back to IDT_Device._ip.
        if (ip == null || ip.Length == Convert.ToInt32(0)) ip = IDT_Device._ip;
        IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
        // NO_READER is returned before any instance is created.
        if (null == comm) return RETURN_CODE.RETURN_CODE_NO_READER;
        return classDict(ip).lcd_loadScreenInfo(ip, comm);
    }

    private RETURN_CODE lcd_loadScreenInfo(string ip, IDTechComm comm)//v1.04.0055
    {
        byte[] response1 = new byte[UID.myRandomIntObject.SlRkW];
        byte[] buffer = new byte[UID.myRandomIntObject.FHIuU];
        if (buffer.Length < UID.myRandomIntObject.lkDlh)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        // The command goes through the comm for this ip.
        RETURN_CODE rt0 = comm.executeCommand(buffer,ref response1, UID.myRandomBoolObject.BejjH, UID.myRandomIntObject.NACVK);
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        
        int offset =UID.myRandomIntObject.wvbpX;
        // offset is wvbpX unless the response is longer than wxpPK and both marker bytes match, in
        // which case it is nXNBM.
        if (response1.Length >UID.myRandomIntObject.wxpPK && response1[UID.myRandomIntObject.GweFG] == UID.myRandomIntObject.ZUuiJ && response1[UID.myRandomIntObject.JrAWd] == UID.myRandomIntObject.qXJbH) offset =UID.myRandomIntObject.nXNBM;

        if ((null != response1) && (response1.Length >UID.myRandomIntObject.rjKwf) && (response1[UID.myRandomIntObject.zuPkg + offset] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        return rt0;
    }

    //*********************************************************************************
    /// \brief
    /// 		Lcd_clearScreenInfo , Delete the screens info in NEO memory
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// IDTech_lcd.lcd_clearScreenInfo();
    /// 
    /// IDT_Device.stopUART();
    ///\endcode       
    /// \param N/A    
    /// 
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function                    
    public static RETURN_CODE lcd_clearScreenInfo(string ip)//v1.04.0055
    {
        // A null or empty ip falls back to IDT_Device._ip.
        if (ip == null || ip.Length == Convert.ToInt32(0)) ip = IDT_Device._ip;
        IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
        // NO_READER is returned before any instance is created.
        if (null == comm) return RETURN_CODE.RETURN_CODE_NO_READER;
        return classDict(ip).lcd_clearScreenInfo(ip, comm);
    }

    private RETURN_CODE lcd_clearScreenInfo(string ip, IDTechComm comm)//v1.04.0055
    {
        byte[] response1 = new byte[UID.myRandomIntObject.FDDxh];
        byte[] buffer = new byte[UID.myRandomIntObject.eSwlR];
        if (buffer.Length < UID.myRandomIntObject.vLgmx)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        // The command goes through the comm for this ip.
        RETURN_CODE rt0 = comm.executeCommand(buffer,ref response1, UID.myRandomBoolObject.Dmioj, UID.myRandomIntObject.eIRXG);
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        
        int offset =UID.myRandomIntObject.cnBEZ;
        // offset is cnBEZ unless the response is longer than BhhdL and both marker bytes match, in
        // which case it is BsHVf.
        if (response1.Length >UID.myRandomIntObject.BhhdL && response1[UID.myRandomIntObject.DCGCx] == UID.myRandomIntObject.npUZe && response1[UID.myRandomIntObject.rbMJA] == UID.myRandomIntObject.pQZXV) offset =UID.myRandomIntObject.BsHVf;

        if ((null != response1) && (response1.Length >UID.myRandomIntObject.iMOkg) && (response1[UID.myRandomIntObject.QZMJX + offset] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        return rt0;
    }
   
    //*********************************************************************************
    /// \brief
    /// 		Lcd_getAllScreens , Provides all currently defined screens.
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// byte screenNumbers;
    /// Dictionary<ushort, string> objectName;
    /// IDTech_lcd.lcd_getAllScreens(out screenNumbers,out objectName);
    /// 
    /// IDT_Device.stopUART();
    ///\endcode       
    /// \param screenNumbers Gets number of current defined screens
    /// \param returnScreens This output parameter returns the available screens
    ///    
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function           
    public static RETURN_CODE lcd_getAllScreens(ref byte screenNumbers, ref Dictionary<ushort, string> returnScreens, string ip)//v1.04.0055
    {
        // A null or empty ip falls back to the device's current ip.
        if (ip == null || ip.Length == Convert.ToInt32(0)) ip = IDT_Device._ip;
        IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
        // NO_READER is returned, and the caller's count and dictionary stay as they were.
        if (null == comm) return RETURN_CODE.RETURN_CODE_NO_READER;
        return classDict(ip).lcd_getAllScreens(ref screenNumbers, ref returnScreens, ip, comm);
    }

    /// <summary>
    /// Returns the device's screen count byte and a map from screen ID to name, built from the
    /// entries in the reply.
    /// </summary>
    private RETURN_CODE lcd_getAllScreens(ref byte screenNumbers, ref Dictionary<ushort, string>returnScreens, string ip, IDTechComm comm)//v1.04.0055
    {
        byte[] response1 = new byte[UID.myRandomIntObject.uNlyV];
        byte[] buffer = new byte[UID.myRandomIntObject.EnMZd];
        if (buffer.Length < UID.myRandomIntObject.pdmyF)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        // The command goes through the comm for this ip.
        RETURN_CODE rt0 = comm.executeCommand(buffer,ref response1, UID.myRandomBoolObject.FhpNf, UID.myRandomIntObject.ebXUy);
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        
        int offset =UID.myRandomIntObject.TpYei;
        // offset is TpYei unless the response is longer than ENxEh and both marker bytes match, in
        // which case it is OBuRY.
        if (response1.Length >UID.myRandomIntObject.ENxEh && response1[UID.myRandomIntObject.cduSV] == UID.myRandomIntObject.GzarT && response1[UID.myRandomIntObject.TmzYr] == UID.myRandomIntObject.NlRkr) offset =UID.myRandomIntObject.OBuRY;

        if ((null != response1) && (response1.Length >UID.myRandomIntObject.zwGbT) && (response1[UID.myRandomIntObject.mfURe + offset] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            // The count is the device's byte as given. It is not compared with the number of
            // entries parsed below.
            if (response1.Length > UID.myRandomIntObject.ObItI)
                screenNumbers = (byte)(response1[UID.myRandomIntObject.pLzkT]);

            // A new dictionary replaces the caller's reference, even when no entries follow. The
            // caller's old dictionary is not modified.
            returnScreens = new Dictionary<ushort, string>();
            if (response1.Length > UID.myRandomIntObject.MeeEh)
            {
                // Each entry is a 2-byte big-endian ID followed by a NUL-terminated name. For
                // example, 00 03 'M' 'a' 'i' 'n' 00 gives ID 3 mapped to "Main".
                for (int i =UID.myRandomIntObject.ZHFxi; i < response1.Length;)
                {
                    // The high byte is read before the low byte, because C# evaluates the two i++
                    // operands left to right.
                    ushort item = (ushort)(response1[i++] << 8 | response1[i++]);
                    int quadruple = i;//Screen name
                    // A name with no terminator runs to the end of the response, and the loop then
                    // ends.
                    while (i < response1.Length && response1[i] != Convert.ToInt32(0))
                        i +=UID.myRandomIntObject.XOggG;
                    byte[] str_buffer = new byte[i - quadruple];
                    Array.Copy(response1, quadruple,str_buffer,UID.myRandomIntObject.dCoth, str_buffer.Length);
                    string temp = System.Text.Encoding.UTF8.GetString(str_buffer);
                    // A repeated ID keeps the later name instead of throwing on Add.
                    if (returnScreens.ContainsKey(item))
                        returnScreens.Remove(item);
                    returnScreens.Add(item, temp);

                    // Steps ASzQj bytes past the end of the name before reading the next ID.
                    i +=UID.myRandomIntObject.ASzQj;
                }
            }
            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        return rt0;
    }  
   
    //*********************************************************************************
    /// \brief
    /// 		Lcd_getAllObjects , Provides all currently defined objects.
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// string screenName = "Main screen"; 
    /// byte objectNumbers;
    /// Dictionary<ushort, string> objectName;
    /// IDTech_lcd.lcd_getAllObjects(screenName,out objectNumbers,out objectName);
    /// 
    /// IDT_Device.stopUART();
    ///\endcode       
    /// \param screenName Name of screen to get all of the object in; The maximum string length of each of these strings is 64 characters; In ASCII format
    /// \param objectNumbers Gets number of current defined objects
    /// \param returnObjects This output parameter returns the available objects
    ///   
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function          
    public static RETURN_CODE lcd_getAllObjects(string screenName,ref byte objectNumbers, ref Dictionary<ushort, string> returnObjects, string ip)//v1.04.0055
    {
        // A null or empty ip falls back to IDT_Device._ip.
        if (ip == null || ip.Length == Convert.ToInt32(0)) ip = IDT_Device._ip;
        IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
        // NO_READER is returned with the caller's outputs untouched.
        if (null == comm) return RETURN_CODE.RETURN_CODE_NO_READER;
        // The call is forwarded to the instance for the resolved ip.
        return classDict(ip).lcd_getAllObjects(screenName, ref objectNumbers, ref returnObjects, ip, comm);
    }

    /// <summary>
    /// This works like lcd_getAllScreens but lists the objects of one screen. It returns a count
    /// byte and an ID-to-name map.
    /// </summary>
    private RETURN_CODE lcd_getAllObjects(string screenName, ref byte objectNumbers, ref Dictionary<ushort, string> returnObjects, string ip, IDTechComm comm)//v1.04.0055
    {
        byte[] response1 = new byte[UID.myRandomIntObject.AGXUd];
        byte[] buffer = new byte[UID.myRandomIntObject.aJoov];
        // A null or empty screenName is rejected with RCC_PARAM before the buffer check.
        if (screenName == null || screenName.Length == Convert.ToInt32(0))
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        else if (buffer.Length < UID.myRandomIntObject.WAqYk)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;

        RETURN_CODE rt0 = comm.executeCommand(buffer,ref response1, UID.myRandomBoolObject.fSYCe, UID.myRandomIntObject.UKIqQ);
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        
        int offset =UID.myRandomIntObject.Jugfk;
        // offset is Jugfk unless the response is longer than xImCw and both marker bytes match, in
        // which case it is GylrY.
        if (response1.Length >UID.myRandomIntObject.xImCw && response1[UID.myRandomIntObject.QndQM] == UID.myRandomIntObject.tlRyV && response1[UID.myRandomIntObject.gXPPk] == UID.myRandomIntObject.Txyfr) offset =UID.myRandomIntObject.GylrY;

        if ((null != response1) && (response1.Length >UID.myRandomIntObject.gSroM) && (response1[UID.myRandomIntObject.ElDkE + offset] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            // objectNumbers is the device's byte as given, independent of how many entries follow.
            if (response1.Length > UID.myRandomIntObject.MlNwI)
                objectNumbers = (byte)(response1[UID.myRandomIntObject.iZmBT]);

            // The caller's reference is replaced with a fresh dictionary on every successful
            // reply.
            returnObjects = new Dictionary<ushort, string>();
            if (response1.Length > UID.myRandomIntObject.jBPgJ)
            {
                for (int i =UID.myRandomIntObject.bCOkt; i < response1.Length;)
                {
                    // This is the same entry layout as lcd_getAllScreens: a big-endian ID, then a
                    // NUL-terminated name.
                    ushort item = (ushort)(response1[i++] << 8 | response1[i++]);
                    int quadruple = i;//Screen name
                    while (i < response1.Length && response1[i] != Convert.ToInt32(0))
                        i +=UID.myRandomIntObject.sNAov;
                    byte[] str_buffer = new byte[i - quadruple];
                    Array.Copy(response1, quadruple,str_buffer,UID.myRandomIntObject.wBWbw, str_buffer.Length);
                    string temp = System.Text.Encoding.UTF8.GetString(str_buffer);
                    // A repeated object ID keeps the later name.
                    if (returnObjects.ContainsKey(item))
                        returnObjects.Remove(item);
                    returnObjects.Add(item, temp);

                    i +=UID.myRandomIntObject.srbpW;
                }
            }
            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        return rt0;
    }    
   
    //*********************************************************************************
    /// \brief
    /// 		Lcd_queryScreenbyName , Determines if a screen is defined
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// string screenName = "Main screen"; 
    /// byte result;
    /// IDTech_lcd.lcd_queryScreenbyName(screenName,out result);
    /// 
    /// IDT_Device.stopUART();
    ///\endcode       
    /// \param screenName Name of screen to get all of the screen in; The maximum string length of each of these strings is 64 characters; In ASCII format
    /// \param result Result is set to 0x01 if the queried screen exists; Result is 0x00 if the queried screen does not exist
    /// 
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function        
    public static RETURN_CODE lcd_queryScreenbyName(string screenName, ref byte result, string ip)//v1.04.0055
    {
        // A null or empty ip falls back to the device's current ip.
        if (ip == null || ip.Length == Convert.ToInt32(0)) ip = IDT_Device._ip;
        IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
        // NO_READER is returned and result stays as the caller passed it.
        if (null == comm) return RETURN_CODE.RETURN_CODE_NO_READER;
        return classDict(ip).lcd_queryScreenbyName(screenName, ref result, ip, comm);
    }

    /// <summary>
    /// Queries whether a named screen exists and leaves the answer byte in result.
    /// </summary>
    private RETURN_CODE lcd_queryScreenbyName(string screenName, ref byte result, string ip, IDTechComm comm)//v1.04.0055
    {
        byte[] response1 = new byte[UID.myRandomIntObject.fPImx];
        byte[] buffer = new byte[UID.myRandomIntObject.QVQcT];
        // A null or empty screenName returns RCC_PARAM before anything is sent.
        if (screenName == null || screenName.Length == Convert.ToInt32(0))
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        else if (buffer.Length < UID.myRandomIntObject.apUQI)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;

        RETURN_CODE rt0 = comm.executeCommand(buffer,ref response1, UID.myRandomBoolObject.TdIpw, UID.myRandomIntObject.GrTQS);
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        
        int offset =UID.myRandomIntObject.ISSpT;
        // offset is ISSpT unless the response is longer than hEbNo and both marker bytes match, in
        // which case it is DQGvC.
        if (response1.Length >UID.myRandomIntObject.hEbNo && response1[UID.myRandomIntObject.RpVjZ] == UID.myRandomIntObject.ZNOih && response1[UID.myRandomIntObject.oRtJg] == UID.myRandomIntObject.KvAtO) offset =UID.myRandomIntObject.DQGvC;

        if ((null != response1) && (response1.Length >UID.myRandomIntObject.FKNTC) && (response1[UID.myRandomIntObject.KMqNd + offset] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            // result is written only when the response is longer than FSirK. Otherwise the
            // caller's value stays, with success still returned.
            if (response1.Length > UID.myRandomIntObject.FSirK)
                result = response1[UID.myRandomIntObject.dAYki];
            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        return rt0;
    } 
  
    //*********************************************************************************
    /// \brief
    /// 		Lcd_queryObjectbyName , Lists all object that have the specified screen name and object name
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// string screenName = "Main screen"; 
    /// byte objectNumbers;
    /// object returnItems;
    /// IDTech_lcd.lcd_queryObjectbyName(screenName,out result,out returnItems);
    /// 
    /// IDT_Device.stopUART();
    ///\endcode       
    /// \param screenName Name of screen to get all of the screen in; The maximum string length of each of these strings is 64 characters; In ASCII format
    /// \param objectNumbers Number of objects found
    /// \param returnItems This output parameter returns the name of the element; String of variable length in ASCII format;(on NEO will return item1; item2; item3; ...... )
    ///        
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function    
    public static RETURN_CODE lcd_queryObjectbyName(string screenName, ref byte objectNumbers, ref List<string> returnItems, string ip)//v1.04.0055
    {
        // A null or empty ip falls back to IDT_Device._ip.
        if (ip == null || ip.Length == Convert.ToInt32(0)) ip = IDT_Device._ip;
        IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
        // NO_READER is returned before any instance is created.
        if (null == comm) return RETURN_CODE.RETURN_CODE_NO_READER;
        return classDict(ip).lcd_queryObjectbyName(screenName, ref objectNumbers, ref returnItems, ip, comm);
    }

    /// <summary>
    /// Returns a count byte and the list of matching names, in the order the reply gives them. IDs
    /// are not included.
    /// </summary>
    private RETURN_CODE lcd_queryObjectbyName(string screenName, ref byte objectNumbers, ref List<string> returnItems, string ip, IDTechComm comm)//v1.04.0055
    {
        byte[] response1 = new byte[UID.myRandomIntObject.HCWDz];
        byte[] buffer = new byte[UID.myRandomIntObject.tjErN];
        // A null or empty screenName is RCC_PARAM.
        if (screenName == null || screenName.Length == Convert.ToInt32(0))
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        else if (buffer.Length < UID.myRandomIntObject.rnbsU)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;

        RETURN_CODE rt0 = comm.executeCommand(buffer,ref response1, UID.myRandomBoolObject.geOzd, UID.myRandomIntObject.BfIqw);
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        
        int offset =UID.myRandomIntObject.wyZgs;
        // offset is wyZgs unless the response is longer than tbpkY and both marker bytes match, in
        // which case it is amgjs.
        if (response1.Length >UID.myRandomIntObject.tbpkY && response1[UID.myRandomIntObject.lXgYA] == UID.myRandomIntObject.WblSv && response1[UID.myRandomIntObject.RRZDk] == UID.myRandomIntObject.buLnh) offset =UID.myRandomIntObject.amgjs;

        if ((null != response1) && (response1.Length >UID.myRandomIntObject.oHWGI) && (response1[UID.myRandomIntObject.wGOpD + offset] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            if (response1.Length > UID.myRandomIntObject.qsRxT)
                objectNumbers = (byte)(response1[UID.myRandomIntObject.bKuaP]);

            // The list is new on every successful reply. Because it is a List, duplicate names are
            // kept.
            returnItems = new List<string>();
            if (response1.Length > UID.myRandomIntObject.YjwHc)
            {
                for (int i =UID.myRandomIntObject.gYnhu; i < response1.Length;)
                {
                    int quadruple = i;//Screen name
                    // Each name runs to its NUL or to the end of the response.
                    while (i < response1.Length && response1[i] != Convert.ToInt32(0))
                        i +=UID.myRandomIntObject.yBfsR;
                    byte[] str_buffer = new byte[i - quadruple];
                    Array.Copy(response1, quadruple,str_buffer,UID.myRandomIntObject.DvPNm, str_buffer.Length);
                    string temp = System.Text.Encoding.UTF8.GetString(str_buffer);
                    returnItems.Add(temp);
                    // Steps oSOIB bytes past the end of each name before the next one.
                    i +=UID.myRandomIntObject.oSOIB;
                }
            }
            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        return rt0;
    }
   
    //*********************************************************************************
    /// \brief
    /// 		Lcd_queryScreenbyID , Determines if a screen is defined
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// ushort screenID = 1; 
    /// string screenName;
    /// byte result;
    /// IDTech_lcd.lcd_queryScreenbyID(screenID,out result,ref screenName);
    /// 
    /// IDT_Device.stopUART();
    ///\endcode       
    /// \param screenID Target screen ID
    /// \param result Result is set to 0x01 if the queried screen exists; Result is 0x00 if the queried screen does not exist
    /// \param screenName Screen name of the found screen
    ///   
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function           
    public static RETURN_CODE lcd_queryScreenbyID(ushort screenID, ref byte result, ref string screenName, string ip)//v1.04.0055
    {
        // A null or empty ip falls back to the device's current ip.
        if (ip == null || ip.Length == Convert.ToInt32(0)) ip = IDT_Device._ip;
        IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
        // NO_READER is returned with result and screenName unchanged.
        if (null == comm) return RETURN_CODE.RETURN_CODE_NO_READER;
        return classDict(ip).lcd_queryScreenbyID(screenID, ref result, ref screenName,ip, comm);
    }

    /// <summary>
    /// Looks up a screen by ID and returns an existence byte and the name the device reports.
    /// </summary>
    private RETURN_CODE lcd_queryScreenbyID(ushort screenID, ref byte result, ref string screenName, string ip, IDTechComm comm)//v1.04.0055
    {
        byte[] response1 = new byte[UID.myRandomIntObject.lyZPW];
        byte[] buffer = new byte[UID.myRandomIntObject.SuwlY];
        if (buffer.Length < UID.myRandomIntObject.LwlKU)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        RETURN_CODE rt0 = comm.executeCommand(buffer,ref response1, UID.myRandomBoolObject.AxYXv, UID.myRandomIntObject.RbMln);
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        
        int offset =UID.myRandomIntObject.VDpsq;
        // offset is VDpsq unless the response is longer than yNlvB and both marker bytes match, in
        // which case it is gaJLe.
        if (response1.Length >UID.myRandomIntObject.yNlvB && response1[UID.myRandomIntObject.iGptk] == UID.myRandomIntObject.mzjll && response1[UID.myRandomIntObject.iZUfS] == UID.myRandomIntObject.IRicP) offset =UID.myRandomIntObject.gaJLe;

        if ((null != response1) && (response1.Length >UID.myRandomIntObject.tmMSv) && (response1[UID.myRandomIntObject.dWyEa + offset] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            // result is written only when the response is longer than NBLXj.
            if (response1.Length > UID.myRandomIntObject.NBLXj)
                result = response1[UID.myRandomIntObject.FEtEg];
            // The name is reset before parsing, so a short reply gives an empty name rather than
            // the caller's old one. lcd_getActiveScreen behaves differently and keeps the old
            // value.
            screenName = "";
            if (response1.Length > UID.myRandomIntObject.Laqpl)
            {
                // The name is every byte from IXbgB to the end, sized as Length minus XKtUx, and
                // decoded as UTF-8.
                byte[] str_buffer = new byte[response1.Length -UID.myRandomIntObject.XKtUx];
                Array.Copy(response1,UID.myRandomIntObject.IXbgB, str_buffer,UID.myRandomIntObject.wRPvW, str_buffer.Length);
                screenName = System.Text.Encoding.UTF8.GetString(str_buffer);
            }
            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        return rt0;
    }  
 
    //*********************************************************************************
    /// \brief
    /// 		Lcd_queryObjectbyID , Lists all object that have the specified object ID
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// ushort objectID; 
    /// byte objectNumbers;
    /// object returnItems;
    /// IDTech_lcd.lcd_queryObjectbyID(objectID,out objectNumbers,out returnItems);
    /// 
    /// IDT_Device.stopUART();
    ///\endcode       
    /// \param objectID Target Object ID
    /// \param objectNumbers Number of objects found
    /// \param returnItems This output parameter returns the name of the element; String of variable length in ASCII format;(on NEO will return item1; item2; item3; ...... )
    ///         
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function    
    public static RETURN_CODE lcd_queryObjectbyID(ushort objectID, ref byte objectNumbers, ref List<string> returnItems, string ip)//v1.04.0055
    {
        // A null or empty ip falls back to IDT_Device._ip.
        if (ip == null || ip.Length == Convert.ToInt32(0)) ip = IDT_Device._ip;
        IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
        // NO_READER is returned before any instance is created.
        if (null == comm) return RETURN_CODE.RETURN_CODE_NO_READER;
        return classDict(ip).lcd_queryObjectbyID(objectID, ref objectNumbers, ref returnItems, ip, comm);
    }

    /// <summary>
    /// This is the ID-based twin of lcd_queryObjectbyName, with the same count byte and
    /// list-of-names layout.
    /// </summary>
    private RETURN_CODE lcd_queryObjectbyID(ushort objectID, ref byte objectNumbers, ref List<string> returnItems, string ip, IDTechComm comm)//v1.04.0055
    {
        byte[] response1 = new byte[UID.myRandomIntObject.zHLuA];
        byte[] buffer = new byte[UID.myRandomIntObject.CSIuX];
        if (buffer.Length < UID.myRandomIntObject.UDRlc)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        RETURN_CODE rt0 = comm.executeCommand(buffer,ref response1, UID.myRandomBoolObject.mNZFn, UID.myRandomIntObject.fWKXH);
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        
        int offset =UID.myRandomIntObject.oscun;
        // offset is oscun unless the response is longer than iBRZL and both marker bytes match, in
        // which case it is ptfGA.
        if (response1.Length >UID.myRandomIntObject.iBRZL && response1[UID.myRandomIntObject.uQHgv] == UID.myRandomIntObject.fbJTu && response1[UID.myRandomIntObject.ttOGy] == UID.myRandomIntObject.qLCXB) offset =UID.myRandomIntObject.ptfGA;

        if ((null != response1) && (response1.Length >UID.myRandomIntObject.tFByw) && (response1[UID.myRandomIntObject.OjWei + offset] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            if (response1.Length > UID.myRandomIntObject.Bmsbi)
                objectNumbers = (byte)(response1[UID.myRandomIntObject.bhTVb]);

            // A new list on every successful reply, in reply order, with duplicates kept.
            returnItems = new List<string>();
            if (response1.Length > UID.myRandomIntObject.KBGFY)
            {
                for (int i =UID.myRandomIntObject.kljQO; i < response1.Length;)
                {
                    int quadruple = i;//Screen name
                    while (i < response1.Length && response1[i] != Convert.ToInt32(0))
                        i +=UID.myRandomIntObject.cMPBT;
                    byte[] str_buffer = new byte[i - quadruple];
                    Array.Copy(response1, quadruple,str_buffer,UID.myRandomIntObject.xvUHK, str_buffer.Length);
                    string temp = System.Text.Encoding.UTF8.GetString(str_buffer);
                    returnItems.Add(temp);
                    // Steps veDRN bytes past each name's end.
                    i +=UID.myRandomIntObject.veDRN;
                }
            }
            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        return rt0;
    }

    //*********************************************************************************
    /// \brief
    /// 		Lcd_setBacklight , Sets the backlight to the provided value
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// byte value = 30;
    /// IDTech_lcd.lcd_setBacklight(value);
    /// 
    /// IDT_Device.stopUART();
    ///\endcode       
    /// \param backlightVal Sets backlight of the reader’s display to the value specified from 1 to 100;
    /// 
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD Function
    // Backlight
    public static RETURN_CODE lcd_setBacklight(byte backlightVal, string ip)//v1.04.0055
    {
        // A null or empty ip falls back to the device's current ip.
        if (ip == null || ip.Length == Convert.ToInt32(0)) ip = IDT_Device._ip;
        IDTechComm comm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
        // NO_READER is returned before the value is checked.
        if (null == comm) return RETURN_CODE.RETURN_CODE_NO_READER;
        return classDict(ip).lcd_setBacklight(backlightVal, ip, comm);
    }

    /// <summary>
    /// This is the instance side of lcd_setBacklight. The value is checked and adjusted before
    /// sending.
    /// </summary>
    private RETURN_CODE lcd_setBacklight(byte backlightVal, string ip, IDTechComm comm)//v1.04.0055
    {
        byte[] response1 = new byte[UID.myRandomIntObject.UXsxX];
        byte[] buffer = new byte[UID.myRandomIntObject.agUFF];
        // Values above iOdLe are rejected. Values below biMYO are raised to JaLOr instead of being
        // rejected.
        if (backlightVal >UID.myRandomIntObject.iOdLe)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        else if (backlightVal <UID.myRandomIntObject.biMYO)
            backlightVal = (byte)UID.myRandomIntObject.JaLOr;

        if (buffer.Length < UID.myRandomIntObject.NPVcJ)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        // The command goes through the comm for this ip.
        RETURN_CODE rt0 = comm.executeCommand(buffer,ref response1, UID.myRandomBoolObject.jRCpP, UID.myRandomIntObject.KleBs);
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;

        int offset =UID.myRandomIntObject.FagPV;
        // offset is FagPV unless the response is longer than hdMxb and both marker bytes match, in
        // which case it is eHXZi.
        if (response1.Length >UID.myRandomIntObject.hdMxb && response1[UID.myRandomIntObject.NKbQE] == UID.myRandomIntObject.hxDJQ && response1[UID.myRandomIntObject.YvJjn] == UID.myRandomIntObject.LQNoV) offset =UID.myRandomIntObject.eHXZi;

        if ((null != response1) && (response1.Length >UID.myRandomIntObject.skSag) && (response1[UID.myRandomIntObject.rdAwj + offset] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        return rt0;
    }

    //*********************************************************************************
    /// \brief
    /// 		Lcd_displayText , Displays the text provided at the requested location and with the requested font.The text provided can be a maximum of 128 bytes.
    /// 		Note Width and YWidth are not currently used. 
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// int displayLocationXCord = 1;
    /// int displayLocationYCord = 1;
    /// int displayLocationXWidth = 50;
    /// int displayLocationYWidth = 50;
    /// int fontID = 1;
    /// int fontStyle = 2;
    /// string message = "welcome to IDT";
    /// int displayProperties = 0;
    /// byte[] button_Identifier =new byte[0];
    /// IDTech_lcd.lcd_displayText(displayLocationXCord,displayLocationYCord, displayLocationXWidth, displayLocationYWidth, fontID, fontStyle ,displayProperties, message,out button_Identifier)
    /// 
    /// IDT_Device.stopUART();
    ///\endcode    
    /// \param xCord X coordinate in pixels
    /// \param yCord Y coordinate in pixels
    /// \param xWidth Width in Pixels of Text area
    /// \param yWidth Height in Pixels of Text Area
    /// \param font Font to use
    /// \param style Style to Use.
    /// \param displayProp Button Location Attribute, Defines screen layout priority
    ///  lower number has a higher priority than higher number
    ///  One and only one of bit 0 and bit 1 should be set.  
    ///  If both are set data will only be stored to the NEO and not displayed.
    ///  For no buttons to be displayed use the command LCD_ClearDisplay.
    /// \param text Text to display
    /// \param identifier optional Byte Array containing a unique identifier returned by the device.
    ///
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function            
    public static RETURN_CODE lcd_displayText(int xCord, int yCord, int xWidth, int yWidth, int font, int style, int displayProp, string text, ref byte[] identifier)
    {
        // A null text, or one shorter than OSYhJ, returns RCC_PARAM before the numeric checks.
        if (null == text || text.Length <UID.myRandomIntObject.OSYhJ)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;

        // All seven numbers are checked against their lower bounds first. Then they are checked
        // against their upper bounds together with the text length limit EEqGn. Any value out of
        // range returns RCC_PARAM before sending.
        if (!(xCord >=UID.myRandomIntObject.PuLpS && yCord >=UID.myRandomIntObject.LjJPf && xWidth >=UID.myRandomIntObject.ZGTFk && yWidth >=UID.myRandomIntObject.vxsjW && font >=UID.myRandomIntObject.ilfGr && style >=UID.myRandomIntObject.qXcvx && displayProp >=UID.myRandomIntObject.GbJwu))
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        else if (!(xCord <=UID.myRandomIntObject.quMfp && yCord <=UID.myRandomIntObject.NNbEf && xWidth <=UID.myRandomIntObject.AEjdq && yWidth <=UID.myRandomIntObject.qtOjf && font <=UID.myRandomIntObject.CXJhy && style <=UID.myRandomIntObject.bXYtf && displayProp <=UID.myRandomIntObject.hTryc) || text.Length >UID.myRandomIntObject.EEqGn)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;

        byte[] response1 = new byte[UID.myRandomIntObject.nudri];
        byte[] buffer = new byte[UID.myRandomIntObject.CbmkH];
        if (buffer.Length < UID.myRandomIntObject.IFnpw)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        // This uses the static sendCommand, so it acts on the connection IDTechComm currently
        // holds.
        RETURN_CODE rt0 = IDTechComm.sendCommand(buffer,ref response1, UID.myRandomBoolObject.dSptO, UID.myRandomIntObject.JxcdP, "");
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        
        int offset =UID.myRandomIntObject.lkwLY;
        // offset is lkwLY unless the response is longer than uQKuk and both marker bytes match, in
        // which case it is uyOzG.
        if (response1.Length >UID.myRandomIntObject.uQKuk && response1[UID.myRandomIntObject.NJLHf] == UID.myRandomIntObject.UGjfT && response1[UID.myRandomIntObject.Ofhbf] == UID.myRandomIntObject.bmMTQ) offset =UID.myRandomIntObject.uyOzG;

        if ((null != response1) && (response1.Length >UID.myRandomIntObject.RJKkV) && (response1[UID.myRandomIntObject.TFpch + offset] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            // identifier is replaced only when the response is longer than LZIDH and the byte at
            // Rwmpl matches. Otherwise the caller's array stays, and success is still returned.
            if (response1.Length >UID.myRandomIntObject.LZIDH && response1[UID.myRandomIntObject.Rwmpl] ==UID.myRandomIntObject.RsKOi)
            {
                // This is a new four-byte array. Index 6 is fixed and the other three come from
                // constants.
                identifier = new byte[] {response1[UID.myRandomIntObject.ztvYi], response1[6], response1[UID.myRandomIntObject.wTRQJ], response1[UID.myRandomIntObject.XQATV]};
            }
        }
        return rt0;
    }

    //*********************************************************************************
    /// \brief
    /// 		Lcd_displayButton , Displays a button at the specified location with the specified text. The text can by a maximum of 128 bytes.
    /// 		
    ///\code
    /// ushort displayLocationXCord = 1;
    /// ushort displayLocationYCord = 1;
    /// ushort displayLocationXWidth = 50;
    /// ushort displayLocationYWidth = 50;
    /// byte fontID = 1;
    /// byte fontStyle = 2;
    /// string message = "welcome to IDT";
    /// byte displayProperties = 0;
    /// byte[] button_Identifier =new byte[0];
    /// IDTech_lcd.lcd_displayButton(displayLocationXCord,displayLocationYCord, displayLocationXWidth, displayLocationYWidth, fontID, fontStyle ,displayProperties, message,out button_Identifier)
    ///\endcode    
    /// \param xCord X coordinate in pixels
    /// \param yCord Y coordinate in pixels
    /// \param xWidth Width in Pixels of Text area
    /// \param yWidth Height in Pixels of Text Area
    /// \param font Font to use
    /// \param style Style to Use.
    /// \param displayProp Button Location Attribute, Defines screen layout priority
    ///  lower number has a higher priority than higher number
    ///  One and only one of bit 0 and bit 1 should be set.  
    ///  If both are set data will only be stored to the NEO and not displayed.
    ///  For no buttons to be displayed use the command LCD_ClearDisplay.
    /// \param text Text to display
    /// \param identifier optional Byte Array containing a unique identifier returned by the device.
    /// \param foreRGB If not null will clear display, set fore/back color, then display button
    /// \param backRGB If not null will clear display, set fore/back color, then display button
    ///
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function            
    public static RETURN_CODE lcd_displayButton(int xCord, int yCord, int xWidth, int yWidth, int font, int style, int displayProp, string text, ref byte[] identifier, byte[] foreRGB, byte[] backRGB)
    {
        if (null == foreRGB || foreRGB.Length !=UID.myRandomIntObject.zfAgq)
            foreRGB = null;

        if (null == backRGB || backRGB.Length !=UID.myRandomIntObject.iySBD)
            foreRGB = null;

        if (null == foreRGB || null == backRGB)
            foreRGB = null;

        if (null != foreRGB || null != backRGB)
            backRGB = null;

        // text is checked after the color arguments are handled. Null text, or text shorter than
        // ihdHd, is RCC_PARAM.
        if (null == text || text.Length <UID.myRandomIntObject.ihdHd)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;

        // Lower bounds are checked first, then upper bounds together with the text length limit
        // nCFZw. Any violation returns RCC_PARAM before sending.
        if (!(xCord >=UID.myRandomIntObject.TDefH && yCord >=UID.myRandomIntObject.tjIes && xWidth >=UID.myRandomIntObject.odyEl && yWidth >=UID.myRandomIntObject.OeaUN && font >=UID.myRandomIntObject.AVTwY && style >=UID.myRandomIntObject.Xrfrr && displayProp >=UID.myRandomIntObject.zCCEo))
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        else if (!(xCord <=UID.myRandomIntObject.AyvAN && yCord <=UID.myRandomIntObject.LKXOx && xWidth <=UID.myRandomIntObject.cPlDi && yWidth <=UID.myRandomIntObject.ItFit && font <=UID.myRandomIntObject.unPDz && style <=UID.myRandomIntObject.rDoiI && displayProp <=UID.myRandomIntObject.HrZrN) || text.Length >UID.myRandomIntObject.nCFZw)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;

        byte[] response1 = new byte[UID.myRandomIntObject.yWyaf];
        byte[] buffer = new byte[UID.myRandomIntObject.FVyZw];
        if (buffer.Length < UID.myRandomIntObject.Girfr)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        // This uses the static sendCommand, so it acts on the connection IDTechComm currently
        // holds.
        RETURN_CODE rt0 = IDTechComm.sendCommand(buffer,ref response1, UID.myRandomBoolObject.Uaelc, UID.myRandomIntObject.mqoTy, "");
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        
        int offset =UID.myRandomIntObject.lNUHb;
        // offset is lNUHb unless the response is longer than VZisx and both marker bytes match, in
        // which case it is woHHk.
        if (response1.Length >UID.myRandomIntObject.VZisx && response1[UID.myRandomIntObject.xRLhF] == UID.myRandomIntObject.wbbqn && response1[UID.myRandomIntObject.XlytU] == UID.myRandomIntObject.DbLmJ) offset =UID.myRandomIntObject.woHHk;

        if ((null != response1) && (response1.Length >UID.myRandomIntObject.mQNPh) && (response1[UID.myRandomIntObject.SssXA + offset] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            // identifier is replaced only when the response is longer than Ajsnu and the byte at
            // PzqFc matches. Otherwise the caller's array is kept.
            if (response1.Length >UID.myRandomIntObject.Ajsnu && response1[UID.myRandomIntObject.PzqFc] ==UID.myRandomIntObject.AbfgH)
            {
                // A new four-byte array replaces the caller's reference. Index 6 is fixed and the
                // other three come from constants.
                identifier = new byte[] {response1[UID.myRandomIntObject.WDZoo], response1[6], response1[UID.myRandomIntObject.EXubF], response1[UID.myRandomIntObject.JqJNM]};
            }
        }
        return rt0;
    }

    //*********************************************************************************
    /// \brief
    /// 		Lcd_setForeBackColor , set the NEO back ground and fore ground color
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// byte[] foregroundColor={0xFF,0xFF,0xFF};
    /// byte[] backgroundColor={0x00,0x00,0x00};
    /// IDTech_lcd.lcd_setForeBackColor(foregroundColor,backgroundColor);
    /// 
    /// IDT_Device.stopUART();
    ///\endcode    
    /// \param foreRGB foreground color,a three byte byte array
    /// \param backRGB background color,a three byte byte array
    /// 
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function        
    public static RETURN_CODE lcd_setForeBackColor(byte[] foreRGB, byte[] backRGB)
    {
        byte[] response1 = new byte[UID.myRandomIntObject.GOITR];
        byte[] buffer = new byte[UID.myRandomIntObject.VREwy];
        if (buffer.Length < UID.myRandomIntObject.JtUCB)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        // This uses the static sendCommand, so it acts on the connection IDTechComm currently
        // holds.
        RETURN_CODE rt0 = IDTechComm.sendCommand(buffer,ref response1, UID.myRandomBoolObject.xPQNf, UID.myRandomIntObject.nmGzo, "");
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        
        int offset =UID.myRandomIntObject.fUvWB;
        // offset is fUvWB unless the response is longer than txnev and both marker bytes match, in
        // which case it is fotja.
        if (response1.Length >UID.myRandomIntObject.txnev && response1[UID.myRandomIntObject.doLDx] == UID.myRandomIntObject.csRNy && response1[UID.myRandomIntObject.ajYDx] == UID.myRandomIntObject.eltPE) offset =UID.myRandomIntObject.fotja;

        if ((null != response1) && (response1.Length >UID.myRandomIntObject.MgRYN) && (response1[UID.myRandomIntObject.iawmF + offset] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            // The display is cleared only after the color command succeeds. rt1 is not checked, so
            // a failed clear still returns DO_SUCCESS.
            RETURN_CODE rt1 = lcd_clearDisplay();
        }
        return rt0;
    }

    //*********************************************************************************
    /// \brief
    /// 		Lcd_resetInitialState , set the NEO reset back to default IDG status
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// IDTech_lcd.lcd_resetInitialState();
    /// 
    /// IDT_Device.stopUART();
    ///\endcode    
    /// \param N/A    
    /// 
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function           
    public static RETURN_CODE lcd_resetInitialState()
    {
        byte[] response1 = new byte[UID.myRandomIntObject.rtcsg];
        byte[] buffer = new byte[UID.myRandomIntObject.UQzjY];
        if (buffer.Length < UID.myRandomIntObject.AZAAM)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        // This uses the static sendCommand, so it acts on the connection IDTechComm currently
        // holds.
        RETURN_CODE rt0 = IDTechComm.sendCommand(buffer,ref response1, UID.myRandomBoolObject.hxxEm, UID.myRandomIntObject.wSEkY, "");
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        
        int offset =UID.myRandomIntObject.Obqdk;
        // offset is Obqdk unless the response is longer than ATxgz and both marker bytes match, in
        // which case it is xVEGe.
        if (response1.Length >UID.myRandomIntObject.ATxgz && response1[UID.myRandomIntObject.OjmdR] == UID.myRandomIntObject.DWwjK && response1[UID.myRandomIntObject.XwUlp] == UID.myRandomIntObject.iMeyV) offset =UID.myRandomIntObject.xVEGe;

        if ((null != response1) && (response1.Length >UID.myRandomIntObject.mgflw) && (response1[UID.myRandomIntObject.jbQPK + offset] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        return rt0;
    } 
 
    //*********************************************************************************
    /// \brief
    /// 		Lcd_clearAllLines , Clears all display lines.
    /// 		
    ///\code
    /// ProfileConfigure pc=new ProfileConfigure();
    /// pc.Devicename=IDT_Device.IDT_Device_Neo;
    /// pc.ConnType=IDT_Device.UART;
    /// pc.port="COM3";
    /// string version;
    /// RETURN_CODE rt = IDT_Device.startUART(pc);
    /// 
    /// IDTech_lcd.lcd_clearAllLines();
    /// 
    /// IDT_Device.stopUART();
    ///\endcode    
    /// \param N/A    
    /// 
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function 
    // Message 
    public static RETURN_CODE lcd_clearAllLines()
    {
        byte[] response1 = new byte[UID.myRandomIntObject.pTzIL];
        byte[] buffer = new byte[UID.myRandomIntObject.gQVNj];
        // buffer is replaced by the bytes of a fixed command string, so the size allocated on the
        // line above has no effect.
        buffer = IDTechSDK.Common.getByteArray(UID.myRandomStringObject.BmaKx);
        if (buffer.Length < UID.myRandomIntObject.tUvCu)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        // sendCommand is called here without the numeric argument the other commands pass. The
        // same holds for every line-message command below.
        RETURN_CODE rt0 = IDTechComm.sendCommand(buffer,ref response1, UID.myRandomBoolObject.GskuY, "");
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        // The ternary turns one byte comparison into 1 or 0 and compares it with UmGLl, so this is
        // a yes-or-no test on a single response byte.
        if ((response1[UID.myRandomIntObject.ZInBx] ==UID.myRandomIntObject.xxVzE ? 1 : 0) ==UID.myRandomIntObject.UmGLl)
        {
            // The device code is used only when the response has one of two expected lengths and
            // the byte at TuCcv matches. Any other shape is EXECUTEFAIL.
            if ((response1.Length ==UID.myRandomIntObject.uNggG || response1.Length ==UID.myRandomIntObject.WPGqJ) && (response1[UID.myRandomIntObject.TuCcv] ==UID.myRandomIntObject.VeOPu))
                return (RETURN_CODE)((response1[UID.myRandomIntObject.yCTRz] << UID.myRandomIntObject.hDhkF) + response1[UID.myRandomIntObject.qiBvn]);
            else
                return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        }
        else
            return rt0;
    } 

    //*********************************************************************************
    /// \brief
    /// 		Lcd_savePrompt , Saves a System message to the NEO’s memory.
    /// 		
    ///\code
    /// int saveLocation = 1;
    /// string message = "welcome to IDT!"
    /// IDTech_lcd.lcd_savePrompt(storeNumber,message);
    ///\endcode    
    /// \param promptNumber This is the msg to store into
    /// \param prompt This is the text to store
    /// 
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function 
    // Message    
    public static RETURN_CODE lcd_savePrompt(int promptNumber, string prompt)
    {
        byte[] response1 = new byte[UID.myRandomIntObject.PKyjg];
        byte[] buffer = new byte[UID.myRandomIntObject.dDUhT];
        // A prompt slot outside LlATp to wlLyV is rejected before any bytes are built.
        if ((promptNumber <UID.myRandomIntObject.LlATp) || (promptNumber >UID.myRandomIntObject.wlLyV))
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        // A null prompt, an empty one (length bYDmE), or one longer than dATKw is RCC_PARAM.
        if (null == prompt || prompt.Length ==UID.myRandomIntObject.bYDmE || prompt.Length >UID.myRandomIntObject.dATKw)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;

        // The command string is the aSSaW prefix, then promptNumber as plain decimal digits, then
        // the prompt as hex text. 7 adds "7" and 12 adds "12", so the length of that field varies
        // with the number.
        buffer = IDTechSDK.Common.getByteArray(UID.myRandomStringObject.aSSaW + promptNumber.ToString() + IDTechSDK.Common.stringToHexString(prompt));

        if (buffer.Length < UID.myRandomIntObject.cJauQ)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        // This uses the static sendCommand, so it acts on the connection IDTechComm currently
        // holds.
        RETURN_CODE rt0 = IDTechComm.sendCommand(buffer,ref response1, UID.myRandomBoolObject.dhpXb, "");
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;

        // This has the same response handling as lcd_clearAllLines. One marker byte decides
        // whether a device code is read back.
        if ((response1[UID.myRandomIntObject.AUBaN] ==UID.myRandomIntObject.QctJH ? 1 : 0) ==UID.myRandomIntObject.tONFb)
        {
            // The code is built as high byte shifted by PmmSF plus low byte, and only for the two
            // accepted response lengths.
            if ((response1.Length ==UID.myRandomIntObject.siZto || response1.Length ==UID.myRandomIntObject.UWgBU) && (response1[UID.myRandomIntObject.ARFkM] ==UID.myRandomIntObject.Gxess))
                return (RETURN_CODE)((response1[UID.myRandomIntObject.IjeXr] << UID.myRandomIntObject.PmmSF) + response1[UID.myRandomIntObject.cMSux]);
            else
                return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        }
        else
            return rt0;
    }

    //*********************************************************************************
    /// \brief
    /// 		Lcd_displayPrompt ,  Displays a specified prompt (message) on the display.
    /// 		
    ///\code
    /// int number = 1;
    /// int lineNumber = 1;
    /// IDTech_lcd.lcd_displayPrompt(number,lineNumber);
    ///\endcode    
    /// \param promptNumber Message number of prompt to be displayed
    /// \param lineNumber Line number of where to display the message
    /// 
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function     
    // Message
    public static RETURN_CODE lcd_displayPrompt(int promptNumber, int lineNumber)
    {
        byte[] response1 = new byte[UID.myRandomIntObject.kKKEG];
        byte[] buffer = new byte[UID.myRandomIntObject.TMoLW];
        // lineNumber is checked in the caller's numbering, then shifted down by EtWrL before it is
        // sent.
        if ((lineNumber <UID.myRandomIntObject.nVTAT) || (lineNumber >UID.myRandomIntObject.InfoK))
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        else
            lineNumber -=UID.myRandomIntObject.EtWrL;
        // promptNumber is checked as given and sent without any shift.
        if ((promptNumber <UID.myRandomIntObject.snTQq) || (promptNumber >UID.myRandomIntObject.bRjCA))
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;

        // Line and prompt numbers go in as decimal text, separated by the Maysf string after the
        // PbDDu prefix.
        buffer = IDTechSDK.Common.getByteArray(UID.myRandomStringObject.PbDDu + lineNumber.ToString() + UID.myRandomStringObject.Maysf + promptNumber.ToString());

        if (buffer.Length < UID.myRandomIntObject.gabjV)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        // This uses the static sendCommand, so it acts on the connection IDTechComm currently
        // holds.
        RETURN_CODE rt0 = IDTechComm.sendCommand(buffer,ref response1, UID.myRandomBoolObject.QlDSY, "");
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;

        if ((response1[UID.myRandomIntObject.ptTiH] ==UID.myRandomIntObject.YlYt ? 1 : 0) ==UID.myRandomIntObject.WmsI)
        {
            // The code is high byte shifted by SrPNI plus low byte, used only for the two accepted
            // lengths.
            if ((response1.Length ==UID.myRandomIntObject.LUYwG || response1.Length ==UID.myRandomIntObject.uzUhH) && (response1[UID.myRandomIntObject.MNgQC] ==UID.myRandomIntObject.nWlJw))
                return (RETURN_CODE)((response1[UID.myRandomIntObject.KFErb] << UID.myRandomIntObject.SrPNI) + response1[UID.myRandomIntObject.JrskF]);
            else
                return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        }
        else
            return rt0;
    }
  
    //*********************************************************************************
    /// \brief
    /// 		Lcd_displayMessage ,  Displays a specified message on the display.
    /// 		
    ///\code
    /// int lineNumber = 2;
    /// string message = "welcome to IDT!";
    /// IDTech_lcd.lcd_displayMessage(lineNumber,message);
    ///\endcode    
    /// \param lineNumber Line number of where to display the message
    /// \param message Message to be displayed
    /// 
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function 
    // Message
    public static RETURN_CODE lcd_displayMessage(int lineNumber, string message)
    {
        byte[] response1 = new byte[UID.myRandomIntObject.kKOaQ];
        byte[] buffer = new byte[UID.myRandomIntObject.cBcdb];
        // lineNumber is checked in the caller's numbering, then shifted down by Hszjo.
        if ((lineNumber <UID.myRandomIntObject.HPkDx) || (lineNumber >UID.myRandomIntObject.tNixm))
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        else
            lineNumber -=UID.myRandomIntObject.Hszjo;
        // A null message, an empty one (length Yngls), or one longer than bduZw is RCC_PARAM.
        if (null == message || message.Length ==UID.myRandomIntObject.Yngls || message.Length >UID.myRandomIntObject.bduZw)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;

        // The command is the NULdA prefix, then the shifted line number in decimal, then the
        // message as hex text.
        buffer = IDTechSDK.Common.getByteArray(UID.myRandomStringObject.NULdA + lineNumber.ToString() + IDTechSDK.Common.stringToHexString(message));

        if (buffer.Length < UID.myRandomIntObject.pIroK)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        // This uses the static sendCommand, so it acts on the connection IDTechComm currently
        // holds.
        RETURN_CODE rt0 = IDTechComm.sendCommand(buffer,ref response1, UID.myRandomBoolObject.ATavS, "");
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;

        if ((response1[UID.myRandomIntObject.qMBia] ==UID.myRandomIntObject.PcVru ? 1 : 0) ==UID.myRandomIntObject.nhrQN)
        {
            // The code is high byte shifted by noksB plus low byte, used only for the two accepted
            // lengths.
            if ((response1.Length ==UID.myRandomIntObject.kyiCb || response1.Length ==UID.myRandomIntObject.QvseX) && (response1[UID.myRandomIntObject.SVuUE] ==UID.myRandomIntObject.mITDP))
                return (RETURN_CODE)((response1[UID.myRandomIntObject.BIKtZ] << UID.myRandomIntObject.noksB) + response1[UID.myRandomIntObject.fgSpj]);
            else
                return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        }
        else
            return rt0;
    }

    //*********************************************************************************
    /// \brief
    /// 		Lcd_enableBacklight ,  Disables or enables the backlight.
    /// 		
    ///\code
    /// bool enable = true;
    /// IDTech_lcd.lcd_enableBacklight(enable);
    ///\endcode    
    /// \param enable if Backlight needs to be on set this value to TRUE, FALSE if the backlight doesn’t  
    ///        
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function    
    // Backlight
    public static RETURN_CODE lcd_enableBacklight(bool enable)
    {
        byte[] response1 = new byte[UID.myRandomIntObject.gFIVU];
        byte[] buffer = new byte[UID.myRandomIntObject.FIJsM];

        // enable only selects which of two fixed suffixes follows the JVLtA prefix.
        string backlightCmd= (enable ? UID.myRandomStringObject.EjikL : UID.myRandomStringObject.iwCDN);
        buffer = IDTechSDK.Common.getByteArray(UID.myRandomStringObject.JVLtA + backlightCmd);
        if (buffer.Length < UID.myRandomIntObject.ZlBTA)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;

        // This uses the static sendCommand, so it acts on the connection IDTechComm currently
        // holds.
        RETURN_CODE rt0 = IDTechComm.sendCommand(buffer,ref response1, UID.myRandomBoolObject.RIDsr, "");
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;

        if ((response1[UID.myRandomIntObject.Srmfd] ==UID.myRandomIntObject.bCbZy ? 1 : 0) ==UID.myRandomIntObject.vSdrJ)
        {
            // The code is high byte shifted by ceDfj plus low byte, used only for the two accepted
            // lengths.
            if ((response1.Length ==UID.myRandomIntObject.cfiWH || response1.Length ==UID.myRandomIntObject.Rvwgu) && (response1[UID.myRandomIntObject.LlJQi] ==UID.myRandomIntObject.Nwrgw))
                return (RETURN_CODE)((response1[UID.myRandomIntObject.VGUAx] << UID.myRandomIntObject.ceDfj) + response1[UID.myRandomIntObject.eFoiB]);
            else
                return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        }
        else
            return rt0;
    }

    //*********************************************************************************
    /// \brief
    /// 		Lcd_getBacklightStatus ,  Returns the status of the reader’s backlight.
    /// 		
    ///\code
    /// bool enable;
    /// IDTech_lcd.lcd_getBacklightStatus(out enable);
    ///\endcode    
    /// \param enable returns if backlight is enabled(TRUE if on and FALSE if off)
    ///          
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function    
    // Backlight    
    public static RETURN_CODE lcd_getBacklightStatus(ref bool enabled)
    {
        byte[] response1 = new byte[UID.myRandomIntObject.QQCJV];
        byte[] buffer = new byte[UID.myRandomIntObject.Repdc];
        // buffer is replaced by a fixed command string, so the size allocated above has no effect.
        buffer = IDTechSDK.Common.getByteArray(UID.myRandomStringObject.MoiNU);
        if (buffer.Length < UID.myRandomIntObject.GyXXg)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        RETURN_CODE rt0 = IDTechComm.sendCommand(buffer,ref response1, UID.myRandomBoolObject.uEEHZ, "");
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;

        if ((response1[UID.myRandomIntObject.MVcrd] ==UID.myRandomIntObject.AWdSF ? 1 : 0) ==UID.myRandomIntObject.OPfAg)
        {
            // On the device-error path, the code is high byte shifted by xAlQy plus low byte, and
            // enabled is not written.
            if ((response1.Length ==UID.myRandomIntObject.NiWON || response1.Length ==UID.myRandomIntObject.OVDPO) && (response1[UID.myRandomIntObject.HVtBn] ==UID.myRandomIntObject.tXMEG))
                return (RETURN_CODE)((response1[UID.myRandomIntObject.GRuIa] << UID.myRandomIntObject.xAlQy) + response1[UID.myRandomIntObject.WquFX]);
            else
                return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        }
        else
        {
            // enabled is written only on this path. It takes defNM when the byte at qgWmn matches
            // and ekeDj otherwise.
            enabled = response1[UID.myRandomIntObject.qgWmn] ==UID.myRandomIntObject.OKMCH ?UID.myRandomBoolObject.defNM :UID.myRandomBoolObject.ekeDj;
            return rt0;
        }
    }

    //*********************************************************************************
    /// \brief
    /// 		Lcd_setBackgroundImage ,  Sets the background Image of the display.
    /// 		
    ///\code
    /// string file = "welcome.jpg";
    /// bool enable = true;
    /// IDTech_lcd.lcd_setBackgroundImage(file,enable);
    ///\endcode    
    /// \param file A string member, This string input parameter is analyzed and the named file is loaded into non-volatile flash memory. 
    ///       The input file has to be valid, and a valid PNG/JPEG file of 800 x 480 pixels resolution.
    ///       The file should not exceed 2 MB including the “.jpg” or “.png” extension.
    /// \param enable parameter determines whether to display a background image or not. The image loaded with the “file” parameter will be used as the background when this parameter is “true”.
    ///              When this parameter is “false” no background is displayed (any file passed with this api will not be loaded.)
    ///               If an empty string “” is passed for “file” and the enable parameter = 1, currently loaded background on the screen will be cleared.  
    /// 
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function    
    // Slideshow & Background
    public static RETURN_CODE lcd_setBackgroundImage(string file, bool enable)
    {
        byte[] response1 = new byte[UID.myRandomIntObject.tgmkW];
        byte[] buffer = new byte[UID.myRandomIntObject.cSYeX];
        // file is checked only when enable is true. With enable false it is ignored and may be
        // null.
        if (enable)
        {
            if (file == null)
                return RETURN_CODE.RETURN_CODE_RCC_PARAM;
            // With enable true, an empty name is rejected, as is one longer than QmKMk.
            if (file.Length == Convert.ToInt32(0) ||file.Length >UID.myRandomIntObject.QmKMk)
                return RETURN_CODE.RETURN_CODE_RCC_PARAM;
            // The file name is framed by the nernf prefix and a trailing Kxmpe separator.
            response1 = IDTechSDK.Common.EncodeStringToBytes(UID.myRandomStringObject.nernf + file + UID.myRandomStringObject.Kxmpe);
        }
        else
        {
            // With enable false, a fixed oRwus string is sent and no file name appears.
            response1 = IDTechSDK.Common.EncodeStringToBytes(UID.myRandomStringObject.oRwus);
        }
        if (buffer.Length < UID.myRandomIntObject.RYMQE)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        // This uses the static sendCommand, so it acts on the connection IDTechComm currently
        // holds.
        RETURN_CODE rt0 = IDTechComm.sendCommand(buffer,ref response1, UID.myRandomBoolObject.SpWdx, UID.myRandomIntObject.NSpCq, "");
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        
        int offset =UID.myRandomIntObject.CTIck;
        // offset is CTIck unless the response is longer than LqTSm and both marker bytes match, in
        // which case it is IMIzC.
        if (response1.Length >UID.myRandomIntObject.LqTSm && response1[UID.myRandomIntObject.cfbRN] == UID.myRandomIntObject.fMrOQ && response1[UID.myRandomIntObject.tMtJA] == UID.myRandomIntObject.oDIji) offset =UID.myRandomIntObject.IMIzC;

        if ((null != response1) && (response1.Length >UID.myRandomIntObject.zllLt) && (response1[UID.myRandomIntObject.FpshT + offset] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        return rt0;
    } 
 
    //*********************************************************************************
    /// \brief
    /// 		Lcd_setDisplayImage ,  Displays a Image from the specified file. 
    /// 		
    ///\code
    /// string file = "welcome.jpg";
    /// int posX = 1;
    /// int posY = 1;
    /// int posMode = 1;
    /// bool touchEnable = false;
    /// bool clearScreen = false;
    /// IDTech_lcd.lcd_setDisplayImage( file, posX, posY, posMode,touchEnable,clearScreen);
    ///\endcode    
    /// \param file A string member, This string input parameter is analyzed and the named file is displayed on the screen at the specified absolute coordinates(in max 30 bits, 10.10 signed binary fixed point format). 
    ///      The file specified needs to be a valid JPG/PNG of resolution 800 x 480 pixels, and should not exceed 2 MB in size as well.
    ///      Flash filesystem stores the filenames with .jpg/.png extensions. An empty (“”) file is invalid, because it does not refer to any file on the filesystem.
    /// \param posX Positioning application x-coordinate
    /// \param posY Positioning application y-coordinate
    /// \param posMode Desired multi-segment (center, top, bottom, left, right etc) positioning (relative to anchor points) mode, may take any value between 0x00 till 0x09
    /// \param touchEnable if TRUE; the background image needs to interact touch input, if FALSE the background image won’t interact with the touch event
    /// \param clearScreen if TRUE, then image is drawn on a clear screen, discarding the background image.
    /// 
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function    
    // Slideshow & Background
    public static RETURN_CODE lcd_setDisplayImage(string file, int posX, int posY, int posMode, bool touchEnable, bool clearScreen)
    {
        byte[] response1 = new byte[UID.myRandomIntObject.WPrVs];
        byte[] buffer = new byte[UID.myRandomIntObject.gaCIq];
        // A null file and an empty file are both RCC_PARAM, and they are checked before the mode
        // is built.
        if (file == null)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        else if (file.Length == Convert.ToInt32(0))
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;

        // posMode is scaled by mXWsd, and each enabled flag adds its own constant on top. The
        // resulting number selects the mode text below.
        int byte_value =UID.myRandomIntObject.mXWsd * posMode;
        if (clearScreen)
            byte_value +=UID.myRandomIntObject.kWfnX;
        if (touchEnable)
            byte_value +=UID.myRandomIntObject.jkVTP;

        string temp_value = "";
        // Values below KhoTh are sent as decimal text. From KhoTh up, each of the next six values
        // maps to a fixed string, and anything beyond KhoTh + 5 leaves temp_value empty.
        if (byte_value < UID.myRandomIntObject.KhoTh)
            temp_value = Convert.ToString(byte_value);
        else
        {
            switch (byte_value - UID.myRandomIntObject.KhoTh)
            {
                case 0:
                    temp_value=UID.myRandomStringObject.vweGH;
                    break;
                case 1:
                    temp_value=UID.myRandomStringObject.Dhyrk;
                    break;
                case 2:
                    temp_value=UID.myRandomStringObject.iRqaA;
                    break;
                case 3:
                    temp_value=UID.myRandomStringObject.wmLKq;
                    break;
                case 4:
                    temp_value=UID.myRandomStringObject.eTUsP;
                    break;
                case 5:
                    temp_value=UID.myRandomStringObject.rhXgQ;
                    break;
            }
        }
        // The fields go in the order posX, posY, mode, file, each followed by the Kxmpe separator,
        // the last one included. With separator S this gives "10S20S<mode>Slogo.pngS".
        string[] temp_value_2 = {
                            Convert.ToString(posX),
                            UID.myRandomStringObject.Kxmpe,
                            Convert.ToString(posY),
                            UID.myRandomStringObject.Kxmpe,
                            temp_value,
                            UID.myRandomStringObject.Kxmpe,
                            file,
                            UID.myRandomStringObject.Kxmpe,
                            };

        // The joined text is encoded as one byte array for the send below.
        response1 = IDTechSDK.Common.EncodeStringToBytes(String.Concat(temp_value_2));
        if (buffer.Length < UID.myRandomIntObject.eUIbn)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        // This uses the static sendCommand, so it acts on the connection IDTechComm currently
        // holds.
        RETURN_CODE rt0 = IDTechComm.sendCommand(buffer,ref response1, UID.myRandomBoolObject.GNQwj, UID.myRandomIntObject.wIYKU, "");
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;

        int offset =UID.myRandomIntObject.Agyop;
        // offset is Agyop unless the response is longer than cHVCA and both marker bytes match, in
        // which case it is EDTGH.
        if (response1.Length >UID.myRandomIntObject.cHVCA && response1[UID.myRandomIntObject.eEXrt] == UID.myRandomIntObject.Xkpio && response1[UID.myRandomIntObject.CFrhw] == UID.myRandomIntObject.XqpTB) offset =UID.myRandomIntObject.EDTGH;

        if ((null != response1) && (response1.Length >UID.myRandomIntObject.oyWHn) && (response1[UID.myRandomIntObject.YAWxj + offset] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        return rt0;
    }
    
    //*********************************************************************************
    /// \brief
    /// 		Lcd_startSlideShow , Starts a slide show of the specified files, each file must be a valid PNG or JPG file with a maximum size of 2MB.
    /// 		
    ///\code
    /// string files = "7";
    /// int posX = 0;
    /// int posY = 0;
    /// int posMode = 1;
    /// bool touchEnable = false;
    /// bool recursion = false;
    /// bool touchTerminate =false;
    /// int delay = 5;
    /// int loops = 2;
    /// bool clearScreen = true;
    /// IDTech_lcd.lcd_startSlideShow(files,posX,posY,posMode,touchEnable,recursion,touchTerminate,delay,loops,clearScreen);
    ///\endcode    
    /// \param files A string’ buffer containing all the files to be displayed in terms of a string buffer. Each file name appended is terminated with an ‘\0’ character.
    ///       If the bit flags encoded into a byte value “flags” passed along says “recursion = 1”, then the contents of the string buffer denotes the directory to search through,
    ///       and display all files of supported type recursively.
    ///       Flash filesystem stores the filenames with .jpg/.png extensions If no filename extensions are passed then application iteratively searches for both “.png” and “.jpg” extensions.
    ///       An empty (“”) file is invalid, because it does not refer to any file on the filesystem.
    /// \param posX Positioning application x-coordinate
    /// \param posY Positioning application y-coordinate
    /// \param posMode Desired multi-segment (center, top, bottom, left, right etc) positioning (relative to anchor points) mode, may take any value between 0x00 till 0x09
    /// \param touchEnable if TRUE; the background image needs to interact touch input, if FALSE the background image won’t interact with the touch event
    /// \param recursion If TRUE then the images are displayed recursively.
    /// \param touchTerminate If TRUE then slide show terminates when the screen is touched, even if not all the loops have completed.
    /// \param delay This input parameter determines the speed of image transition
    /// \param loops The number of times to repeat the slideshow.
    /// \param clearScreen if TRUE, then image is drawn on a clear screen, discarding the background image.
    /// 
    /// \return returns the result with a RETURN_CODE object
    /// 	
    //*********************************************************************************
    // NET LCD function 
    // Slideshow & Background
    public static RETURN_CODE lcd_startSlideShow(string files, int posX, int posY, int posMode, bool touchEnable, bool recursion, bool touchTerminate, int delay, int loops, bool clearScreen)
    {
        byte[] response1 = new byte[UID.myRandomIntObject.rCCJA];
        byte[] buffer = new byte[UID.myRandomIntObject.siPcA];
        // A null or empty files is rejected before posMode.
        if (files == null)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        else if (files.Length == Convert.ToInt32(0))
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;
        // posMode must lie from wtYkE to Hwrhu.
        if (posMode <UID.myRandomIntObject.wtYkE || posMode >UID.myRandomIntObject.Hwrhu)
            return RETURN_CODE.RETURN_CODE_RCC_PARAM;

        // The flags start at xnoQs, and each true option adds its own constant.
        int byte_value =UID.myRandomIntObject.xnoQs;
        if (clearScreen)
            byte_value +=UID.myRandomIntObject.uYSje;
        if (touchEnable)
            byte_value +=UID.myRandomIntObject.NjqcI;
        if (recursion)
            byte_value +=UID.myRandomIntObject.ETVQI;
        if (touchTerminate)
            byte_value +=UID.myRandomIntObject.xrTpS;
        // posMode is scaled by cnKRL and added to the same byte as the flags, so the two must not
        // overlap for the device to tell them apart.
        byte_value +=UID.myRandomIntObject.cnKRL * posMode;

        // The cast keeps only the low 8 bits, so a sum of 260 would be sent as 4.
        byte[] flags = { (byte) byte_value };

        // The flag byte is sent as hex text, unlike the decimal or mapped mode field of
        // lcd_setDisplayImage.
        string posMode_str = IDTechSDK.Common.getHexStringFromBytes(flags);

        // The fields go in the order posX, posY, flags, delay, loops, files, each followed by the
        // Kxmpe separator, the last one included.
        string[] temp_byte = {
                            Convert.ToString(posX),
                            UID.myRandomStringObject.Kxmpe,
                            Convert.ToString(posY),
                            UID.myRandomStringObject.Kxmpe,
                            posMode_str,
                            UID.myRandomStringObject.Kxmpe,
                            Convert.ToString(delay),
                            UID.myRandomStringObject.Kxmpe,
                            Convert.ToString(loops),
                            UID.myRandomStringObject.Kxmpe,
                            files,
                            UID.myRandomStringObject.Kxmpe,
                            };
        response1 = IDTechSDK.Common.EncodeStringToBytes(String.Concat(temp_byte));
        if (buffer.Length < UID.myRandomIntObject.WleIE)
            return RETURN_CODE.RETURN_CODE_EXECUTEFAIL;
        // This uses the static sendCommand, so it acts on the connection IDTechComm currently
        // holds.
        RETURN_CODE rt0 = IDTechComm.sendCommand(buffer,ref response1, UID.myRandomBoolObject.xZITx, UID.myRandomIntObject.yPFLP, "");
        if (RETURN_CODE.RETURN_CODE_DO_SUCCESS < rt0)
            return rt0;
        
        int offset =UID.myRandomIntObject.vUnXU;
        // offset is vUnXU unless the response is longer than AJsiS and both marker bytes match, in
        // which case it is krkse.
        if (response1.Length >UID.myRandomIntObject.AJsiS && response1[UID.myRandomIntObject.NTazK] == UID.myRandomIntObject.WFGIE && response1[UID.myRandomIntObject.gwMQn] == UID.myRandomIntObject.pxzAz) offset =UID.myRandomIntObject.krkse;

        if ((null != response1) && (response1.Length >UID.myRandomIntObject.CEBxS) && (response1[UID.myRandomIntObject.yjxIj + offset] > Convert.ToInt32(0)))
        {
            return IDTechSDK.Common.getIDGError(response1[3], response1[4 + offset]);
        }
        else
        {
            rt0 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        return rt0;
    }
}
}

/*
 * Routes the SDK calls made through the shared IDT_Device instance (device, config, ICC, EMV,
 * contactless and MSR) to static engine objects chosen per device family. The family is worked out
 * again by engines() on every call and is never cached, so a device type switched by the callers
 * takes effect on their next call. When an engine family lacks a method, one constant return code
 * comes back instead of an exception, and the void card-removal call just does nothing. The
 * Spectrum Pro data command at the end reuses the same IDT_Device routing.
 */
namespace IDTechSDK
{
    // The instance methods that the engines call on IDT_Device.SharedController / sharedController. Each hands over to the engine
    // of the current device type (IDT_Device.getDeviceType()): the VP3300 readers to the VP3300_* engines, the NEO2 readers
    // (Profile.isNEO2) to the NEO2_* engines, the L100 (IDTECH_VENDUCR_36040, the type the L100 engines reconnect as) to the L100_*
    // engines. A type whose engines lack the method gets FUNCTION_NOT_SUPPORTED_BY_DEVICE.
    public partial class IDT_Device
    {
        /// <summary>
        /// None stands for any device type that engines() does not recognize; every dispatcher
        /// below sends it to its default branch.
        /// </summary>
        enum Engines { None, VP3300, NEO2, L100 }

        static Engines engines()
        {
            IDT_DEVICE_Types type = getDeviceType();
            // The first test that matches wins, so a type accepted by Profile.isNEO2 goes to the
            // NEO2 engines before the L100 and VP3300 comparisons are tried.
            if (Profile.isNEO2(type))
                return Engines.NEO2;
            if (type == IDT_DEVICE_Types.IDTECH_VENDUCR_36040)
                return Engines.L100;
            // Only these five VP3300 variants reach the VP3300 engines; any other variant falls
            // through to None and gets NOT_SUPPORTED everywhere.
            if (type == IDT_DEVICE_Types.IDT_DEVICE_VP3300 || type == IDT_DEVICE_Types.IDT_DEVICE_VP3300_HID || type == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB
                || type == IDT_DEVICE_Types.UNIPAY_VP3300 || type == IDT_DEVICE_Types.IDT_DEVICE_VP3300_MSII)
                return Engines.VP3300;
            return Engines.None;
        }

        /// <summary>
        /// Returned for Engines.None and for any family whose engines lack the method, so callers
        /// have to test the code, as nothing is thrown.
        /// </summary>
        const RETURN_CODE NOT_SUPPORTED = RETURN_CODE.FUNCTION_NOT_SUPPORTED_BY_DEVICE;

        public RETURN_CODE device_sendVivoCommandP2_ext(byte command, byte subCommand, byte[] data, ref byte[] response, int timeout, bool noResponse = false)
        {
            // NEO2 falls to the default branch here, so a Vivo pass-through on a NEO2 reader
            // reports NOT_SUPPORTED; response is left untouched in that case.
            switch (engines())
            {
                case Engines.VP3300: return VP3300_device.IDTech_device.device_sendVivoCommandP2_ext(command, subCommand, data, ref response, timeout, noResponse);
                case Engines.L100: return L100_device.IDTech_device.device_sendVivoCommandP2_ext(command, subCommand, data, ref response, timeout, noResponse);
                default: return NOT_SUPPORTED;
            }
        }

        public RETURN_CODE device_sendDataCommand_ext(string cmd, bool calcLRC, ref byte[] response, int timeout, bool noResponse)
        {
            switch (engines())
            {
                case Engines.VP3300: return VP3300_device.IDTech_device.device_sendDataCommand_ext(cmd, calcLRC, ref response, timeout, noResponse);
                case Engines.L100: return L100_device.IDTech_device.device_sendDataCommand_ext(cmd, calcLRC, ref response, timeout, noResponse);
                default: return NOT_SUPPORTED;
            }
        }

        public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response)
        {
            switch (engines())
            {
                case Engines.VP3300: return VP3300_device.IDTech_device.device_sendDataCommand(cmd, calcLRC, ref response);
                case Engines.L100: return L100_device.IDTech_device.device_sendDataCommand(cmd, calcLRC, ref response);
                default: return NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// This is the one dispatcher that reaches all three engine families; ip is forwarded
        /// unchanged to whichever engine is chosen.
        /// </summary>
        public RETURN_CODE config_getSerialNumber(ref string sNumber, string ip)
        {
            switch (engines())
            {
                case Engines.VP3300: return VP3300_config.IDTech_config.config_getSerialNumber(ref sNumber, ip);
                case Engines.NEO2: return NEO2_config.IDTech_config.config_getSerialNumber(ref sNumber, ip);
                case Engines.L100: return L100_config.IDTech_config.config_getSerialNumber(ref sNumber, ip);
                default: return NOT_SUPPORTED;
            }
        }

        public RETURN_CODE icc_getICCReaderStatus(ref byte status)
        {
            // ICC reader status comes only from the VP3300 engine; for any other family status
            // keeps whatever value the caller passed in.
            if (engines() == Engines.VP3300)
                return VP3300_icc.IDTech_icc.icc_getICCReaderStatus(ref status);
            return NOT_SUPPORTED;
        }

        public RETURN_CODE device_getNonce(byte[] hostnonce, ref byte[] devicenonce)
        {
            // On NOT_SUPPORTED, devicenonce is not assigned, so the caller's array stays as it
            // was.
            switch (engines())
            {
                case Engines.VP3300: return VP3300_device.IDTech_device.device_getNonce(hostnonce, ref devicenonce);
                case Engines.L100: return L100_device.IDTech_device.device_getNonce(hostnonce, ref devicenonce);
                default: return NOT_SUPPORTED;
            }
        }

        public RETURN_CODE device_getFirmwareVersion(ref string version)
        {
            switch (engines())
            {
                // Both engines take a second string argument, which is always passed here as an
                // empty string.
                case Engines.VP3300: return VP3300_device.IDTech_device.device_getFirmwareVersion(ref version, "");
                case Engines.L100: return L100_device.IDTech_device.device_getFirmwareVersion(ref version, "");
                default: return NOT_SUPPORTED;
            }
        }

        public RETURN_CODE device_getPollMode(ref byte mode)
        {
            // Poll mode, like the set-poll and burst-mode calls below, reaches the VP3300 engine
            // only.
            if (engines() == Engines.VP3300)
                return VP3300_device.IDTech_device.device_getPollMode(ref mode);
            return NOT_SUPPORTED;
        }

        public RETURN_CODE device_setPollMode(byte mode)
        {
            if (engines() == Engines.VP3300)
                return VP3300_device.IDTech_device.device_setPollMode(mode);
            return NOT_SUPPORTED;
        }

        public RETURN_CODE device_setBurstMode(byte mode)
        {
            if (engines() == Engines.VP3300)
                return VP3300_device.IDTech_device.device_setBurstMode(mode);
            return NOT_SUPPORTED;
        }

        public RETURN_CODE device_controlLED_ICC(int controlMode, int interval)
        {
            switch (engines())
            {
                case Engines.VP3300: return VP3300_device.IDTech_device.device_controlLED_ICC(controlMode, interval);
                case Engines.L100: return L100_device.IDTech_device.device_controlLED_ICC(controlMode, interval);
                default: return NOT_SUPPORTED;
            }
        }

        public RETURN_CODE device_cancelTransaction()
        {
            // engines() runs twice here, and each run reads getDeviceType() again; NEO2 is
            // deliberately sent to the VP3300 device engine.
            if (engines() == Engines.VP3300 || engines() == Engines.NEO2) // NEO2 has no device engine; the cancel is the same IDG command
                return VP3300_device.IDTech_device.device_cancelTransaction();
            return NOT_SUPPORTED;
        }

        public void device_listenForCardRemoval()
        {
            // Nothing happens for NEO2 or None, and the void return gives the caller no sign that
            // card removal is not being watched.
            switch (engines())
            {
                case Engines.VP3300: VP3300_device.IDTech_device.device_listenForCardRemoval(); break;
                case Engines.L100: L100_device.IDTech_device.device_listenForCardRemoval(); break;
            }
        }

        public RETURN_CODE emv_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false)
        {
            // The EMV calls reach both the VP3300 and the NEO2 engines, but the contactless ctls_*
            // calls below reach the VP3300 engine alone.
            switch (engines())
            {
                case Engines.VP3300: return VP3300_emv.IDTech_emv.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline, isFastEMV);
                case Engines.NEO2: return NEO2_emv.IDTech_emv.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline, isFastEMV);
                default: return NOT_SUPPORTED;
            }
        }

        public RETURN_CODE ctls_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false)
        {
            // For example, a NEO2 reader gets NOT_SUPPORTED here but is accepted by
            // emv_startTransaction with the same arguments.
            if (engines() == Engines.VP3300)
                return VP3300_ctls.IDTech_ctls.ctls_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline, isFastEMV);
            return NOT_SUPPORTED;
        }

        public RETURN_CODE emv_activateTransaction(int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false)
        {
            switch (engines())
            {
                case Engines.VP3300: return VP3300_emv.IDTech_emv.emv_activateTransaction(timeout, tags, forceOnline, isFastEMV);
                case Engines.NEO2: return NEO2_emv.IDTech_emv.emv_activateTransaction(timeout, tags, forceOnline, isFastEMV);
                default: return NOT_SUPPORTED;
            }
        }

        public RETURN_CODE ctls_activateTransaction(int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false)
        {
            if (engines() == Engines.VP3300)
                return VP3300_ctls.IDTech_ctls.ctls_activateTransaction(timeout, tags, forceOnline, isFastEMV);
            return NOT_SUPPORTED;
        }

        public RETURN_CODE emv_authenticateTransaction(byte[] updatedTLV)
        {
            // updatedTLV is passed through untouched; any checking of its contents is left to the
            // engine.
            switch (engines())
            {
                case Engines.VP3300: return VP3300_emv.IDTech_emv.emv_authenticateTransaction(updatedTLV);
                case Engines.NEO2: return NEO2_emv.IDTech_emv.emv_authenticateTransaction(updatedTLV);
                default: return NOT_SUPPORTED;
            }
        }

        public RETURN_CODE emv_cancelTransaction()
        {
            switch (engines())
            {
                case Engines.VP3300: return VP3300_emv.IDTech_emv.emv_cancelTransaction();
                case Engines.NEO2: return NEO2_emv.IDTech_emv.emv_cancelTransaction();
                default: return NOT_SUPPORTED;
            }
        }

        public RETURN_CODE emv_retrieveTransactionResult(byte[] tags, ref IDTTransactionData tlv)
        {
            // Only the engine can replace tlv; for an unsupported family the caller's transaction
            // data object comes back unchanged.
            switch (engines())
            {
                case Engines.VP3300: return VP3300_emv.IDTech_emv.emv_retrieveTransactionResult(tags, ref tlv);
                case Engines.NEO2: return NEO2_emv.IDTech_emv.emv_retrieveTransactionResult(tags, ref tlv);
                default: return NOT_SUPPORTED;
            }
        }

        public RETURN_CODE msr_cancelMSRSwipe()
        {
            switch (engines())
            {
                // Both engines get an empty string as their single argument.
                case Engines.VP3300: return VP3300_msr.IDTech_msr.msr_cancelMSRSwipe("");
                case Engines.NEO2: return NEO2_msr.IDTech_msr.msr_cancelMSRSwipe("");
                default: return NOT_SUPPORTED;
            }
        }

        /// <summary>Opens the connection to the reader of that type at ip again (the counterpart of ip_closeSocket); false when it
        /// cannot be reached. The current device stays as it is: the callers set it themselves afterwards.</summary>
        public bool ip_connectToSocket(string ip, bool isSecure, int timeout, IDT_DEVICE_Types type, DEVICE_PROTOCOL_Types protocol)
        {
            // Success means only that Profile.getComm returned a comm for this type, this
            // instance's _connectionType and ip; the current device is not changed.
            return Profile.getComm(type, _connectionType, ip) != null;
        }
    }

    // IDT_SpectrumPro.SharedController's data command (RALRINORWeb/API.cs, SelnoLor/RALRINOR.cs), handed to the current device's engine as above.
    public partial class IDT_SpectrumPro
    {
        public RETURN_CODE device_sendDataCommand_ext(string cmd, bool calcLRC, ref byte[] response, int timeout, bool noResponse)
        {
            // Since this goes through IDT_Device.SharedController, the Spectrum Pro command
            // follows whatever device type IDT_Device currently holds, and gets NOT_SUPPORTED for
            // NEO2 or None.
            return IDT_Device.SharedController.device_sendDataCommand_ext(cmd, calcLRC, ref response, timeout, noResponse);
        }
    }
}

/*
 * Sends PIN-pad prompt requests to the device and turns the device's status replies into
 * RETURN_CODE values. The function-key prompt takes two steps. The static entry finds the
 * connection for an IP and hands it to an instance method, which normalises the timeout, installs
 * the four callbacks on that connection, sets the listen timeout and then sends. The other
 * requests go through IDTechComm.sendCommand and decode the reply the same way: a first byte of
 * 0x06 is success and 0x15 carries an error code. Several methods also set pinpadEvent, and in one
 * case cardSwiped, on the current connection object.
 */
using IDTechSDK;
using IDTechSDKGLOBAL;

namespace VP3300_pin
{
    partial class IDTech_pin
    {
        // Internal Functions

        #region Transaction

        public static RETURN_CODE pin_getFunctionKey(int timeout, string ip, SwipeCallback inputCallback, FailureCallback failureCallback, TimeoutCallback timeoutCallback, CancelPromptCallback cancelPromptCallback)
        {
            // An empty string means the device's stored IP is used; a null ip is passed on
            // unchanged, so only "" triggers the substitution.
            if (ip != null && ip.Length == 0)
            {
                ip = IDT_Device._ip;
            }

            // The connection is looked up from the current device type, the connection type and
            // the possibly substituted IP. A null result is reported as PORT_NOT_OPEN before any
            // state is touched.
            IDTechComm currentComm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);

            if (currentComm == null)
                return RETURN_CODE.RETURN_CODE_PORT_NOT_OPEN;

            // The instance is chosen by IP. The connection already resolved here is passed along,
            // so it is not looked up a second time.
            IDTech_pin pin = classDict(ip);

            return pin.pin_getFunctionKey(timeout, ip, inputCallback, failureCallback, timeoutCallback, cancelPromptCallback, currentComm);
        }

        /// <summary>
        /// This is the instance side of the function-key prompt. It normalises the timeout, wires
        /// up the callbacks and sends on the connection it was handed.
        /// </summary>
        RETURN_CODE pin_getFunctionKey(int timeout, string ip, SwipeCallback inputCallback, FailureCallback failureCallback, TimeoutCallback timeoutCallback, CancelPromptCallback cancelPromptCallback, IDTechComm currentComm)
        {
            byte[] sReceived = new byte[1];
            byte[] sendData = new byte[1];

            // The timeout is in seconds, and 0 means no timeout. Any other value below 5,
            // negatives included, is raised to 5; for example 3 becomes 5 and -2 becomes 5.
            if (timeout < 5 && timeout != 0)
                timeout = 5;
            // After that raise, only values above 180 can fail here, and 0 is let through. For
            // example 200 returns INVALID_PARAMETER while 180 passes.
            if (timeout < 5 || timeout > 180)
            {
                if (timeout != 0)
                    return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;
            }

            // Accepted values from 171 to 180 are capped, so 175 is used as 170. The usable range
            // is therefore 0 or 5..170.
            if(timeout > 170)
                timeout = 170;

            // The callbacks are stored on the connection object itself, so a later prompt on the
            // same connection replaces them. They are set before the length check below and stay
            // in place if the method returns there.
            currentComm.pinInputCallback = inputCallback;
            currentComm.pinFailureCallback = failureCallback;
            currentComm.pinTimeoutCallback = timeoutCallback;
            currentComm.pinCancelPromptCallback = cancelPromptCallback;
            // The listen timeout is given in milliseconds, so 30 seconds becomes 30000 and a 0
            // timeout gives 0.
            IDTechComm.setListenTimeout((timeout) * 1000, "");
            IDTechComm.waitForAdditionalData(false, "");
            // The device records the normalised value, not the caller's; for example 175 is stored
            // as 170.
            IDT_Device._timeout = timeout;

            // A request shorter than two bytes is refused with DO_FAIL before anything is sent to
            // the device.
            if (sendData.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            }

            // The reply comes back through sReceived by ref, replacing the one-byte placeholder.
            RETURN_CODE rt = currentComm.executeCommand(sendData, ref sReceived, true, 3000);

            // Only a successful send marks the connection as having a pending pinpad event.
            if(rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS && currentComm != null)
            {
                currentComm.pinpadEvent = true;
                // The PIN timer starts only for a non-zero timeout, so a 0 timeout leaves the
                // prompt with no timer.
                if (timeout > 0)
                    currentComm.startPINTimeout(timeout);
            }

            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// Sends a keypress-capture request and turns the device's one-reply status into a
        /// RETURN_CODE.
        /// </summary>
        public static RETURN_CODE pin_setKeypressCapture(bool showKeyValue)
        {
            byte[] sReceived = new byte[1];
            byte[] sendData = new byte[1];

            // A request buffer of fewer than two bytes returns DO_FAIL without calling
            // sendCommand.
            if (sendData.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(sendData, ref sReceived, true, "");

            // A failure from sendCommand itself is returned as is, without looking at the reply
            // bytes.
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            else
            {
                // Reply decoding: a first byte of 0x06 is success. Any other first byte is an
                // error whose form depends on the reply length.
                if (sReceived[0] != 0x06)
                {
                    if ((sReceived.Length == 3 || sReceived.Length == 6) && sReceived[0] == 0x15)
                    {
                        // A three- or six-byte reply starting with 0x15 carries a 16-bit code in
                        // bytes 1 and 2; for example 15 01 23 gives 0x0123. The last three bytes
                        // of a six-byte reply are not read.
                        return (RETURN_CODE)((sReceived[1] << 8) + (sReceived[2] & 0xFF));
                    }
                    else if (sReceived.Length == 2 && sReceived[0] == 0x15)
                    {
                        // A two-byte reply starting with 0x15 carries one byte that is added to
                        // 0xBB00; for example 15 05 gives 0xBB05.
                        return (RETURN_CODE)(0xBB00 + (sReceived[1] & 0xFF));
                    }
                    // Any other reply shape, including a 0x15 reply of another length, maps to the
                    // generic SDK_ERROR_BASE.
                    return RETURN_CODE.RETURN_CODE_SDK_ERROR_BASE;
                }
                else
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
        }

        /// <summary>
        /// Requests manual card-number entry. On top of the shared reply decoding, it updates the
        /// pinpadEvent and cardSwiped flags on the current connection.
        /// </summary>
        public static RETURN_CODE pin_getManualPanEntry(bool csc, bool ADR, bool ZIP)
        {
            byte[] sReceived = new byte[1];
            byte[] sendData = new byte[1];
            // The connection is fetched before sending so its flags can be updated from the reply.
            // It may be null, and each use below checks for that.
            IDTechComm currentComm = IDTechComm.currentComm("");

            // As in the other requests, a buffer shorter than two bytes ends the call with DO_FAIL
            // and leaves the connection flags untouched.
            if (sendData.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(sendData, ref sReceived, true, "");

            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            else
            {
                // The decoding matches pin_setKeypressCapture, but the outcome also drives the
                // connection flags.
                if (sReceived[0] != 0x06)
                {
                    if ((sReceived.Length == 3 || sReceived.Length == 6) && sReceived[0] == 0x15)
                    {
                        // Error codes carried in a 0x15 reply return at once and leave the
                        // connection flags as they were.
                        return (RETURN_CODE)((sReceived[1] << 8) + (sReceived[2] & 0xFF));
                    }
                    else if (sReceived.Length == 2 && sReceived[0] == 0x15)
                    {
                        return (RETURN_CODE)(0xBB00 + (sReceived[1] & 0xFF));
                    }
                    // Only an unrecognised reply shape clears pinpadEvent before returning
                    // SDK_ERROR_BASE.
                    if (currentComm != null)
                        currentComm.pinpadEvent = false;
                    return RETURN_CODE.RETURN_CODE_SDK_ERROR_BASE;
                }
                else
                {
                    if (currentComm != null)
                    {
                        // A 0x06 reply sets both flags, and rt, which is DO_SUCCESS at this point,
                        // is returned.
                        currentComm.pinpadEvent = true;
                        currentComm.cardSwiped = true;
                    }

                    return rt;
                }
            }
        }

        /// <summary>
        /// Requests amount entry. Reply decoding and pinpadEvent handling match
        /// pin_getManualPanEntry, except that cardSwiped is not touched.
        /// </summary>
        public static RETURN_CODE pin_promptForAmountInput(int messageID, int languageID, int minLen, int maxLen, int timeout)
        {
            byte[] sReceived = new byte[1];
            byte[] sendData = new byte[1];
            // The connection may be null; both flag updates below check for that.
            IDTechComm currentComm = IDTechComm.currentComm("");

            if (sendData.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(sendData, ref sReceived, true, "");

            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            else
            {
                if (sReceived[0] != 0x06)
                {
                    if ((sReceived.Length == 3 || sReceived.Length == 6) && sReceived[0] == 0x15)
                    {
                        // Same 16-bit decoding as above; returning here leaves pinpadEvent
                        // unchanged.
                        return (RETURN_CODE)((sReceived[1] << 8) + (sReceived[2] & 0xFF));
                    }
                    else if (sReceived.Length == 2 && sReceived[0] == 0x15)
                    {
                        return (RETURN_CODE)(0xBB00 + (sReceived[1] & 0xFF));
                    }
                    // An unrecognised reply shape clears pinpadEvent.
                    if (currentComm != null)
                        currentComm.pinpadEvent = false;
                    return RETURN_CODE.RETURN_CODE_SDK_ERROR_BASE;
                }
                else
                {
                    // On success only pinpadEvent is set.
                    if (currentComm != null)
                        currentComm.pinpadEvent = true;

                    return rt;
                }
            }
        }
        #endregion

        #region SecureMessage Transaction Methods
        /// <summary>
        /// Builds the settings for a numbered secure prompt: two display lines, minimum and maximum
        /// input length, a function value and a signature byte block. IDs 1 to 7 are filled in; any
        /// other ID returns a new SecureMessage with no fields assigned here.
        /// </summary>
        static SecureMessage pin_getSecureMessage(int messageID)
        {
            SecureMessage secureMessage = new SecureMessage();

            switch (messageID)
            {
                                // Employee ID
                                case 1:
                                    {
                                        // Prompts 1 and 5 use END_KEY_SELECTION as their function
                                        // value, and all other cases use NONE.
                                        secureMessage.function = (byte)FUNCTION_KEY_SECURE_MESSAGE_TXT_FUNCTION.END_KEY_SELECTION;
                                        // Every case except 4 allows an input of 1 to 16
                                        // characters.
                                        secureMessage.minLen = 1;
                                        secureMessage.maxLen = 16;
                                        secureMessage.line1 = "Please Swipe Or";
                                        secureMessage.line2 = "Key Employee ID";
                                        // Each case carries its own fixed signature block,
                                        // converted from hex text by Common.getByteArray. It is
                                        // not derived from the other fields set in the case.
                                        secureMessage.signature = Common.getByteArray("B6D80E9D7D5686C7010215E0BACF95DC7F1F5A38D806AC9FB81BFB2368FE2F8A036A4F5AC85E81C5D0313B6E5472CFED9B6E8FA02B95E2427693E0D0D271E9A3B1134F3F4C363E906E45F03A52937C59375ECB17B75565DA9298639BF501EFBE884618AF13A10DA8EADB73CDB74406D15C224FBC8E685B1A1C672664F1A8E089AD2CE67C69E84B5B6B5B94774105E871EF1E2A153591B19FBD9B3E5C9D45A44740339B09E250FD362030A726DD9A41784ED108E5B96C1B91164439890C7F2616293C97308F0EB7E43B2CE2AC8E09FEBC1A5B81A9568722B19A3B703249734298244BC5B47D32750956E56727E45A8BFA9C17CA7803245F8C8EE361864FB9E89E");
                                        break;
                                    }
                                // Enter Ticket
                                case 2:
                                    {
                                        secureMessage.function = (byte)FUNCTION_KEY_SECURE_MESSAGE_TXT_FUNCTION.NONE;
                                        secureMessage.minLen = 1;
                                        secureMessage.maxLen = 16;
                                        secureMessage.line1 = "Enter Ticket";
                                        // The empty second line leaves this prompt with a single
                                        // line of text.
                                        secureMessage.line2 = "";
                                        secureMessage.signature = Common.getByteArray("80774ED82C8037776108A5E9E6B8F00070E7ADE1A3E6143B59B94EBCB15712DB99ECA2A2193903F8FAEC83A516B2436F0C83EA143BB133620E6F94C7D47272C37657A46D9B49783F5D3DDA46CAECAE168A28D9540D526F8A1D8EC50F1D051FFFC6A22622C99E46A4A6178DA030D25F613119F1C8800A08933696E411742528415B5889E9ABD24BDF2E807A0518C78E87B085218A3A18E291862CDDDFA4B066EB1D4C0747D4800FD35D0DA47C250F7DB44146699B853354081619C8B5FB3B66C293186588DA69CFD654202734408106FAD639EAF2932D8D8611EBA2262728B4047AF1617370D29CDE9DD81B2B7934699F765E50017029A3739813686B194D12E2");
                                        break;
                                    }
                                // Re-Enter Ticket
                                case 3:
                                    {
                                        secureMessage.function = (byte)FUNCTION_KEY_SECURE_MESSAGE_TXT_FUNCTION.NONE;
                                        secureMessage.minLen = 1;
                                        secureMessage.maxLen = 16;
                                        secureMessage.line1 = "Please";
                                        secureMessage.line2 = "Re-Enter Ticket";
                                        secureMessage.signature = Common.getByteArray("0E0E2983B832788FBF768E7EB747B04CA9DC5809EF7D08DBF23DE59FDE6C240484FA11F43F950D6CB1E9C6A65C0563D98726472C4DC410AAEEDF51E3BFCF347634D0EBC0953A0507EC8E826DF59D34DB710B3421C5C0627848680B516CBDE2C91050562DF804B0CAAFD5C943A73731342549F59CE782B9F9EFA3623C15994B6B0D20E00A0CAF4A25E5682C1488D83E86A0282993BF7354D3D24FA7B5C6414E7155CBD7C20893033D3411AE9690AEA0E6AC36A19AD3E1C466158B60B684FAC96578BEED7B78743AB7C3AF1D0C92AD14030CF9435B0C5464997EDA8F5C4B5B569B8A87C1FAB461E30AB453E581287BB27CC0D9E4179B90FD33536EA3973D3C5C1F");
                                        break;
                                    }
                                // Enter Expiration Date
                                case 4:
                                    {
                                        secureMessage.function = (byte)FUNCTION_KEY_SECURE_MESSAGE_TXT_FUNCTION.NONE;
                                        // Both limits are 4, matching the MMYY format shown on the
                                        // second line, so exactly four characters are expected.
                                        secureMessage.minLen = 4;
                                        secureMessage.maxLen = 4;
                                        secureMessage.line1 = "Enter Expiration";
                                        secureMessage.line2 = "Date (MMYY)";
                                        secureMessage.signature = Common.getByteArray("88C7D6AD0BC3B88D5DD0128FF179CD41EE5AAE31E903523877C53D54A7C6B9E1959FBA36B42949948D4390299D2EFB76AAAC15743F4C06F8051BAD7AACEA824826B2F90FF57C70F0FDD7C92319B3135322058DBD2362D891821FA229AB18F26D4AE260A85EA92230AACA1120F8AF4FE24D22C414659EA6F8E5EF7695668C49360179B989067CE81E27F974F4833725FEB2C731D9C5D18E2D2A573C7DF827888912E14880E3D33F606E3C11E82EADF383895B8018E07DD928EDDFDD79DA35DC4F2B11756C2588C1A5DB54CA516E6C5BF08E41D627E0BDB9A8A89E2197418683EF639D98099A28C0C914B587F019415ADB788434C42084737789C10AA4A07B2713");
                                        break;
                                    }
                                // Invalid Login
                                case 5:
                                    {
                                        // Like prompt 1, this prompt sets END_KEY_SELECTION, and
                                        // it keeps the same 1 to 16 length limits.
                                        secureMessage.function = (byte)FUNCTION_KEY_SECURE_MESSAGE_TXT_FUNCTION.END_KEY_SELECTION;
                                        secureMessage.minLen = 1;
                                        secureMessage.maxLen = 16;
                                        secureMessage.line1 = "Invalid Login";
                                        secureMessage.line2 = "Try Again";
                                        secureMessage.signature = Common.getByteArray("5070A6981C734A8049CDBD854FDCF4106BD2A533EA90DE4A067C59E8504D33CD4EB87EA191FFF672646AA1F5E388E305062ED9DD51732F217BC8D05E6C8B7DFFB80B9F0B84A3B1C409D5826114E8CFCB0A3ECE5BDEA8C13DEEF8ACC7707E15F39AA6BB0E1426FDCC3D0357B0785F4822B39B758824E0A27A686C426A144B569E9D8A5781740535A66A8C936D355584B05C82DE53C47C61EBFC86A3AF3B96495EF7938FB27844EEDCC27A9366C6F5F2716D0115BB13C44096EC67B121DC04B43861C153F1C2CBE325B850A464B98C6E74FAEBC1FA40DDDF20AA98D7D1EB3179E209BBF46019EF6AA1AF1BE44C46C9998837733732DBF0FBD3FC1C8018A2FBD19D");
                                        break;
                                    }
                                // Ticket Mismatch
                                case 6:
                                    {
                                        secureMessage.function = (byte)FUNCTION_KEY_SECURE_MESSAGE_TXT_FUNCTION.NONE;
                                        secureMessage.minLen = 1;
                                        secureMessage.maxLen = 16;
                                        secureMessage.line1 = "Ticket Mismatch";
                                        secureMessage.line2 = "Try Again";
                                        secureMessage.signature = Common.getByteArray("14500002E6F89244B479AB2EC75CE72BFDA5CC332E367B03506B5451181F5655CDD6AE246B4B52248F382AF6E89BF445EE779F953E3B1BC076498E132E33AE90F21C9CF31525561B46510F45C441155C5369D24569B3193C7512FE7345E872EF93ECFF1F2D00ABA0ECD32C2AF2E090CCD1955E3307AC0A7AED9C697114E7D95D33B4EB653219375F54A9EE72371D50FC05F27996A3F9895419B3A182E2CF1947C7ECDBEDFE79B350F1862A68FE14ED5CEBAACB519279C70CC068058FC7765D9F88BA4A2660148AB2FCE18264AC1552F37B8942EE1A6E367CDCE4BE743F2EAFC0F165A0684896A2F83C4991B4F97C6E902616C6DC2B186C6285813DFFE5BA7600");
                                        break;
                                    }
                                // Ticket Not Found
                                case 7:
                                    {
                                        secureMessage.function = (byte)FUNCTION_KEY_SECURE_MESSAGE_TXT_FUNCTION.NONE;
                                        secureMessage.minLen = 1;
                                        secureMessage.maxLen = 16;
                                        secureMessage.line1 = "Ticket Not Found";
                                        secureMessage.line2 = "Re-Enter Ticket";
                                        secureMessage.signature = Common.getByteArray("218FF31DE27F07BFB04F73D52B0557ABD7A0D77E8E7E2BA06E894EFA49A55A13D20C753768F7E8DD2C288C6539ADA8983EB84FE4F5F1328CF6F0F70CDDF723797E751D14CF429F946ED922A4512312BAA03B1B991DDF53309D78B1D6A7D26F6290F3E32DBB005E07A96410BA267ADE73D710DCFB605EC2D0A104F498D3B578BCD880764AA1C45D50279D3F109A5CF0713C1C85876D40ED69A29F970DE7E0F5DD1AC8D13E4F5A5D764A652274C5A8702FF83667EC37808831157ADC1F2CD24D9BB3E61177C1FC6ECFC215F983DF17E7BC77166F67E70D34DCA1DA33F40996950140BE9451BCEAA0067805399CD412D9272D507A513AF2E7DA4DD38DF5C2307C08");
                                        break;
                                    }
                            }

            // When messageID matches no case, the object is returned with its default field
            // values.
            return secureMessage;
        }
        #endregion
    }
}

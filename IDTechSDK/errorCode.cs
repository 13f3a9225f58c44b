/*
 * Turns values of six enum types (application error states, application function errors, extended
 * status codes, RF states, transaction errors and general return codes) into short fixed English
 * texts. Each static method casts its enum argument to int and runs it through a switch whose case
 * labels are the members it knows, returning a literal straight from the matching branch. The
 * methods keep no state and none calls another, so they can be used singly and in any order. A
 * value that matches no label gives an empty string rather than an exception, and because the
 * arguments are enum value types there is no null case.
 */
using System;
using System.IO;


using System.Threading;
namespace IDTechSDK {
    /// <summary>
    /// Has only static lookup methods and no fields, so nothing has to be constructed or set up
    /// before any method is called, and an instance would carry no data.
    /// </summary>
    public class errorCode {

        /// <summary>
        /// Maps an application error state to a text that starts with "State: ". Eight members are
        /// listed. Any other value falls past the switch to the empty string at the end, including
        /// an integer cast to this enum that the enum does not declare.
        /// </summary>
        public static string getEMVAppErrorState(CEMV_APP_ERROR_STATE code)
        {

            // Switching on the int makes every label a constant integer. If two of the listed
            // members ever shared one underlying value, the compiler would reject the duplicate
            // label, so the listed members must keep distinct values.
            switch ((int)code)
            {
                // The order of the labels has no effect: each is a distinct constant and each
                // branch returns at once, so no case falls into the next and a new member can be
                // inserted anywhere.
                case (int)CEMV_APP_ERROR_STATE.STATE_APP_CREAT_CONTX_NOT_NEEDED:
                    return"State: App creates context not needed";
                case (int)CEMV_APP_ERROR_STATE.STATE_GEN_COMPLETE_SEE_APP_ERR_COND:
                    return"State: Generate complete. See app err cond";
                case (int)CEMV_APP_ERROR_STATE.STATE_PROCESSOR_GIVES_AMT_INFO_REEVAL:
                    return"State: Processor gives amt info to reeval candidate";
                case (int)CEMV_APP_ERROR_STATE.STATE_PROCESSOR_NOTIFIES_REMOVAL:
                    return"State: Processor notifies removal";
                case (int)CEMV_APP_ERROR_STATE.STATE_PROCESSOR_NOTIFIES_RESET:
                    return"State: Processor notifies reset";
                case (int)CEMV_APP_ERROR_STATE.STATE_LOAD_PARAMS_COMPLETE_ALLOC_CONTX_NOT_NEEDED:
                    return"State: Load parms complete - alloc context not needed before app init read";
                case (int)CEMV_APP_ERROR_STATE.STATE_APP_SEL_COMPLETE_NEED_CONTX:
                    return"State: App sel complete - need context";
                case (int)CEMV_APP_ERROR_STATE.STATE_SELECT_COMPLETE:
                    return"State: Select complete";
            }
            // Reached only when no label above matched. A caller can tell "no known text" apart
            // from a real message by the zero length of the result, because every listed branch
            // returns a non-empty literal.
            return"";
        }

        /// <summary>
        /// Maps an application function error to a text that starts with "Fn: ". That prefix
        /// differs from the "State: " used by getEMVAppErrorState, so a text from this table can be
        /// told apart from one out of the state table when both appear next to each other.
        /// </summary>
        public static string getEMVAppErrorFn(CEMV_APP_ERROR_FN code)
        {

            // Same int-switch lookup as above, here over 28 members. Unlisted values reach the
            // empty return after the switch.
            switch ((int)code)
            {
                // NONE has its own text, "Fn: None", so a non-empty result from this method does
                // not by itself mean a failure happened; only unlisted values give the empty
                // string.
                case (int)CEMV_APP_ERROR_FN.NONE:
                    return"Fn: None";
                case (int)CEMV_APP_ERROR_FN.PROCESSOR_ERROR:
                    return"Fn: Processor error";
                case (int)CEMV_APP_ERROR_FN.INTERNAL_ERROR:
                    return"Fn: Internal error";
                case (int)CEMV_APP_ERROR_FN.EXCEPTION_ERROR:
                    return"Fn: Exception error";
                // SELECTION_ERROR and SELECT_ERROR further down are separate labels with separate
                // texts ("Selection error" and "Select error"), so they must keep different
                // underlying values for the switch to compile.
                case (int)CEMV_APP_ERROR_FN.SELECTION_ERROR:
                    return"Fn: Selection error";
                case (int)CEMV_APP_ERROR_FN.PREINIT_ERROR:
                    return"Fn: Preinit error";
                case (int)CEMV_APP_ERROR_FN.INIT_ERROR:
                    return"Fn: Init error";
                case (int)CEMV_APP_ERROR_FN.TRANS_ERROR:
                    return"Fn: Trans error";
                case (int)CEMV_APP_ERROR_FN.FINALSEL_ERROR:
                    return"Fn: Finalsel error";
                case (int)CEMV_APP_ERROR_FN.READ_APP_DATA_ERROR:
                    return"Fn: Read app data error";
                case (int)CEMV_APP_ERROR_FN.DDA_ERROR:
                    return"Fn: DDA error";
                case (int)CEMV_APP_ERROR_FN.REF_MGMT_ERROR:
                    return"Fn: Reference management error";
                case (int)CEMV_APP_ERROR_FN.TRANS_PROC_RESTR_ERROR:
                    return"Fn: Trans processing restrictions error";
                case (int)CEMV_APP_ERROR_FN.CARDHOLDER_VERIF_ERROR:
                    return"Fn: Cardholder verification error";
                case (int)CEMV_APP_ERROR_FN.TERM_RISK_MGMT_ERROR:
                    return"Fn: Terminal risk management error";
                case (int)CEMV_APP_ERROR_FN.TERM_ACTN_ANALYS_ERROR:
                    return"Fn: Termainal action analysis error";
                case (int)CEMV_APP_ERROR_FN.COMPLETION_ERROR:
                    return"Fn: Completion error";
                case (int)CEMV_APP_ERROR_FN.DETERMINATION_ERROR:
                    return"Fn: Determination error";
                case (int)CEMV_APP_ERROR_FN.SELECT_ERROR:
                    return"Fn: Select error";
                case (int)CEMV_APP_ERROR_FN.UPLOAD_ERROR:
                    return"Fn: Upload error";
                case (int)CEMV_APP_ERROR_FN.SENDER_ERROR:
                    return"Fn: Sender error";
                case (int)CEMV_APP_ERROR_FN.RECEIVER_ERROR:
                    return"Fn: Receiver error";
                case (int)CEMV_APP_ERROR_FN.TRANSACTIONMGR_ERROR:
                    return"Fn: Transaction manager error";
                case (int)CEMV_APP_ERROR_FN.CARDMGR_ERROR:
                    return"Fn: Card manager error";
                case (int)CEMV_APP_ERROR_FN.APPEXT_ERROR:
                    return"Fn: App extensions error";
                case (int)CEMV_APP_ERROR_FN.SERIALIZATION_ERROR:
                    return"Fn: Serializatin error";
                case (int)CEMV_APP_ERROR_FN.CONFIG_ERROR:
                    return"Fn: Config error";
                case (int)CEMV_APP_ERROR_FN.GET_CARD_DATA_ERROR:
                    return"Fn: Get card data error";
            }
            // Fallback for unlisted function codes. Since the text is empty, the numeric value of
            // the code is the only thing left to report it by.
            return"";
        }

        /// <summary>
        /// Maps an extended status code to a text with no prefix at all, unlike the "State: " and
        /// "Fn: " texts of the methods above, so these texts cannot be recognised by a leading
        /// marker.
        /// </summary>
        public static string getExtendedStatusCode(EXTENDED_STATUS_CODES code)
        {
            // Switches over 36 listed members; every other value returns the empty string after
            // the switch.
            switch ((int)code)
            {
                case (int)EXTENDED_STATUS_CODES.RF_TAGMISSING:
                    return"Tag missing";
                case (int)EXTENDED_STATUS_CODES.RF_FORBIDDENTAG:
                    return"Forbidden tag";
                case (int)EXTENDED_STATUS_CODES.RF_INCONSISTENTOFFLINEDATA:
                    return"Inconsistent offline data";
                case (int)EXTENDED_STATUS_CODES.RF_APPLICATIONMISMATCH:
                    return"Application mismatch";
                case (int)EXTENDED_STATUS_CODES.RF_APPLICATIONNOTAVAILABLE:
                    return"Application not available";
                case (int)EXTENDED_STATUS_CODES.RF_APPLICATIONVERSIONMISMATCH:
                    return"Application version mismatch";
                case (int)EXTENDED_STATUS_CODES.RF_ARQCMISSING:
                    return"ARQC missing";
                case (int)EXTENDED_STATUS_CODES.RF_NOSUPPORTEDAPPLICATION:
                    return"No supported Application";
                case (int)EXTENDED_STATUS_CODES.RF_OFFLINEAUTHFAILURE:
                    return"Offline Authentication Failure";
                case (int)EXTENDED_STATUS_CODES.RF_INVALIDPREDEFINEDLENGTH:
                    return"Invalid predefined length of issuer authentication data";
                case (int)EXTENDED_STATUS_CODES.RF_INVALIDCDOLDATA:
                    return"Invalid CDOL data";
                case (int)EXTENDED_STATUS_CODES.RF_TLVWITHZEROLENGTH:
                    return"TLV obtained with zero length";
                // RF_NOMORERECORDS here and RF_NOAVAILABLERECORD further down return the same
                // literal, so this text cannot be mapped back to one code; keep the enum value if
                // the exact code matters.
                case (int)EXTENDED_STATUS_CODES.RF_NOMORERECORDS:
                    return"No more records on the card";
                case (int)EXTENDED_STATUS_CODES.RF_INVALIDTRANSACTIONDATA:
                    return"Invalid transaction data";
                case (int)EXTENDED_STATUS_CODES.RF_INVALIDTRANSACTIONTYPE:
                    return"Invalid transaction type";
                case (int)EXTENDED_STATUS_CODES.RF_TVRACTIONANALYSIS:
                    return"TVR action analysis could not be performed";
                case (int)EXTENDED_STATUS_CODES.RF_ISSUERRESPONSEINVALIDLENGTH:
                    return"Invalid length of issuer response";
                case (int)EXTENDED_STATUS_CODES.RF_INVALIDISSUERRESPONSEFORMAT:
                    return"Invalid format of the issuer response";
                case (int)EXTENDED_STATUS_CODES.RF_ISSUERAUTHENTICATIONPARSING:
                    return"Issuer authentication data not correctly parsed";
                case (int)EXTENDED_STATUS_CODES.RF_INVALIDAC:
                    return"Invalid AC";
                case (int)EXTENDED_STATUS_CODES.RF_NOAVAILABLERECORD:
                    return"No more records on the card";
                case (int)EXTENDED_STATUS_CODES.RF_INTERNALSDKFAILURE:
                    return"Internal SDK failure";
                // RF_ARQCMISSING and RF_ARQCUNAVAILABLE are separate labels with different wording
                // ("ARQC missing" and "ARQC not available"), so the two cases stay distinguishable
                // by text.
                case (int)EXTENDED_STATUS_CODES.RF_ARQCUNAVAILABLE:
                    return"ARQC not available";
                case (int)EXTENDED_STATUS_CODES.RF_INVALIDCVMRESULTS:
                    return"Invalid CVM results";
                case (int)EXTENDED_STATUS_CODES.RF_UNEXPECTEDAC:
                    return"Card returned unexpected AC";
                case (int)EXTENDED_STATUS_CODES.RF_RETRIESEXHAUSTED:
                    return"Retries exhausted";
                case (int)EXTENDED_STATUS_CODES.RF_UNRECOGNIZEDTAG:
                    return"Unrecognized tag";
                case (int)EXTENDED_STATUS_CODES.RF_INVALIDTAGLENGTH:
                    return"Invalid tag length";
                case (int)EXTENDED_STATUS_CODES.RF_UNKNOWNERROR:
                    return"Unknown error from card";
                case (int)EXTENDED_STATUS_CODES.RF_MEMORYERROR:
                    return"Memory Error";
                case (int)EXTENDED_STATUS_CODES.RF_NOEMVCAPABLEAID:
                    return"No EMV-Capable AID was found in the device";
                // The returned literal is used exactly as written for this member; the text is
                // what callers see, whatever the member name suggests.
                case (int)EXTENDED_STATUS_CODES.RF_INCOMPLETETRANSACTION:
                    return"Should not have received an AC";
                case (int)EXTENDED_STATUS_CODES.RF_INVALIDPINRESPONSE:
                    return"Invalid PIN response";
                case (int)EXTENDED_STATUS_CODES.RF_FALLBACKNOTSUPPORTED:
                    return"Fallback not supported";
                case (int)EXTENDED_STATUS_CODES.RF_NOESTABLISHEDFALLBACK:
                    return"No established fallback";
                case (int)EXTENDED_STATUS_CODES.RF_PROCPARSINGINCOMPLETE:
                    return"Processor parsing the transaction response is incomplete";
            }
            // Fallback for any extended status value not listed above, including integers cast to
            // the enum that it does not declare.
            return"";
        }


        /// <summary>
        /// Maps an RF state to a text that starts with "State: ", over six listed members.
        /// getEMVAppErrorState uses the same prefix, so a "State:" text alone does not show which
        /// of the two enums it came from.
        /// </summary>
        public static string getRFState(RF_STATE code)
        {

            switch ((int)code)
            {
            // The deeper indentation of this first label is only layout; it is matched like every
            // other label.
            case (int)RF_STATE.IDLE:
                    return"State: RF Idle";
                case (int)RF_STATE.RF_RESTRICTIONS:
                    return"State: RF restrictions";
                case (int)RF_STATE.RF_READCARD:
                    return"State: RF Read card";
                case (int)RF_STATE.RF_CANDIDATELIST:
                    return"State: RousedICC:candidate";
                case (int)RF_STATE.RF_DATAEXCHANGE:
                    return"State: RF Data Exchange";
                // The text for RF_TABLELOADING repeats the member name itself after the prefix, so
                // for example this branch yields "State: RF_TABLELOADING".
                case (int)RF_STATE.RF_TABLELOADING:
                    return"State: RF_TABLELOADING";
            }
            // Fallback for RF states not listed above; the result is then the empty string with no
            // prefix.
            return"";
        }

        /// <summary>
        /// Maps a transaction error code to a text, over 35 listed members. Not every text
        /// describes a failure: EMV_ERR_TX_LOGINPROC, EMV_ERR_TX_APPRVPROC and DCAP_TABLE_LOAD
        /// return texts about logged, approved or downloaded states, so callers cannot treat every
        /// non-empty result as an error.
        /// </summary>
        public static string getTransError(TRANS_ERROR_CODE code)
        {

            switch ((int)code)
            {
                case (int)TRANS_ERROR_CODE.EMV_ERR_BAD_CARD:
                    return"Failed to read card";
                case (int)TRANS_ERROR_CODE.TRANS_ERROR_DECLINED:
                    return"Card Declined";
                case (int)TRANS_ERROR_CODE.EMV_ERR_BAD_POINTER:
                    return"EMV Error bad pointer";
                case (int)TRANS_ERROR_CODE.EMV_ERR_BAD_TVR:
                    return"EMV Error bad TVR";
                case (int)TRANS_ERROR_CODE.EMV_ERR_BAD_TLV:
                    return"EMV Error TLV out of bounds";
                case (int)TRANS_ERROR_CODE.EMV_ERR_BAD_LENGTH:
                    return"EMV Error bad length";
                // This literal ends with a trailing space after the full stop; any exact string
                // comparison or concatenation against it has to include that space.
                case (int)TRANS_ERROR_CODE.EMV_ERR_MCD_ACT_ANAL:
                    return"EMV Error generating AC. ";
                case (int)TRANS_ERROR_CODE.EMV_ERR_CANCEL:
                    return"User cancelled transaction";
                // EMV_ERR_FALLBACK and EMV_ERR_FALLBACK_NEW are distinct labels; only the second
                // names the swipe as the fallback target in its text.
                case (int)TRANS_ERROR_CODE.EMV_ERR_FALLBACK:
                    return"EMV Error fallback has occurred";
                case (int)TRANS_ERROR_CODE.EMV_ERR_NO_MORE_RECS:
                    return"EMV Error no more records";
                case (int)TRANS_ERROR_CODE.EMV_ERR_APP_MISSING:
                    return"EMV Error AID or App missing";
                case (int)TRANS_ERROR_CODE.EMV_ERR_DRDOL_LIMIT:
                    return"EMV Error dRDOL limit reached";
                case (int)TRANS_ERROR_CODE.EMV_ERR_START_ERROR:
                    return"EMV Error start error";
                case (int)TRANS_ERROR_CODE.EMV_ERR_CALLBACK_PARSE:
                    return"EMV Error callback parse";
                case (int)TRANS_ERROR_CODE.EMV_ERR_FALLBACK_NEW:
                    return"EMV Error fallback to swipe";
                case (int)TRANS_ERROR_CODE.EMV_ERR_TX_LOGINPROC:
                    return"Transaction processing has been logged in.";
                case (int)TRANS_ERROR_CODE.EMV_ERR_TX_APPRVPROC:
                    return"Transaction process has been approved.";
                case (int)TRANS_ERROR_CODE.EMV_ERR_TX_ERROR:
                    return"Error in transaction";
                case (int)TRANS_ERROR_CODE.EMV_ERR_TX_ONGOING:
                    return"Transaction is currently ongoing";
                case (int)TRANS_ERROR_CODE.EMV_ERR_NO_PROC_TOKEN:
                    return"No Processor token";
                case (int)TRANS_ERROR_CODE.EMV_ERR_NO_AUTH_TOKEN:
                    return"No auth token";
                case (int)TRANS_ERROR_CODE.EMV_ERR_INVALID_PROC_TRANS_RESP:
                    return"Processor respond is invalid";
                case (int)TRANS_ERROR_CODE.EMV_ERR_INVALID_CARD_ISSUER_AUTH_RESP:
                    return"Card issuer authorization respond is invalid";
                // The four service-exchange codes below split sending and receiving into
                // "incomplete", "not sent" and "no message" outcomes, each with its own text, so
                // the text is enough to tell which step and which outcome it was.
                case (int)TRANS_ERROR_CODE.EMV_ERR_FAIL_SEND_READER_RESULT_TO_SERVICE_INCOMPLETE:
                    return"Sending Reader token to service is incomplete";
                case (int)TRANS_ERROR_CODE.EMV_ERR_FAIL_SEND_READER_RESULT_TO_SERVICE_NOT_SENT:
                    return"Unable to send reader token to service";
                case (int)TRANS_ERROR_CODE.EMV_ERR_FAIL_GET_AUTH_RESULT_FROM_SERVICE_INCOMPLETE:
                    return"Getting Auth token from service is incomplete";
                case (int)TRANS_ERROR_CODE.EMV_ERR_FAIL_GET_AUTH_RESULT_FROM_SERVICE_NO_MESSAGE:
                    return"No Auth message received";
                case (int)TRANS_ERROR_CODE.EMV_ERR_FAIL_DOWNLOAD_AVK_FROM_SERVICE_RID_NOT_EXIST:
                    return"RID for AVK do not exist";
                case (int)TRANS_ERROR_CODE.EMV_ERR_FAIL_POST_CSR:
                    return"Failed to post CSR request";
                // The EMV_ERR_PARSE_ICC_RSP_ group covers card-response parsing: a bad argument,
                // an invalid tag in general, in the CVM list or in the ARPC, and a general parse
                // error, each with its own text.
                case (int)TRANS_ERROR_CODE.EMV_ERR_PARSE_ICC_RSP_INVALID_ARGUMENT:
                    return"Unable to parse card response";
                case (int)TRANS_ERROR_CODE.EMV_ERR_PARSE_ICC_RSP_INVALID_TAG:
                    return"Invalid card tag in response";
                case (int)TRANS_ERROR_CODE.EMV_ERR_PARSE_ICC_RSP_INVALID_TAG_CVM_LIST:
                    return"Invalud card tag in CVM list in response";
                case (int)TRANS_ERROR_CODE.EMV_ERR_PARSE_ICC_RSP_INVALID_TAG_ARPC:
                    return"Invalid card tag in ARPC";
                case (int)TRANS_ERROR_CODE.EMV_ERR_PARSE_ICC_RSP_ERROR_ON_PARSE:
                    return"Error parsing card response";
                case (int)TRANS_ERROR_CODE.DCAP_TABLE_LOAD:
                    return"Capk table downloaded";
            }
            // Fallback for transaction error values not listed above.
            return"";
        }

        /// <summary>
        /// Maps a general return code to a text using two nested switches on the same int. The
        /// outer switch lists the codes up to INVALID_KEY_TRANSACTION_TYPE; its default branch
        /// passes every other value to an inner switch. For example MSR_CANCEL has no outer label,
        /// so the outer default runs, the inner switch matches it and "Transaction cancelled" is
        /// returned; a value in neither switch ends at the inner default and returns the empty
        /// string.
        /// </summary>
        public static string getErrorString(RETURN_CODE code)
        {

            // Within this outer switch two labels with the same value will not compile. A value
            // listed in the inner switch that equals one listed here would compile but never be
            // reached, because the outer label catches it first, so a new code belongs in only one
            // of the two.
            switch ((int)code)
            {
                // Success has its own text, so a non-empty result from this method does not mean
                // the call failed; compare the code itself to decide that.
                case (int)RETURN_CODE.RETURN_CODE_DO_SUCCESS:
                    return"The function completed successfully";
                case (int)RETURN_CODE.RETURN_CODE_DO_FAIL:
                    return"The function executed unsuccessfully";
                case (int)RETURN_CODE.RETURN_CODE_NAK:
                    return"Negative response indicating a failure";
                case (int)RETURN_CODE.RETURN_CODE_TRYAGAIN:
                    return"Failed. Receives TRY_AGAIN from device";
                case (int)RETURN_CODE.RETURN_CODE_CANCEL:
                    return"Operation cancelled";
                case (int)RETURN_CODE.RETURN_CODE_CMD_NOT_AVAILABLE:
                    return"Command not available";
                // RETURN_CODE_NO_DEVICE and RETURN_CODE_FAIL_DEVICE_HANDLE_NOT_FOUND both return
                // "No Device", so the text alone cannot tell them apart.
                case (int)RETURN_CODE.RETURN_CODE_NO_DEVICE:
                    return"No Device";
                case (int)RETURN_CODE.RETURN_CODE_TIMEOUT:
                    return"Device timeout";
                case (int)RETURN_CODE.RETURN_CODE_BAD_PARAMETERS:
                    return"An invalid parameter was specified";
                case (int)RETURN_CODE.RETURN_CODE_BUSY:
                    return "The device is busy";
                case (int)RETURN_CODE.RETURN_CODE_HANDLE_NOT_FOUND:
                    return "Handle not found";
                case (int)RETURN_CODE.RETURN_CODE_HANDLE_STATE_MISMATCH:
                    return"Handle state mismatch";
                // The FAIL_DEVICE_HANDLE_ codes here, the DLIB_ codes and the plain NOT_/BAD_
                // codes below mostly share the same texts (for example "Receives wrong SYNC_TYPE"
                // three times), so the text does not show which of these groups produced the code.
                case (int)RETURN_CODE.RETURN_CODE_FAIL_DEVICE_HANDLE_NOT_FOUND:
                    return"No Device";
                case (int)RETURN_CODE.RETURN_CODE_FAIL_DEVICE_HANDLE_NOT_INUSE:
                    return"Device Handle not in use";
                case (int)RETURN_CODE.RETURN_CODE_FAIL_DEVICE_HANDLE_NOT_IDLE:
                    return"Device Handle not idle";
                case (int)RETURN_CODE.RETURN_CODE_FAIL_DEVICE_HANDLE_NOT_CMD_RECIEVED:
                    return"Device handle not in command received state";
                case (int)RETURN_CODE.RETURN_CODE_FAIL_DEVICE_HANDLE_NOT_INIT_COMPLETE:
                    return"Device handle not in initiailiaztion complete state";
                case (int)RETURN_CODE.RETURN_CODE_FAIL_DEVICE_HANDLE_BAD_SYNC_TYPE:
                    return"Receives wrong SYNC_TYPE";
                case (int)RETURN_CODE.RETURN_CODE_FAIL_DEVICE_HANDLE_BAD_DATA_BUFFER:
                    return"Data buffer has bad or null data";
                case (int)RETURN_CODE.RETURN_CODE_FAIL_DEVICE_HANDLE_BAD_PARAMETERS:
                    return"An invalid parameter was specified";
                case (int)RETURN_CODE.RETURN_CODE_FAIL_DEVICE_HANDLE_GET_SIMPLE_RESPONSE:
                    return"Failed to receive simple response";
                case (int)RETURN_CODE.RETURN_CODE_FAIL_DEVICE_HANDLE_GET_EMV_RESPONSE:
                    return"Failed to receive EMV response";
                case (int)RETURN_CODE.RETURN_CODE_FAIL_DEVICE_HANDLE_GET_HOST_CMD_REQUEST:
                    return"Failed to receive HostCMD request";
                case (int)RETURN_CODE.RETURN_CODE_FAIL_DEVICE_HANDLE_HANDLE_TIMEOUT:
                    return"Device timeout error while waiting for the response";
                case (int)RETURN_CODE.RETURN_CODE_FAIL_DEVICE_HANDLE_SEND_COMMAND:
                    return"Failed to transmit command to device";
                case (int)RETURN_CODE.RETURN_CODE_FAIL_DEVICE_HANDLE_WRITE:
                    return"Failed to transmit request to device";
                // The four transport-specific read failures, USB, Bluetooth, Ethernet and
                // Bluetooth LE, all return "Failed to read from device"; the transport is only in
                // the enum value, not in the text.
                case (int)RETURN_CODE.RETURN_CODE_FAIL_DEVICE_READ_USB:
                    return"Failed to read from device";
                case (int)RETURN_CODE.RETURN_CODE_FAIL_DEVICE_READ_BLUETOOTH:
                    return"Failed to read from device";
                case (int)RETURN_CODE.RETURN_CODE_FAIL_DEVICE_READ_ETHERNET:
                    return"Failed to read from device";
                case (int)RETURN_CODE.RETURN_CODE_FAIL_DEVICE_READ_BLUETOOTH_LE:
                    return"Failed to read from device";
                case (int)RETURN_CODE.RETURN_CODE_DLIB_BAD_SYNC_TYPE:
                    return"Receives wrong SYNC_TYPE";
                case (int)RETURN_CODE.RETURN_CODE_DLIB_BAD_DATA_BUFFER:
                    return"Data buffer has bad or null data";
                case (int)RETURN_CODE.RETURN_CODE_DLIB_BAD_PARAMETERS:
                    return"An invalid parameter was specified";
                case (int)RETURN_CODE.RETURN_CODE_DLIB_GET_SIMPLE_RESPONSE:
                    return"Failed to receive simple response";
                case (int)RETURN_CODE.RETURN_CODE_DLIB_GET_EMV_RESPONSE:
                    return"Failed to receive EMV response";
                case (int)RETURN_CODE.RETURN_CODE_DLIB_GET_HOST_CMD_REQUEST:
                    return"Failed to receive HostCMD request";
                case (int)RETURN_CODE.RETURN_CODE_DLIB_TIMEOUT:
                    return"Device timeout error while waiting for the response";
                case (int)RETURN_CODE.RETURN_CODE_DLIB_SEND_COMMAND:
                    return"Failed to transmit command to device";
                case (int)RETURN_CODE.RETURN_CODE_DLIB_WRITE:
                    return"Failed to transmit request to device";
                case (int)RETURN_CODE.RETURN_CODE_DLIB_READ_USB:
                    return"Failed to read from device";
                case (int)RETURN_CODE.RETURN_CODE_DLIB_READ_BLUETOOTH:
                    return"Failed to read from device";
                case (int)RETURN_CODE.RETURN_CODE_DLIB_READ_ETHERNET:
                    return"Failed to read from device";
                case (int)RETURN_CODE.RETURN_CODE_DLIB_READ_BLUETOOTH_LE:
                    return"Failed to read from device";
                case (int)RETURN_CODE.RETURN_CODE_NOT_INUSE:
                    return"Device Handle not in use";
                case (int)RETURN_CODE.RETURN_CODE_NOT_IDLE:
                    return"Device Handle not idle";
                case (int)RETURN_CODE.RETURN_CODE_NOT_CMD_RECIEVED:
                    return"Device handle not in command received state";
                case (int)RETURN_CODE.RETURN_CODE_NOT_INIT_COMPLETE:
                    return"Device handle not in initiailiaztion complete state";
                case (int)RETURN_CODE.RETURN_CODE_BAD_SYNC_TYPE:
                    return"Receives wrong SYNC_TYPE";
                case (int)RETURN_CODE.RETURN_CODE_BAD_DATA_BUFFER:
                    return"Data buffer has bad or null data";
                case (int)RETURN_CODE.RETURN_CODE_BAD_IDLE_RESPONSE:
                    return"Invalid idler response from device";
                case (int)RETURN_CODE.RETURN_CODE_GET_EMV_RESPONSE:
                    return"Failed to receive EMV response";
                case (int)RETURN_CODE.RETURN_CODE_GET_EMV_RESPONSE_PARAM:
                    return"The requested EMVResponse parameter not found";
                case (int)RETURN_CODE.RETURN_CODE_GET_HOST_CMD_REQUEST:
                    return"Failed to receive HostCMD request";
                // These six codes split processor transaction and server authentication results
                // into incomplete, not sent and error outcomes, each with its own text naming the
                // step.
                case (int)RETURN_CODE.RETURN_CODE_EMV_PROC_TRANS_RESULT_INCOMPLETE:
                    return"Processing EMV Card on processor transaction is incomplete";
                case (int)RETURN_CODE.RETURN_CODE_EMV_PROC_TRANS_RESULT_NOT_SENT:
                    return"Processing EMV Card on processor transaction is not sent.";
                case (int)RETURN_CODE.RETURN_CODE_EMV_PROC_TRANS_RESULT_ERROR:
                    return"Error in Processing EMV Card on processor transaction.";
                case (int)RETURN_CODE.RETURN_CODE_EMV_AUTH_RESULT_INCOMPLETE:
                    return"Authenticating EMV Card on Server is incomplete.";
                case (int)RETURN_CODE.RETURN_CODE_EMV_AUTH_RESULT_NOT_SENT:
                    return"Authenticating EMV Card on Server was not sent.";
                case (int)RETURN_CODE.RETURN_CODE_EMV_AUTH_RESULT_ERROR:
                    return"Error in Authenticating EMV Card on Server.";
                case (int)RETURN_CODE.RETURN_CODE_HOSTCMD_SEN_INCOMPLETE:
                    return"Sending  on Card issuer processor is incomplete";
                case (int)RETURN_CODE.RETURN_CODE_HOSTCMD_SEN_NOT_SENT:
                    return"Sending  on Card issuer processor is not sent.";
                case (int)RETURN_CODE.RETURN_CODE_HOSTCMD_SEN_ERROR:
                    return"Error in Sending  on Card issuer processor.";
                // The INVALID_ codes from here to INVALID_ISSUER_AUTH_DATA each name one field of
                // the token response or issuer response that was rejected, so the text points to
                // the field involved.
                case (int)RETURN_CODE.RETURN_CODE_INVALID_STATUS:
                    return"Invalid status in EMV token response from Financial Institution";
                case (int)RETURN_CODE.RETURN_CODE_INVALID_RESULT_CODE:
                    return"Invlaid hexadecimal result code in EMV token response from Financial Intitution";
                case (int)RETURN_CODE.RETURN_CODE_INVALID_AUTHORIZATION_RESP_CODE:
                    return"Invlaid auth response code in EMV token response from Financial Intitution";
                case (int)RETURN_CODE.RETURN_CODE_INVALID_AUTH_CODE:
                    return"Invlaid auth code in EMV token response from Financial Intitution";
                case (int)RETURN_CODE.RETURN_CODE_INVALID_RETURN_CODE:
                    return"Invlaid return code in emv token response from Financial Intitution";
                case (int)RETURN_CODE.RETURN_CODE_INVALID_ISSUER_AUTH_DATA:
                    return"Invalid issuer auth data from card issuer response";
                case (int)RETURN_CODE.RETURN_CODE_INVALID_HOST_RESPONSE_EMPTY:
                    return"Invalid host response buffer is empty";
                case (int)RETURN_CODE.RETURN_CODE_INVALID_HOST_RESPONSE_TO_SHORT:
                    return"Invalid Host response buffer is too short";
                // These five texts report what the token response said (continue online, offline
                // only, timeout, see phone, call voice) rather than a local failure, which is why
                // each begins with the same response wording.
                case (int)RETURN_CODE.RETURN_CODE_CONTINUE_ONLINE:
                    return"EMV token response from Financial Institution: Continue online";
                case (int)RETURN_CODE.RETURN_CODE_OFFLINE_ONLY:
                    return"EMV token response from Financial Institution: Offline only";
                case (int)RETURN_CODE.RETURN_CODE_RESPONSE_TIMEOUT:
                    return"EMV token response from Financial Institution: Response timeout";
                case (int)RETURN_CODE.RETURN_CODE_SEE_PHONE:
                    return"EMV token response from Financial Institution: See Phone";
                case (int)RETURN_CODE.RETURN_CODE_CALL_VOICE:
                    return"EMV token response from Financial Institution: Call voice";
                case (int)RETURN_CODE.RETURN_CODE_FILE_NOT_OPEN:
                    return"File not open";
                case (int)RETURN_CODE.RETURN_CODE_UNKNOWN_SERVER_ADDRESS:
                    return"Unknown server address";
                case (int)RETURN_CODE.RETURN_CODE_UNABLE_ESTABLISH_CONN:
                    return"Unable to establish connection";
                // The DCAP_ERROR_ codes cover table update, AID add, CAPK add and master-key
                // encryption; for AID and CAPK a separate code and text mark a bad parameter as
                // opposed to a failed add.
                case (int)RETURN_CODE.RETURN_CODE_DCAP_ERROR_UPDATE_TABLE:
                    return"Failed to update DCAP table";
                case (int)RETURN_CODE.RETURN_CODE_DCAP_ERROR_ADD_AID:
                    return"Failed to add AID";
                case (int)RETURN_CODE.RETURN_CODE_DCAP_ERROR_ADD_AID_PARAM:
                    return"Invalid AID parameter";
                case (int)RETURN_CODE.RETURN_CODE_DCAP_ERROR_ADD_CAPK:
                    return"Failed to add CAPK";
                case (int)RETURN_CODE.RETURN_CODE_DCAP_ERROR_ADD_CAPK_PARAM:
                    return"Invalid CAPK parameter";
                case (int)RETURN_CODE.RETURN_CODE_DCAP_ERROR_UPDATE_ENCRYPT_MASTERKEY:
                    return"Failed to encrypt the master key";
                case (int)RETURN_CODE.RETURN_CODE_DCAP_ERROR_ENCRYPT_MASTERKEY_PARAM:
                    return"Invalid master key to encrypt";
                // From here on each label sits on one line with its return; this layout changes
                // nothing about how the switch matches.
                case (int)RETURN_CODE.FAIL: return"Program has failed to execute a routine";
                case (int)RETURN_CODE.INVALID_HANDLE: return"Invalid handle value specified";
                case (int)RETURN_CODE.ERROR_CANCEL: return"Scpecified sequence has been interrupted";
                case (int)RETURN_CODE.ERROR_TIMEOUT: return"A timeout has occurred during specified sequence";
                // TEMP_ERROR, INVALID_PARAMETER, INVALID_LENGTH, TAG_NOT_PRESENT,
                // UNREGISTERED_AID, TAG_NOT_READABLE, CONTACT_REMOVED, EMV_GET_KEY and
                // AUTO_TRANS_RETRY_NO_ICC_POWER_A all return "This error is no longer used". They
                // still give that text instead of the empty string, so these nine values remain
                // recognised.
                case (int)RETURN_CODE.TEMP_ERROR: return"This error is no longer used";
                case (int)RETURN_CODE.INVALID_PARAMETER: return"This error is no longer used";
                case (int)RETURN_CODE.UNKNOWN_PORT_TYPE: return"Unknown port type";
                case (int)RETURN_CODE.UNKNOWN_OPTION: return"Unknown option";
                case (int)RETURN_CODE.GET_FILE_OPEN: return"File is already opened";
                case (int)RETURN_CODE.GET_FILE_SIZE_ZERO: return"File is of 0 length";
                case (int)RETURN_CODE.INVALID_UPDATE_DATA_BUFF: return"Invalid data specified";
                case (int)RETURN_CODE.INVALID_CAPK: return"Invalid CAPK";
                case (int)RETURN_CODE.DUPLICATE_CAPK: return"CAPK already exists in the internal database";
                case (int)RETURN_CODE.INVALID_LENGTH: return"This error is no longer used";
                case (int)RETURN_CODE.MEMORY_ALLOCATION_ERR: return"Memory allocation error";
                case (int)RETURN_CODE.INVALID_FI_OPTION: return"Invalid option";
                case (int)RETURN_CODE.INVALID_FI_CRYPTO: return"Invalid Crypto";
                case (int)RETURN_CODE.FILE_OPENED: return"Requested file already opened";
                case (int)RETURN_CODE.SEQUENCE_ERROR: return"Sequence incomplete error";
                case (int)RETURN_CODE.FILE_CLOSE_ERROR: return"File is already closed";
                case (int)RETURN_CODE.BUFFER_SMALL: return"The buffer passed to API is not big enough to copy the resultant data";
                case (int)RETURN_CODE.DEVICE_FILENAME_TOO_LONG: return"The filename too long";
                case (int)RETURN_CODE.DEVICE_FILE_NOT_FOUND: return"File not found in device";
                case (int)RETURN_CODE.INVALID_CONTX_NO: return"Invalid context no passed to the function";
                case (int)RETURN_CODE.DEFAULT_CONFIG_NOT_SET: return"Default EMV, SRED and Encrypt configuration is not set";
                case (int)RETURN_CODE.FIRST_EMV: return"EMV not yet configured";
                case (int)RETURN_CODE.CONNECTION_ERROR: return"If device is not connected to port operation fails";
                case (int)RETURN_CODE.DEVICE_RESPONSE_ERROR: return"Incorrect response recieved from device";
                case (int)RETURN_CODE.FILE_READ_ERROR: return"File read error";
                case (int)RETURN_CODE.INVALID_VERSION: return"Invalid version of firmware";
                case (int)RETURN_CODE.DEVICE_ERROR: return"The device returned an error code";
                case (int)RETURN_CODE.DEVICE_FILENAME_TOO_SHORT: return"The file name needs to be atleast 4 character long";
                case (int)RETURN_CODE.CONTACTLESS_STATUS_GET_CARD_DATA_ERROR: return"Failed to get smart card data";
                case (int)RETURN_CODE.CONTACTLESS_STATUS_NO_EMVCAPABLE_AID: return"No EMV-Capable AID was found in the smart card";
                case (int)RETURN_CODE.CONTACTLESS_STATUS_INCOMPLETE_TRANSACTION: return"No transaction is initialized";
                case (int)RETURN_CODE.CONTACTLESS_STATUS_INVALID_PIN_RESPONSE: return"Invalid PIN received from encryptor";
                case (int)RETURN_CODE.CONTACTLESS_STATUS_RETRIES_EXHAUSTED: return"The retries for the command was exhausted";
                case (int)RETURN_CODE.INCORRECT_DEVICE_CONNECTED: return"Incorrect device connected to port";
                case (int)RETURN_CODE.INVALID_TAG_VALUE: return"A tag with invalid length or data is passed to a function";
                case (int)RETURN_CODE.MISSING_TAG: return"One or more mandatory tags is missing";
                case (int)RETURN_CODE.TAG_NOT_PRESENT: return"This error is no longer used";
                case (int)RETURN_CODE.UNREGISTERED_AID: return"This error is no longer used";
                case (int)RETURN_CODE.TAG_NOT_READABLE: return"This error is no longer used";
                // The text names IDT_EMV_SetParameters() as the call that sets the context
                // parameters; that name is part of the literal shown to whoever reads it.
                case (int)RETURN_CODE.CONFIGURATION_NOT_SET: return"Context parameters not set. IDT_EMV_SetParameters() has not been called";
                case (int)RETURN_CODE.SHOW_PLEASE_INSERT_OR_SWIPE_CARD: return"Waiting for user to insert or swipe card";
                // This text itself marks the code as deprecated and points to IDT_EMV_readCard;
                // the code is still matched and returns the full sentence.
                case (int)RETURN_CODE.SHOW_PLEASE_TAP_CARD: return"Waiting for user to tap card. This return code is deprecated. Use IDT_EMV_readCard to wait for card tap";
                case (int)RETURN_CODE.AUTO_APP_PIN_RETRY: return"EMV Application will automatically retry PIN entry (incorrect PIN was entered)";
                case (int)RETURN_CODE.PIN_TIMEOUT: return"Timeout waiting for user to enter PIN";
                case (int)RETURN_CODE.TAG_VALUE_INCORRECT: return"EMV tag value incorrect. The value provided is most likely out of range";
                case (int)RETURN_CODE.TAG_LEN_INCORRECT: return"EMV tag length incorrect. The length provided is out of range";
                case (int)RETURN_CODE.CVM_FAILED: return"The user failed the specified CVM";
                case (int)RETURN_CODE.CONTACT_REMOVED: return"This error is no longer used";
                case (int)RETURN_CODE.FILENAME_TOO_LONG: return"Device filename is too long";
                case (int)RETURN_CODE.TIMEOUT_REMOVE_CARD: return"Timed out waiting for the user to remove card";
                // EMV_APPROVED, EMV_ONLINE_REQUEST and EMV_DECLINED pair with SD_APPROVED,
                // SD_REQUEST_ONLINE and SD_DECLINED below; the SD_ texts add that no EMV data was
                // read, which is the only textual difference between each pair.
                case (int)RETURN_CODE.EMV_APPROVED: return"Transaction approved";
                case (int)RETURN_CODE.EMV_ONLINE_REQUEST: return"Transaction requires an online request";
                case (int)RETURN_CODE.EMV_DECLINED: return"Transaction declined";
                case (int)RETURN_CODE.EMV_CANCELLED: return"Transaction cancelled";
                case (int)RETURN_CODE.SD_APPROVED: return"Transaction approved, but no EMV data was read";
                case (int)RETURN_CODE.SD_REQUEST_ONLINE: return"Transaction requires an online request, but no EMV data was read";
                case (int)RETURN_CODE.SD_DECLINED: return"Transaction declined, but no EMV data was read";
                case (int)RETURN_CODE.EMV_KERNEL_NOT_LOADED: return"EMV kernel is not loaded";
                case (int)RETURN_CODE.EMV_USER_NO_PIN: return"The user did not enter a PIN when prompted";
                case (int)RETURN_CODE.EMV_GET_KEY: return"This error is no longer used";
                case (int)RETURN_CODE.AUTO_TRANS_RETRY_NO_ICC_POWER_A: return"This error is no longer used";
                case (int)RETURN_CODE.DCAP_BIN_NUM_NOT_FOUND: return"A matching BIN was not present on the device";
                case (int)RETURN_CODE.EMV_ERROR_DUKPT_KEY_NOT_LOADED: return"DUKPT key not loaded";
                case (int)RETURN_CODE.INVALID_KEY_TRANSACTION_TYPE: return"Invalid transaction type";
                // Every value without an outer label lands here and gets a second lookup on the
                // same int, so the two switches together behave as one table split into two parts.
                default:
                    // Inner switch with the remaining codes; it ends in its own default so that
                    // the method still returns the empty string for values matched by neither
                    // part.
                    switch((int)code)
                    {
                        case (int)RETURN_CODE.ERROR_PARSE:
                            return"Unable to parse command response";
                        case (int)RETURN_CODE.ERROR_INVALIDARG:
                            return"An invalid arguement was received";
                        case (int)RETURN_CODE.MISSING_DATA:
                            return"The data is not present on the device";
                        case (int)RETURN_CODE.CMD_NOT_SUPPORTED:
                            return"Command not supported";
                        // SEC_KELOADFAILED and PED_KELOADFAILED return the same "Failed to load
                        // key" text.
                        case (int)RETURN_CODE.SEC_KELOADFAILED:
                            return"Failed to load key";
                        case (int)RETURN_CODE.PED_KELOADFAILED:
                            return"Failed to load key";
                        // The seventeen ICC_ codes from here to ICC_PROTFAILED_A_2 all return
                        // "Failed to access smart card"; which interface, voltage, configuration
                        // or protocol step failed is kept only in the enum value.
                        case (int)RETURN_CODE.ICC_IFDFAILED:
                            return"Failed to access smart card";
                        case (int)RETURN_CODE.ICC_VCCFAILED:
                            return"Failed to access smart card";
                        case (int)RETURN_CODE.ICC_CFGFAILED:
                            return"Failed to access smart card";
                        case (int)RETURN_CODE.ICC_PROTFAILED:
                            return"Failed to access smart card";
                        case (int)RETURN_CODE.ICC_IFDFAILED_A:
                            return"Failed to access smart card";
                        case (int)RETURN_CODE.ICC_IFDFAILED_B:
                            return"Failed to access smart card";
                        case (int)RETURN_CODE.ICC_VCCFAILED_A:
                            return"Failed to access smart card";
                        case (int)RETURN_CODE.ICC_CFGFAILED_A:
                            return"Failed to access smart card";
                        case (int)RETURN_CODE.ICC_PROTFAILED_A:
                            return"Failed to access smart card";
                        case (int)RETURN_CODE.ICC_IFDFAILED_A_1:
                            return"Failed to access smart card";
                        case (int)RETURN_CODE.ICC_VCCFAILED_A_1:
                            return"Failed to access smart card";
                        case (int)RETURN_CODE.ICC_CFGFAILED_A_1:
                            return"Failed to access smart card";
                        case (int)RETURN_CODE.ICC_PROTFAILED_A_1:
                            return"Failed to access smart card";
                        case (int)RETURN_CODE.ICC_IFDFAILED_A_2:
                            return"Failed to access smart card";
                        case (int)RETURN_CODE.ICC_VCCFAILED_A_2:
                            return"Failed to access smart card";
                        case (int)RETURN_CODE.ICC_CFGFAILED_A_2:
                            return"Failed to access smart card";
                        case (int)RETURN_CODE.ICC_PROTFAILED_A_2:
                            return"Failed to access smart card";
                        // "An invalid parameter was specified" is returned for five different
                        // codes in this method (RETURN_CODE_BAD_PARAMETERS, the
                        // FAIL_DEVICE_HANDLE_ and DLIB_ variants, MSR_BADPARM and BADPARAM).
                        case (int)RETURN_CODE.MSR_BADPARM:
                            return"An invalid parameter was specified";
                        case (int)RETURN_CODE.MSR_SECBADPARM:
                            return"Invalid manufacturing ID";
                        case (int)RETURN_CODE.MSR_EMVFALLBACK:
                            return"Initial transaction failed";
                        case (int)RETURN_CODE.MSR_EMV_INIT_FAIL:
                            return"Failed to parse EMV config";
                        case (int)RETURN_CODE.MSR_EMVRESET:
                            return"EMV Application has been reset";
                        case (int)RETURN_CODE.MSR_EMVRESETOPT:
                            return"EMV Application has been restarted";
                        case (int)RETURN_CODE.MSR_EVENT_TIME_OUT:
                            return"Timeout waiting for user input";
                        // The MSR_BADTLV_ codes describe TLV configuration problems one by one: an
                        // unexpected tag, extra tags after the last valid one, a parse failure, a
                        // missing expected tag, a bad value and a length outside bounds.
                        case (int)RETURN_CODE.MSR_BADTLV_CONFIG_TAG:
                            return"Found unexpected EMV tag";
                        case (int)RETURN_CODE.MSR_BADTLV_MORE_TAGS:
                            return"More tags than expected following last valid tag";
                        case (int)RETURN_CODE.MSR_BADTLV_PARSE_FAIL:
                            return"Failed to parse tag";
                        case (int)RETURN_CODE.MSR_BADTLV_EXP_TAG:
                            return"Unable to find expected EMV tag";
                        case (int)RETURN_CODE.MSR_BADTLV_VALUE:
                            return"Unexpected tag value";
                        case (int)RETURN_CODE.MSR_BADTLV_LENGTH:
                            return"Tag length outside of bounds";
                        // MSR_UNSUPPORTED_CMD, CMD_NOT_SUPPORTED and UNSUPPORTED all give "Command
                        // not supported", while MSR_UNSUPPORTED_SUBCMD has its own text.
                        case (int)RETURN_CODE.MSR_UNSUPPORTED_CMD:
                            return"Command not supported";
                        case (int)RETURN_CODE.MSR_UNSUPPORTED_SUBCMD:
                            return"Unsupported subcommand";
                        case (int)RETURN_CODE.MSR_TIMEOUT:
                            return"Timed out waiting for user input";
                        case (int)RETURN_CODE.MSR_CANCEL:
                            return"Transaction cancelled";
                        case (int)RETURN_CODE.MSR_MAX_CANDIDATE:
                            return"Max number of candidates";
                        // MSR_NO_MORE_TIMEOUT and six of the BAD_ update codes below return
                        // "Internal use only", so their text carries no detail about the failure.
                        case (int)RETURN_CODE.MSR_NO_MORE_TIMEOUT:
                            return"Internal use only";
                        case (int)RETURN_CODE.ICCMSR_NO_RECORDS:
                            return"No records on card";
                        case (int)RETURN_CODE.ICCMSR_FAILED:
                            return"Failed to read from card";
                        case (int)RETURN_CODE.ICCMSR_PINBYP:
                            return"User bypassed entering PIN";
                        case (int)RETURN_CODE.MSRFB_FALLBACK:
                            return"Fallback has occurred";
                        case (int)RETURN_CODE.SESSION_ACTIVE:
                            return"A session is already running";
                        case (int)RETURN_CODE.BADPARAM:
                            return"An invalid parameter was specified";
                        case (int)RETURN_CODE.BADMSGSIZE:
                            return"Message exceeds max command length";
                        case (int)RETURN_CODE.BADCRC:
                            return"Invalid command CRC";
                        case (int)RETURN_CODE.UNSUPPORTED:
                            return"Command not supported";
                        // The response checks split into a size mismatch, an LRC mismatch, either
                        // of the two, and a generally invalid response, each with its own text.
                        case (int)RETURN_CODE.BADRESPONSE_SIZE:
                            return"Mismatch in response size";
                        case (int)RETURN_CODE.BADRESPONSE_LRC:
                            return"Response LRC did not match";
                        case (int)RETURN_CODE.BADRESPONSE_SIZE_LRC:
                            return"LRC or size did not match";
                        case (int)RETURN_CODE.BADRESPONSE:
                            return"Invalid response from device";
                        case (int)RETURN_CODE.SYNCTIMEOUT:
                            return"Timed out syncing with device";
                        // The BAD_ codes from here to BAD_INVALID_HUID relate to checksum, start
                        // command, flash write and flash initialisation, and device identity; only
                        // the first four and the last have texts that name the problem.
                        case (int)RETURN_CODE.BAD_UPDATE_BLOCKCHECKSUM:
                            return"Internal checksum fault";
                        case (int)RETURN_CODE.BAD_START_COMMAND:
                            return"Invalid command";
                        case (int)RETURN_CODE.BAD_FLASH_WRITE:
                            return"Failed to write to flash";
                        case (int)RETURN_CODE.BAD_FLASH_INIT:
                            return"Filed to initialize flash";
                        case (int)RETURN_CODE.BAD_COMMAND:
                            return"Internal use only";
                        case (int)RETURN_CODE.BAD_SERIAL_NUMBER_MANIPULATION:
                            return"Internal use only";
                        case (int)RETURN_CODE.BAD_SOFT_VERSION_MANIPULATION:
                            return"Internal use only";
                        case (int)RETURN_CODE.BAD_DEVICE_BASE_ADDRESS:
                            return"Internal use only";
                        case (int)RETURN_CODE.BAD_UPDATE_PARMBLOCK:
                            return"Internal use only";
                        case (int)RETURN_CODE.BAD_INVALID_CHECKSUM:
                            return"Internal use only";
                        case (int)RETURN_CODE.BAD_INVALID_HUID:
                            return"Incorrect devive connected to port";
                        case (int)RETURN_CODE.INVALID_WORKING_KEY:
                            return"Inval1id key type";
                        case (int)RETURN_CODE.UNKNOWN_CMD:
                            return"Unknown command sent to device";
                        case (int)RETURN_CODE.INVALID_CMD_PARAMETER:
                            return"Invalid parameter";
                        case (int)RETURN_CODE.HARDWARE_FAILURE:
                            return"Hardware failure";
                        // Values matched by neither switch end here and the method returns the
                        // empty string, the same result the other five methods give for unlisted
                        // values.
                        default:
                            return"";
                    }
            }
        }
    }
}

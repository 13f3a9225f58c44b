/*
 * Turns numeric codes from six enums into display text: CEMV_APP_ERROR_STATE, CEMV_APP_ERROR_FN,
 * EXTENDED_STATUS_CODES, RF_STATE, TRANS_ERROR_CODE and RETURN_CODE. Each static method takes one
 * enum value and returns IW.Q's result for a fixed unsigned argument chosen by that value. The
 * first two methods match named enum members. The other four cast to int, narrow the value with
 * comparisons against LW.B thresholds, and then switch on its offset from an LW.B base or test it
 * for equality. No method calls another and the class holds no fields, so the methods need no
 * setup and no call order. Any value left unmatched in its branch falls back to an empty string.
 */
using A;

namespace PrinoLor
{
    /// <summary>
    /// Holds only static lookup methods and no fields. Nothing needs to be created or initialised
    /// before calling them, and adding a new code type means adding an independent method here.
    /// </summary>
    public class errorCode
    {
        /// <summary>
        /// Finds the text by matching named members of CEMV_APP_ERROR_STATE, so the result does not
        /// depend on the members' numeric values. Nine members have text. Any other value,
        /// including an int cast to the enum that names no member, gets an empty string.
        /// </summary>
        static public string getEMVAppErrorState(CEMV_APP_ERROR_STATE code)
        {

            // Each case returns at once and none falls through. A member added to the enum without
            // a case here maps to the empty string below.
            switch (code)
            {
                case CEMV_APP_ERROR_STATE.ENMAS:
                    return IW.Q(1u);
                case CEMV_APP_ERROR_STATE.RUNPSEFLOW:
                    return IW.Q(52u);
                case CEMV_APP_ERROR_STATE.RUNAIDFLOW:
                    return IW.Q(117u);
                case CEMV_APP_ERROR_STATE.IPAR:
                    return IW.Q(192u);
                case CEMV_APP_ERROR_STATE.HASPC:
                    return IW.Q(257u);
                case CEMV_APP_ERROR_STATE.STCKPCD:
                    return IW.Q(338u);
                case CEMV_APP_ERROR_STATE.APPIU:
                    return IW.Q(413u);
                case CEMV_APP_ERROR_STATE.SELPSE:
                    return IW.Q(490u);
                case CEMV_APP_ERROR_STATE.READAC:
                    return IW.Q(557u);
            }
            // Reached for values with no case. Callers get an empty string rather than null, so
            // the result can be shown or concatenated without a null check.
            return "";
        }

        /// <summary>
        /// Works like getEMVAppErrorState but for CEMV_APP_ERROR_FN. There are 28 named members,
        /// each with its own distinct IW.Q argument, and any unmatched value gets an empty string.
        /// </summary>
        static public string getEMVAppErrorFn(CEMV_APP_ERROR_FN code)
        {

            // Members whose names start with E_ and those starting with X_ are handled alike. The
            // prefix plays no part in the lookup; only the member itself selects the IW.Q
            // argument.
            switch (code)
            {
                case CEMV_APP_ERROR_FN.E_LOAD_ACC_DATA:
                    return IW.Q(614u);
                case CEMV_APP_ERROR_FN.E_RSA_EXCHANGE_BY_UPOS:
                    return IW.Q(659u);
                case CEMV_APP_ERROR_FN.E_RSA_REGET_PIN_EXCHANGE_BY_UPOS:
                    return IW.Q(726u);
                case CEMV_APP_ERROR_FN.E_GEN_KEYS_IMPORT:
                    return IW.Q(813u);
                case CEMV_APP_ERROR_FN.E_GEN_KEYS_IMPORT_CONFIRM:
                    return IW.Q(900u);
                case CEMV_APP_ERROR_FN.E_GEN_KEYS_DISPLAY:
                    return IW.Q(1001u);
                case CEMV_APP_ERROR_FN.E_GEN_KEYS_DISPLAY_CONFIRM:
                    return IW.Q(1088u);
                case CEMV_APP_ERROR_FN.E_LOAD_MAC_ZPK:
                    return IW.Q(1177u);
                case CEMV_APP_ERROR_FN.E_LOAD_TERM_REQ:
                    return IW.Q(1278u);
                case CEMV_APP_ERROR_FN.E_UPDATE_ACTKEY:
                    return IW.Q(1365u);
                case CEMV_APP_ERROR_FN.E_LOAD_XPUBLIC:
                    return IW.Q(1458u);
                case CEMV_APP_ERROR_FN.E_READ_DID:
                    return IW.Q(1569u);
                case CEMV_APP_ERROR_FN.E_LOAD_DESKEY:
                    return IW.Q(1664u);
                case CEMV_APP_ERROR_FN.E_CAPK_LOAD:
                    return IW.Q(1759u);
                case CEMV_APP_ERROR_FN.E_CAPK_SHOW:
                    return IW.Q(1846u);
                case CEMV_APP_ERROR_FN.E_CAPK_SHOW_CONFIRM:
                    return IW.Q(1913u);
                case CEMV_APP_ERROR_FN.E_LOAD_SM4:
                    return IW.Q(1992u);
                case CEMV_APP_ERROR_FN.E_CLEAR_KEYS:
                    return IW.Q(2079u);
                case CEMV_APP_ERROR_FN.E_GET_EMV_INFO:
                    return IW.Q(2160u);
                case CEMV_APP_ERROR_FN.E_SET_USER_PASS:
                    return IW.Q(2241u);
                case CEMV_APP_ERROR_FN.X_DO_EMV:
                    return IW.Q(2346u);
                case CEMV_APP_ERROR_FN.X_DO_EC:
                    return IW.Q(2417u);
                case CEMV_APP_ERROR_FN.X_GET_EC_BALANCE:
                    return IW.Q(2482u);
                case CEMV_APP_ERROR_FN.X_GET_EC_RECORD:
                    return IW.Q(2553u);
                case CEMV_APP_ERROR_FN.X_GET_PERSO:
                    return IW.Q(2618u);
                case CEMV_APP_ERROR_FN.X_GET_QPBOC_DATA:
                    return IW.Q(2687u);
                case CEMV_APP_ERROR_FN.X_GET_RECORD:
                    return IW.Q(2762u);
                case CEMV_APP_ERROR_FN.X_OFFLINE_AUTH:
                    return IW.Q(2849u);
            }
            // Fallback for values with no case, matching the empty result of the previous method.
            return "";
        }

        /// <summary>
        /// Finds the text by splitting the int value range with &lt;= comparisons against LW.B
        /// thresholds, then trying several offset switches in turn inside the chosen branch. Each
        /// offset switch subtracts a base LW.B(n) and matches a run of offsets starting at zero, so
        /// a value equal to LW.B(n) + k picks case k. The first switch that matches returns. A
        /// value that passes through every switch in its branch gets an empty string.
        /// </summary>
        static public string getExtendedStatusCode(EXTENDED_STATUS_CODES code)
        {
            // Working on the int rather than on enum members lets one subtraction per run replace
            // a case per member. It also means an int cast to the enum that names no member is
            // handled like a named one, by its number alone.
            int value = (int)code;
            // Top-level split. Values not above LW.B(4) go through the nested branches here.
            // Larger values skip to the comparison with LW.B(36) and never reach these switches.
            if (value <= LW.B(4))
            {
                // Second split inside the first branch. Values not above LW.B(8) try the runs
                // based at LW.B(12), LW.B(16) and LW.B(20). Values above it fall to the runs based
                // at LW.B(24), LW.B(28) and LW.B(32).
                if (value <= LW.B(8))
                {
                    // Worked example: if value equals LW.B(12) + 5, then value - LW.B(12) is 5 and
                    // case 5 returns. Offsets 0 to 17 are covered. Any other offset, including a
                    // negative one when value is below the base, falls through to the next switch.
                    switch (value - LW.B(12))
                    {
                        case 0: return IW.Q(11744u);
                        case 1: return IW.Q(11811u);
                        case 2: return IW.Q(11838u);
                        case 3: return IW.Q(11891u);
                        case 4: return IW.Q(11944u);
                        case 5: return IW.Q(11981u);
                        case 6: return IW.Q(12020u);
                        case 7: return IW.Q(12059u);
                        case 8: return IW.Q(12088u);
                        case 9: return IW.Q(12103u);
                        case 10: return IW.Q(12118u);
                        case 11: return IW.Q(12151u);
                        case 12: return IW.Q(12182u);
                        case 13: return IW.Q(12223u);
                        case 14: return IW.Q(12260u);
                        case 15: return IW.Q(12313u);
                        case 16: return IW.Q(12372u);
                        case 17: return IW.Q(12423u);
                    }
                    // Tried only after the LW.B(12) switch found no case. If two runs overlapped,
                    // the earlier switch would win, so this order decides the mapping. Offsets 0
                    // to 13 are covered.
                    switch (value - LW.B(16))
                    {
                        case 0: return IW.Q(14432u);
                        case 1: return IW.Q(14483u);
                        // Uses IW.Q argument 3127, which also appears in the LW.B(24), LW.B(44)
                        // and LW.B(56) runs. All of those codes therefore return the same text.
                        case 2: return IW.Q(3127u);
                        case 3: return IW.Q(14540u);
                        case 4: return IW.Q(14605u);
                        case 5: return IW.Q(14753u);
                        case 6: return IW.Q(14792u);
                        case 7: return IW.Q(14849u);
                        case 8: return IW.Q(14926u);
                        case 9: return IW.Q(15007u);
                        case 10: return IW.Q(15108u);
                        case 11: return IW.Q(15173u);
                        case 12: return IW.Q(15248u);
                        case 13: return IW.Q(15359u);
                    }
                    // Last run of this inner branch, covering offsets 0 to 4 from LW.B(20).
                    switch (value - LW.B(20))
                    {
                        case 0: return IW.Q(19368u);
                        case 1: return IW.Q(19441u);
                        case 2: return IW.Q(19502u);
                        case 3: return IW.Q(19609u);
                        case 4: return IW.Q(19933u);
                    }
                    // A value not above LW.B(8) that matched none of the three runs ends here. It
                    // is never tried against the LW.B(24), LW.B(28) or LW.B(32) runs after this
                    // block.
                    return "";
                }
                // Values above LW.B(8) but not above LW.B(4) start here. Offsets 0 to 26 from
                // LW.B(24) are covered with no gaps.
                switch (value - LW.B(24))
                {
                    case 0: return IW.Q(20085u);
                    case 1: return IW.Q(20134u);
                    case 2: return IW.Q(3127u);
                    case 3: return IW.Q(20189u);
                    case 4: return IW.Q(20276u);
                    case 5: return IW.Q(20375u);
                    case 6: return IW.Q(20456u);
                    // Cases 7, 8 and 16 all use IW.Q argument 20511, so three distinct codes in
                    // this run share one text.
                    case 7: return IW.Q(20511u);
                    case 8: return IW.Q(20511u);
                    case 9: return IW.Q(20596u);
                    case 10: return IW.Q(20691u);
                    case 11: return IW.Q(20784u);
                    case 12: return IW.Q(20871u);
                    case 13: return IW.Q(20934u);
                    case 14: return IW.Q(21025u);
                    case 15: return IW.Q(21118u);
                    case 16: return IW.Q(20511u);
                    case 17: return IW.Q(21211u);
                    case 18: return IW.Q(21284u);
                    case 19: return IW.Q(21341u);
                    case 20: return IW.Q(21410u);
                    case 21: return IW.Q(21475u);
                    case 22: return IW.Q(21546u);
                    case 23: return IW.Q(21629u);
                    case 24: return IW.Q(21724u);
                    case 25: return IW.Q(21827u);
                    case 26: return IW.Q(21920u);
                }
                // Reached only when the LW.B(24) switch had no matching offset. Covers offsets 0
                // to 34 from LW.B(28); for example, value = LW.B(28) + 20 selects case 20.
                switch (value - LW.B(28))
                {
                    case 0: return IW.Q(15394u);
                    case 1: return IW.Q(15463u);
                    case 2: return IW.Q(15538u);
                    case 3: return IW.Q(15621u);
                    case 4: return IW.Q(15702u);
                    case 5: return IW.Q(15745u);
                    case 6: return IW.Q(15792u);
                    case 7: return IW.Q(15829u);
                    case 8: return IW.Q(15884u);
                    case 9: return IW.Q(15917u);
                    case 10: return IW.Q(15956u);
                    case 11: return IW.Q(15997u);
                    case 12: return IW.Q(16042u);
                    case 13: return IW.Q(16093u);
                    case 14: return IW.Q(16140u);
                    case 15: return IW.Q(16201u);
                    case 16: return IW.Q(16248u);
                    case 17: return IW.Q(16283u);
                    case 18: return IW.Q(16320u);
                    case 19: return IW.Q(16367u);
                    case 20: return IW.Q(16416u);
                    case 21: return IW.Q(16453u);
                    case 22: return IW.Q(16486u);
                    case 23: return IW.Q(16531u);
                    case 24: return IW.Q(16586u);
                    case 25: return IW.Q(16641u);
                    case 26: return IW.Q(16690u);
                    case 27: return IW.Q(16741u);
                    case 28: return IW.Q(16792u);
                    case 29: return IW.Q(16847u);
                    case 30: return IW.Q(16888u);
                    case 31: return IW.Q(16949u);
                    case 32: return IW.Q(17000u);
                    case 33: return IW.Q(17049u);
                    case 34: return IW.Q(17100u);
                }
                // Covers offsets 0 to 10 from LW.B(32). Case 10 uses IW.Q argument 14197, the same
                // as offset 2 of the LW.B(52) run further down, so both codes read the same.
                switch (value - LW.B(32))
                {
                    case 0: return IW.Q(12498u);
                    case 1: return IW.Q(12553u);
                    case 2: return IW.Q(12717u);
                    case 3: return IW.Q(12871u);
                    case 4: return IW.Q(12928u);
                    case 5: return IW.Q(13170u);
                    case 6: return IW.Q(13350u);
                    case 7: return IW.Q(13664u);
                    case 8: return IW.Q(13757u);
                    case 9: return IW.Q(13963u);
                    case 10: return IW.Q(14197u);
                }
                // Values in this part of the branch with no match in the three runs above end
                // here.
                return "";
            }
            // Values above LW.B(4) are split again. Those not above LW.B(36) try the runs based at
            // LW.B(40), LW.B(44) and LW.B(48). Those above it try the runs based at LW.B(52),
            // LW.B(56) and LW.B(60).
            if (value <= LW.B(36))
            {
                // Longest contiguous run in this method, offsets 0 to 58 from LW.B(40). For
                // example, value = LW.B(40) + 40 gives offset 40 and selects that case.
                switch (value - LW.B(40))
                {
                    case 0: return IW.Q(5804u);
                    case 1: return IW.Q(5913u);
                    case 2: return IW.Q(5992u);
                    case 3: return IW.Q(6047u);
                    case 4: return IW.Q(6241u);
                    case 5: return IW.Q(6330u);
                    case 6: return IW.Q(6403u);
                    case 7: return IW.Q(6442u);
                    case 8: return IW.Q(6497u);
                    case 9: return IW.Q(6641u);
                    case 10: return IW.Q(6686u);
                    case 11: return IW.Q(6818u);
                    case 12: return IW.Q(6911u);
                    case 13: return IW.Q(7038u);
                    case 14: return IW.Q(7119u);
                    case 15: return IW.Q(7194u);
                    case 16: return IW.Q(7269u);
                    case 17: return IW.Q(7368u);
                    case 18: return IW.Q(7534u);
                    case 19: return IW.Q(7595u);
                    case 20: return IW.Q(7722u);
                    case 21: return IW.Q(7910u);
                    case 22: return IW.Q(8098u);
                    case 23: return IW.Q(8157u);
                    case 24: return IW.Q(8202u);
                    case 25: return IW.Q(8303u);
                    case 26: return IW.Q(8410u);
                    case 27: return IW.Q(8535u);
                    case 28: return IW.Q(9081u);
                    case 29: return IW.Q(9114u);
                    case 30: return IW.Q(9209u);
                    case 31: return IW.Q(9320u);
                    case 32: return IW.Q(9441u);
                    case 33: return IW.Q(9552u);
                    case 34: return IW.Q(9633u);
                    case 35: return IW.Q(9722u);
                    case 36: return IW.Q(9781u);
                    case 37: return IW.Q(9882u);
                    case 38: return IW.Q(9957u);
                    case 39: return IW.Q(10038u);
                    case 40: return IW.Q(10105u);
                    case 41: return IW.Q(10369u);
                    case 42: return IW.Q(10432u);
                    case 43: return IW.Q(10499u);
                    case 44: return IW.Q(10568u);
                    case 45: return IW.Q(10629u);
                    case 46: return IW.Q(10688u);
                    case 47: return IW.Q(10818u);
                    case 48: return IW.Q(10877u);
                    case 49: return IW.Q(10954u);
                    case 50: return IW.Q(11031u);
                    case 51: return IW.Q(11112u);
                    case 52: return IW.Q(11169u);
                    case 53: return IW.Q(11236u);
                    case 54: return IW.Q(11293u);
                    case 55: return IW.Q(11360u);
                    case 56: return IW.Q(11429u);
                    case 57: return IW.Q(11508u);
                    case 58: return IW.Q(11563u);
                }
                // Covers only offsets 0 to 2 from LW.B(44), tried after the LW.B(40) run. Case 2
                // again returns IW.Q(3127u).
                switch (value - LW.B(44))
                {
                    case 0: return IW.Q(11636u);
                    case 1: return IW.Q(11687u);
                    case 2: return IW.Q(3127u);
                }
                // Covers offsets 0 to 7 from LW.B(48), the last switch for values in this branch.
                switch (value - LW.B(48))
                {
                    case 0: return IW.Q(21961u);
                    case 1: return IW.Q(22032u);
                    case 2: return IW.Q(22117u);
                    case 3: return IW.Q(22154u);
                    case 4: return IW.Q(22231u);
                    case 5: return IW.Q(22330u);
                    case 6: return IW.Q(22405u);
                    case 7: return IW.Q(22448u);
                }
                // No run in the LW.B(36) branch matched.
                return "";
            }
            // Reached when value is above both LW.B(4) and LW.B(36). Covers offsets 0 to 2 from
            // LW.B(52).
            switch (value - LW.B(52))
            {
                case 0: return IW.Q(14298u);
                case 1: return IW.Q(14353u);
                case 2: return IW.Q(14197u);
            }
            // Covers offsets 0 to 43 from LW.B(56). Cases 13 and 28 share IW.Q argument 3653, and
            // case 3 shares argument 3127 with earlier runs.
            switch (value - LW.B(56))
            {
                case 0: return IW.Q(2944u);
                case 1: return IW.Q(3001u);
                case 2: return IW.Q(3078u);
                case 3: return IW.Q(3127u);
                case 4: return IW.Q(3194u);
                case 5: return IW.Q(3235u);
                case 6: return IW.Q(3276u);
                case 7: return IW.Q(3319u);
                case 8: return IW.Q(3378u);
                case 9: return IW.Q(3437u);
                case 10: return IW.Q(3502u);
                case 11: return IW.Q(3567u);
                case 12: return IW.Q(3616u);
                case 13: return IW.Q(3653u);
                case 14: return IW.Q(3720u);
                case 15: return IW.Q(3779u);
                case 16: return IW.Q(3864u);
                case 17: return IW.Q(3929u);
                case 18: return IW.Q(4002u);
                case 19: return IW.Q(4057u);
                case 20: return IW.Q(4154u);
                case 21: return IW.Q(4247u);
                case 22: return IW.Q(4336u);
                // Offset 23 returns an empty string directly. Because it returns here, that value
                // is never tried against the LW.B(60) run below.
                case 23: return "";
                case 24: return IW.Q(4427u);
                case 25: return IW.Q(4548u);
                case 26: return IW.Q(4625u);
                case 27: return IW.Q(4704u);
                case 28: return IW.Q(3653u);
                case 29: return IW.Q(4785u);
                case 30: return IW.Q(4870u);
                case 31: return IW.Q(4943u);
                case 32: return IW.Q(5032u);
                case 33: return IW.Q(5101u);
                case 34: return IW.Q(5190u);
                case 35: return IW.Q(5227u);
                case 36: return IW.Q(5310u);
                case 37: return IW.Q(5363u);
                case 38: return IW.Q(5420u);
                case 39: return IW.Q(5499u);
                case 40: return IW.Q(5560u);
                case 41: return IW.Q(5621u);
                case 42: return IW.Q(5688u);
                case 43: return IW.Q(5747u);
            }
            // Last run, covering offsets 0 to 32 from LW.B(60). Anything left after it returns an
            // empty string.
            switch (value - LW.B(60))
            {
                case 0: return IW.Q(17135u);
                case 1: return IW.Q(17196u);
                case 2: return IW.Q(17253u);
                case 3: return IW.Q(17314u);
                case 4: return IW.Q(17377u);
                case 5: return IW.Q(17446u);
                case 6: return IW.Q(17519u);
                case 7: return IW.Q(17580u);
                case 8: return IW.Q(17625u);
                case 9: return IW.Q(17684u);
                case 10: return IW.Q(17753u);
                case 11: return IW.Q(17824u);
                case 12: return IW.Q(17877u);
                case 13: return IW.Q(17938u);
                case 14: return IW.Q(17999u);
                case 15: return IW.Q(18064u);
                case 16: return IW.Q(18123u);
                case 17: return IW.Q(18180u);
                case 18: return IW.Q(18245u);
                case 19: return IW.Q(18318u);
                case 20: return IW.Q(18379u);
                case 21: return IW.Q(18448u);
                case 22: return IW.Q(18525u);
                case 23: return IW.Q(18582u);
                case 24: return IW.Q(18657u);
                case 25: return IW.Q(18732u);
                case 26: return IW.Q(18819u);
                case 27: return IW.Q(18898u);
                case 28: return IW.Q(18989u);
                case 29: return IW.Q(19076u);
                case 30: return IW.Q(19147u);
                case 31: return IW.Q(19236u);
                case 32: return IW.Q(19317u);
            }
            // Final fallback for values above LW.B(36) that matched none of the three runs.
            return "";
        }

        /// <summary>
        /// Casts to int and tries two runs: raw values 0 to 12 directly, then offsets 0 to 5 from
        /// LW.B(64). Values matched by neither run, such as negative values, get an empty string.
        /// </summary>
        static public string getRFState(RF_STATE code)
        {
            int value = (int)code;
            // This first switch uses the value itself, so value 7 returns the case-7 text without
            // any LW.B call. Only values outside 0 to 12 reach the offset switch.
            switch (value)
            {
                case 0: return IW.Q(22529u);
                case 1: return IW.Q(22584u);
                case 2: return IW.Q(22653u);
                case 3: return IW.Q(22726u);
                case 4: return IW.Q(22831u);
                case 5: return IW.Q(22914u);
                case 6: return IW.Q(22987u);
                case 7: return IW.Q(23054u);
                case 8: return IW.Q(23119u);
                case 9: return IW.Q(23192u);
                case 10: return IW.Q(23265u);
                case 11: return IW.Q(23338u);
                case 12: return IW.Q(23411u);
            }
            // Example: value = LW.B(64) + 3 gives offset 3 and returns that case's text. Any value
            // that is also in 0 to 12 has already returned above, so the raw switch takes
            // precedence.
            switch (value - LW.B(64))
            {
                case 0: return IW.Q(23488u);
                case 1: return IW.Q(23591u);
                case 2: return IW.Q(23704u);
                case 3: return IW.Q(23777u);
                case 4: return IW.Q(23890u);
                case 5: return IW.Q(23991u);
            }
            // Neither run matched.
            return "";
        }

        /// <summary>
        /// Casts to int and uses the thresholds LW.B(68) and LW.B(84) to choose among three groups.
        /// Each group ends in offset switches or single-value equality tests. Some offsets inside
        /// covered runs return an empty string explicitly, so an empty result can come from a
        /// listed code as well as an unlisted one.
        /// </summary>
        static public string getTransError(TRANS_ERROR_CODE code)
        {
            int value = (int)code;
            // First group: values not above LW.B(68). They try the runs at LW.B(72) and LW.B(76),
            // then one equality test with LW.B(80).
            if (value <= LW.B(68))
            {
                // Covers offsets 0 to 5 from LW.B(72).
                switch (value - LW.B(72))
                {
                    case 0: return IW.Q(24078u);
                    case 1: return IW.Q(24125u);
                    case 2: return IW.Q(24172u);
                    case 3: return IW.Q(24225u);
                    case 4: return IW.Q(24268u);
                    case 5: return IW.Q(24329u);
                }
                // Covers offsets 0 to 7 from LW.B(76). Offset 4 has no text and returns an empty
                // string at once.
                switch (value - LW.B(76))
                {
                    case 0: return IW.Q(24380u);
                    case 1: return IW.Q(24433u);
                    case 2: return IW.Q(24464u);
                    case 3: return IW.Q(24515u);
                    case 4: return "";
                    case 5: return IW.Q(24572u);
                    case 6: return IW.Q(24597u);
                    case 7: return IW.Q(24622u);
                }
                // A single code tested by equality, for a value that matched neither run above.
                if (value == LW.B(80))
                    return IW.Q(24655u);
                return "";
            }
            // Second group: values above LW.B(68) but not above LW.B(84).
            if (value <= LW.B(84))
            {
                // Covers offsets 0 to 24 from LW.B(88), with offsets 5 to 15 mapped to an empty
                // string. For example, value = LW.B(88) + 10 returns an empty string here and is
                // never compared with LW.B(92).
                switch (value - LW.B(88))
                {
                    case 0: return IW.Q(24696u);
                    case 1: return IW.Q(24737u);
                    case 2: return IW.Q(24802u);
                    case 3: return IW.Q(24839u);
                    case 4: return IW.Q(24878u);
                    case 5: case 6: case 7: case 8: case 9: case 10:
                    case 11: case 12: case 13: case 14: case 15:
                        return "";
                    case 16: return IW.Q(24955u);
                    case 17: return IW.Q(25026u);
                    case 18: return IW.Q(25105u);
                    case 19: return IW.Q(25140u);
                    case 20: return IW.Q(25205u);
                    case 21: return IW.Q(25302u);
                    case 22: return IW.Q(25363u);
                    case 23: return IW.Q(25438u);
                    case 24: return IW.Q(25499u);
                }
                // Reached only when the offset from LW.B(88) was outside 0 to 24.
                if (value == LW.B(92))
                    return IW.Q(25574u);
                return "";
            }
            // Third group: values above LW.B(84). This equality test runs before the offset
            // switch, so a value equal to LW.B(96) returns here even if it also lies in the
            // LW.B(100) run.
            if (value == LW.B(96))
                return IW.Q(25605u);
            // Covers offsets 0 to 5 from LW.B(100).
            switch (value - LW.B(100))
            {
                case 0: return IW.Q(25640u);
                case 1: return IW.Q(25665u);
                case 2: return IW.Q(25696u);
                case 3: return IW.Q(25735u);
                case 4: return IW.Q(25774u);
                case 5: return IW.Q(25819u);
            }
            // Nothing in the third group matched.
            return "";
        }

        /// <summary>
        /// Largest lookup. It casts the RETURN_CODE to int and walks a tree of &lt;= comparisons
        /// against LW.B thresholds, up to five levels deep, so each value passes a few comparisons
        /// before reaching the switches and equality tests for its range. Leaves either switch on
        /// the offset from an LW.B base or compare the value with single LW.B results. Every leaf
        /// ends with an empty-string return, so unmatched values and several listed offsets yield
        /// an empty string.
        /// </summary>
        static public string getErrorString(RETURN_CODE code)
        {
            int value = (int)code;
            // Outermost split. Values not above LW.B(104) stay in this block. Larger values go to
            // the block that starts with the LW.B(348) comparison.
            if (value <= LW.B(104))
            {
                // Values not above LW.B(108) stay here. The rest of the LW.B(104) block continues
                // at the LW.B(228) comparison.
                if (value <= LW.B(108))
                {
                    // Values not above LW.B(112) are handled here. Values above it are decided by
                    // the LW.B(168) comparison.
                    if (value <= LW.B(112))
                    {
                        // Values not above LW.B(116) go deeper. Values above it split at
                        // LW.B(140).
                        if (value <= LW.B(116))
                        {
                            // Deepest split. Values not above LW.B(120) go to a switch on the raw
                            // value; the others get three equality tests.
                            if (value <= LW.B(120))
                            {
                                // Raw values 0 to 33 each have text and match without any offset.
                                // For instance, value 12 returns the case-12 text directly.
                                switch (value)
                                {
                                    case 0: return IW.Q(25870u);
                                    case 1: return IW.Q(25919u);
                                    case 2: return IW.Q(25966u);
                                    case 3: return IW.Q(26009u);
                                    case 4: return IW.Q(26058u);
                                    case 5: return IW.Q(26089u);
                                    case 6: return IW.Q(26146u);
                                    case 7: return IW.Q(26195u);
                                    case 8: return IW.Q(26240u);
                                    case 9: return IW.Q(26283u);
                                    case 10: return IW.Q(26330u);
                                    case 11: return IW.Q(26371u);
                                    case 12: return IW.Q(26408u);
                                    case 13: return IW.Q(26451u);
                                    case 14: return IW.Q(26480u);
                                    case 15: return IW.Q(26527u);
                                    case 16: return IW.Q(26574u);
                                    case 17: return IW.Q(26619u);
                                    case 18: return IW.Q(26654u);
                                    case 19: return IW.Q(26695u);
                                    case 20: return IW.Q(26770u);
                                    case 21: return IW.Q(26829u);
                                    case 22: return IW.Q(26900u);
                                    case 23: return IW.Q(26969u);
                                    case 24: return IW.Q(27036u);
                                    case 25: return IW.Q(27135u);
                                    case 26: return IW.Q(27170u);
                                    case 27: return IW.Q(27237u);
                                    case 28: return IW.Q(27290u);
                                    case 29: return IW.Q(27339u);
                                    case 30: return IW.Q(27410u);
                                    case 31: return IW.Q(27455u);
                                    case 32: return IW.Q(27504u);
                                    case 33: return IW.Q(27539u);
                                }
                                // A value in this branch outside 0 to 33 gets one more equality
                                // test before the empty fallback.
                                if (value == LW.B(124))
                                    return IW.Q(27596u);
                                return "";
                            }
                            // For values above LW.B(120) but not above LW.B(116), three single
                            // values are tested by equality in order, and the first match returns.
                            if (value == LW.B(128))
                                return IW.Q(27619u);
                            if (value == LW.B(132))
                                return IW.Q(27757u);
                            if (value == LW.B(136))
                                return IW.Q(27812u);
                            return "";
                        }
                        // Values above LW.B(116) and not above LW.B(112) split once more at
                        // LW.B(140).
                        if (value <= LW.B(140))
                        {
                            // Covers offsets 0 to 2 from LW.B(144), tried first in this leaf.
                            switch (value - LW.B(144))
                            {
                                case 0: return IW.Q(27931u);
                                case 1: return IW.Q(27950u);
                                case 2: return IW.Q(27981u);
                            }
                            // Covers offsets 0 to 5 from LW.B(148).
                            switch (value - LW.B(148))
                            {
                                case 0: return IW.Q(28018u);
                                case 1: return IW.Q(28071u);
                                case 2: return IW.Q(28219u);
                                case 3: return IW.Q(28254u);
                                case 4: return IW.Q(28283u);
                                case 5: return IW.Q(28338u);
                            }
                            // Covers offsets from LW.B(152) with gaps. Offsets 8 and 13, and any
                            // past 14, have no case and fall to the empty string. Case 7 uses IW.Q
                            // argument 12103, which is shared with codes in other branches and in
                            // getExtendedStatusCode.
                            switch (value - LW.B(152))
                            {
                                case 0: return IW.Q(28457u);
                                case 1: return IW.Q(28496u);
                                case 2: return IW.Q(28537u);
                                case 3: return IW.Q(28574u);
                                case 4: return IW.Q(28605u);
                                case 5: return IW.Q(28644u);
                                case 6: return IW.Q(28663u);
                                case 7: return IW.Q(12103u);
                                case 9: return IW.Q(28676u);
                                case 10: return IW.Q(28715u);
                                case 11: return IW.Q(28758u);
                                case 12: return IW.Q(28809u);
                                case 14: return IW.Q(28902u);
                            }
                            return "";
                        }
                        // For values above LW.B(140), one equality test comes first, then a long
                        // offset switch from LW.B(160).
                        if (value == LW.B(156))
                            return IW.Q(53494u);
                        // Covers offsets 0 to 145 from LW.B(160), and many stretches, such as 100
                        // to 143, return an empty string explicitly. Because those cases return, a
                        // matching value stops here. For example, value = LW.B(160) + 120 returns
                        // an empty string without being compared with LW.B(164).
                        switch (value - LW.B(160))
                        {
                            case 0: return IW.Q(34399u);
                            case 1: return IW.Q(28949u);
                            // Cases 2 and 3 use the same IW.Q arguments, 28574 and 28605, as cases
                            // 3 and 4 of the LW.B(152) run. Those pairs of codes therefore read
                            // the same.
                            case 2: return IW.Q(28574u);
                            case 3: return IW.Q(28605u);
                            case 4: return IW.Q(28990u);
                            case 5: return IW.Q(28676u);
                            case 6: return IW.Q(29027u);
                            case 7: return IW.Q(29074u);
                            case 8: return IW.Q(12103u);
                            case 9: return IW.Q(40219u);
                            case 10: return IW.Q(29111u);
                            case 11: return IW.Q(29138u);
                            case 12: return IW.Q(29233u);
                            case 13: return IW.Q(29280u);
                            case 14: return IW.Q(29395u);
                            case 15: return IW.Q(29436u);
                            case 16: return "";
                            case 17: return IW.Q(29469u);
                            case 18: return IW.Q(29572u);
                            case 19: return IW.Q(29706u);
                            case 20: return IW.Q(29753u);
                            case 21: return IW.Q(29820u);
                            case 22: return IW.Q(29879u);
                            case 23: return IW.Q(29962u);
                            case 24: return IW.Q(29997u);
                            case 25: return IW.Q(30094u);
                            case 26: return IW.Q(30131u);
                            case 27: return IW.Q(30305u);
                            case 28: return IW.Q(30463u);
                            case 29: case 30: case 31:
                                return "";
                            case 32: return IW.Q(30506u);
                            case 33: return IW.Q(30688u);
                            case 34: return IW.Q(30932u);
                            case 35: return IW.Q(30975u);
                            case 36: return IW.Q(31070u);
                            case 37: return IW.Q(31139u);
                            case 38: return IW.Q(31305u);
                            case 39: return IW.Q(31372u);
                            case 40: return IW.Q(31485u);
                            case 41: return IW.Q(31588u);
                            case 42: return IW.Q(31677u);
                            case 43: case 44: case 45: case 46: case 47:
                                return "";
                            case 48: return IW.Q(31744u);
                            case 49: return IW.Q(31831u);
                            case 50: return IW.Q(31952u);
                            case 51: return IW.Q(32073u);
                            case 52: return IW.Q(32104u);
                            case 53: return IW.Q(32139u);
                            case 54: return IW.Q(32196u);
                            case 55: case 56:
                                return "";
                            // Case 57 and case 68 both use IW.Q argument 32279.
                            case 57: return IW.Q(32279u);
                            case 58: return IW.Q(32296u);
                            case 59: return IW.Q(32377u);
                            case 60: return IW.Q(32450u);
                            case 61: return IW.Q(32527u);
                            case 62: case 63: case 64:
                                return "";
                            case 65: return IW.Q(32616u);
                            case 66: return IW.Q(32661u);
                            case 67: return IW.Q(32718u);
                            case 68: return IW.Q(32279u);
                            case 69: return IW.Q(32781u);
                            case 70: return IW.Q(32834u);
                            case 71: return IW.Q(32899u);
                            case 72: return IW.Q(32944u);
                            case 73: return IW.Q(32977u);
                            case 74: return IW.Q(33014u);
                            case 75: return IW.Q(33055u);
                            case 76: return IW.Q(33082u);
                            case 77: return IW.Q(33125u);
                            case 78: return IW.Q(33178u);
                            case 79: return IW.Q(33253u);
                            case 80: return IW.Q(33387u);
                            case 81: return IW.Q(33440u);
                            case 82: case 83: case 84:
                                return "";
                            case 85: return IW.Q(33652u);
                            case 86: return IW.Q(33705u);
                            case 87: return IW.Q(33816u);
                            case 88:
                                return "";
                            case 89: return IW.Q(33941u);
                            case 90: case 91: case 92: case 93: case 94: case 95:
                                return "";
                            case 96: return IW.Q(34050u);
                            case 97: return IW.Q(34089u);
                            case 98: return IW.Q(34108u);
                            case 99: return IW.Q(34143u);
                            case 100: case 101: case 102: case 103: case 104: case 105:
                            case 106: case 107: case 108: case 109: case 110: case 111:
                            case 112: case 113: case 114: case 115: case 116: case 117:
                            case 118: case 119: case 120: case 121: case 122: case 123:
                            case 124: case 125: case 126: case 127: case 128: case 129:
                            case 130: case 131: case 132: case 133: case 134: case 135:
                            case 136: case 137: case 138: case 139: case 140: case 141:
                            case 142: case 143:
                                return "";
                            case 144: return IW.Q(34192u);
                            case 145: return IW.Q(34255u);
                        }
                        // Tested only for values whose offset from LW.B(160) fell outside 0 to
                        // 145.
                        if (value == LW.B(164))
                            return IW.Q(34316u);
                        return "";
                    }
                    // Values above LW.B(112) and not above LW.B(108) branch on LW.B(168), then on
                    // LW.B(172).
                    if (value <= LW.B(168))
                    {
                        if (value <= LW.B(172))
                        {
                            // Covers offsets 0 to 4 from LW.B(176), tried first in this leaf.
                            switch (value - LW.B(176))
                            {
                                case 0: return IW.Q(34450u);
                                case 1: return IW.Q(48669u);
                                case 2: return IW.Q(48708u);
                                case 3: return IW.Q(48739u);
                                case 4: return IW.Q(48756u);
                            }
                            // Covers offsets 0 to 17 from LW.B(180). Offsets 4, 6, 8, 9, 11 and 14
                            // return an empty string explicitly. Case 2 uses IW.Q argument 40337,
                            // the same as offset 0 of the LW.B(588) run.
                            switch (value - LW.B(180))
                            {
                                case 0: return IW.Q(34493u);
                                case 1: return IW.Q(48811u);
                                case 2: return IW.Q(40337u);
                                case 3: return IW.Q(48872u);
                                case 4: return "";
                                case 5: return IW.Q(48923u);
                                case 6: return "";
                                case 7: return IW.Q(49093u);
                                case 8: case 9:
                                    return "";
                                case 10: return IW.Q(49152u);
                                case 11: return "";
                                case 12: return IW.Q(49249u);
                                case 13: return IW.Q(12103u);
                                case 14: return "";
                                case 15: return IW.Q(49300u);
                                case 16: return IW.Q(49331u);
                                case 17: return IW.Q(49392u);
                            }
                            // Covers offsets 0 to 4 from LW.B(184), the last run in this leaf.
                            switch (value - LW.B(184))
                            {
                                case 0: return IW.Q(49455u);
                                case 1: return IW.Q(49568u);
                                case 2: return IW.Q(49683u);
                                case 3: return IW.Q(49740u);
                                case 4: return IW.Q(49789u);
                            }
                            return "";
                        }
                        // For values above LW.B(172) but still not above LW.B(168), covers offsets
                        // 0 to 5 from LW.B(188), followed by two equality tests.
                        switch (value - LW.B(188))
                        {
                            case 0: return IW.Q(49838u);
                            case 1: return IW.Q(49913u);
                            case 2: return IW.Q(34558u);
                            case 3: return IW.Q(42011u);
                            case 4: return IW.Q(42034u);
                            case 5: return IW.Q(42067u);
                        }
                        if (value == LW.B(192))
                            return IW.Q(34704u);
                        if (value == LW.B(196))
                            return IW.Q(34870u);
                        return "";
                    }
                    // Values above LW.B(168) split here. Those not above LW.B(200) try offsets 0
                    // to 4 from LW.B(204) and then two equality tests; larger ones get three
                    // equality tests.
                    if (value <= LW.B(200))
                    {
                        switch (value - LW.B(204))
                        {
                            case 0: return IW.Q(53037u);
                            case 1: return IW.Q(53124u);
                            case 2: return IW.Q(53217u);
                            case 3: return IW.Q(53322u);
                            case 4: return IW.Q(53417u);
                        }
                        if (value == LW.B(208))
                            return IW.Q(42110u);
                        if (value == LW.B(212))
                            return IW.Q(38566u);
                        return "";
                    }
                    // Three equality tests in sequence for values above LW.B(200). The first that
                    // holds returns.
                    if (value == LW.B(216))
                        return IW.Q(38623u);
                    if (value == LW.B(220))
                        return IW.Q(38682u);
                    if (value == LW.B(224))
                        return IW.Q(38721u);
                    return "";
                }
                // Values above LW.B(108) but not above LW.B(104) are split at LW.B(228), LW.B(232)
                // and LW.B(236).
                if (value <= LW.B(228))
                {
                    if (value <= LW.B(232))
                    {
                        if (value <= LW.B(236))
                        {
                            // Covers offsets 0 to 6 from LW.B(240). Offset 1 returns an empty
                            // string explicitly.
                            switch (value - LW.B(240))
                            {
                                case 0: return IW.Q(35087u);
                                case 1: return "";
                                case 2: return IW.Q(42145u);
                                case 3: return IW.Q(42174u);
                                case 4: return IW.Q(42217u);
                                case 5: return IW.Q(42254u);
                                case 6: return IW.Q(42287u);
                            }
                            if (value == LW.B(244))
                                return IW.Q(35223u);
                            return "";
                        }
                        // For values above LW.B(236), two equality tests come before the offset
                        // switch. A value equal to LW.B(248) or LW.B(252) therefore returns here
                        // even if it also lies in the LW.B(256) run.
                        if (value == LW.B(248))
                            return IW.Q(35030u);
                        if (value == LW.B(252))
                            return IW.Q(35276u);
                        // Covers offsets from LW.B(256) in blocks with gaps: 0 to 8, 15 to 24, 31
                        // to 40, 47 to 49 and 51 to 56. Offsets in the gaps, such as 10 or 50, hit
                        // no case and return an empty string below.
                        switch (value - LW.B(256))
                        {
                            case 0: return IW.Q(42322u);
                            case 1: return IW.Q(42369u);
                            case 2: return IW.Q(42432u);
                            case 3: return IW.Q(42483u);
                            case 4: return IW.Q(42514u);
                            case 5: return IW.Q(42553u);
                            case 6: return IW.Q(42610u);
                            case 7: return IW.Q(42657u);
                            case 8: return IW.Q(42698u);
                            case 15: return IW.Q(42733u);
                            case 16: return IW.Q(42774u);
                            case 17: return IW.Q(42815u);
                            case 18: return IW.Q(42864u);
                            case 19: return IW.Q(42905u);
                            case 20: return IW.Q(42940u);
                            case 21: return IW.Q(42985u);
                            case 22: return IW.Q(43030u);
                            case 23: return IW.Q(43087u);
                            case 24: return IW.Q(43146u);
                            case 31: return IW.Q(43205u);
                            case 32: return IW.Q(43258u);
                            case 33: return IW.Q(43305u);
                            case 34: return IW.Q(43338u);
                            case 35: return IW.Q(43371u);
                            case 36: return IW.Q(43406u);
                            case 37: return IW.Q(43435u);
                            case 38: return IW.Q(43478u);
                            case 39: return IW.Q(43515u);
                            case 40: return IW.Q(43536u);
                            case 47: return IW.Q(43567u);
                            case 48: return IW.Q(43767u);
                            case 49: return IW.Q(43979u);
                            case 51: return IW.Q(44149u);
                            case 52: return IW.Q(44375u);
                            case 53: return IW.Q(44561u);
                            case 54: return IW.Q(44763u);
                            case 55: return IW.Q(44828u);
                            case 56: return IW.Q(44901u);
                        }
                        return "";
                    }
                    // Values above LW.B(232) and not above LW.B(260) try the runs at LW.B(264) and
                    // LW.B(268), then one equality test.
                    if (value <= LW.B(260))
                    {
                        // Covers offsets 0 to 15 from LW.B(264). Offsets 13 and 14 return an empty
                        // string explicitly.
                        switch (value - LW.B(264))
                        {
                            case 0: return IW.Q(35410u);
                            case 1: return IW.Q(35449u);
                            case 2: return IW.Q(35494u);
                            case 3: return IW.Q(35553u);
                            case 4: return IW.Q(35618u);
                            case 5: return IW.Q(35689u);
                            case 6: return IW.Q(35752u);
                            case 7: return IW.Q(35811u);
                            case 8: return IW.Q(35858u);
                            case 9: return IW.Q(35881u);
                            case 10: return IW.Q(35900u);
                            case 11: return IW.Q(35921u);
                            case 12: return IW.Q(35954u);
                            case 13: case 14:
                                return "";
                            case 15: return IW.Q(35991u);
                        }
                        // Covers offsets 0 to 8 from LW.B(268).
                        switch (value - LW.B(268))
                        {
                            case 0: return IW.Q(36016u);
                            case 1: return IW.Q(44976u);
                            case 2: return IW.Q(45009u);
                            case 3: return IW.Q(45052u);
                            case 4: return IW.Q(45089u);
                            case 5: return IW.Q(45136u);
                            case 6: return IW.Q(45187u);
                            case 7: return IW.Q(45248u);
                            case 8: return IW.Q(45271u);
                        }
                        if (value == LW.B(272))
                            return IW.Q(36107u);
                        return "";
                    }
                    // For values above LW.B(260), two equality tests run first, then offsets 0 to
                    // 2 from LW.B(284).
                    if (value == LW.B(276))
                        return IW.Q(36142u);
                    if (value == LW.B(280))
                        return IW.Q(38780u);
                    switch (value - LW.B(284))
                    {
                        case 0: return IW.Q(36263u);
                        case 1: return IW.Q(36419u);
                        case 2: return IW.Q(36605u);
                    }
                    return "";
                }
                // Values above LW.B(228) split at LW.B(288) and LW.B(292). The two lower leaves
                // each consist of three equality tests.
                if (value <= LW.B(288))
                {
                    if (value <= LW.B(292))
                    {
                        if (value == LW.B(296))
                            return IW.Q(36787u);
                        if (value == LW.B(300))
                            return IW.Q(36981u);
                        if (value == LW.B(304))
                            return IW.Q(37199u);
                        return "";
                    }
                    if (value == LW.B(308))
                        return IW.Q(37242u);
                    if (value == LW.B(312))
                        return IW.Q(37279u);
                    if (value == LW.B(316))
                        return IW.Q(37465u);
                    return "";
                }
                // Values above LW.B(288) and not above LW.B(320) try offsets 0 to 2 from
                // LW.B(324), then two equality tests.
                if (value <= LW.B(320))
                {
                    switch (value - LW.B(324))
                    {
                        case 0: return IW.Q(45310u);
                        case 1: return IW.Q(45355u);
                        case 2: return IW.Q(45394u);
                    }
                    if (value == LW.B(328))
                        return IW.Q(37649u);
                    if (value == LW.B(332))
                        return IW.Q(37768u);
                    return "";
                }
                // For values above LW.B(320), one equality test runs first, then offsets from
                // LW.B(340), then a last equality test.
                if (value == LW.B(336))
                    return IW.Q(37827u);
                // Covers offsets 0 to 22 from LW.B(340), and offsets 7 to 15 return an empty
                // string explicitly. So value = LW.B(340) + 9 ends here and never reaches the
                // LW.B(344) test.
                switch (value - LW.B(340))
                {
                    case 0: return IW.Q(45421u);
                    case 1: return IW.Q(45500u);
                    case 2: return IW.Q(45575u);
                    case 3: return IW.Q(45658u);
                    case 4: return IW.Q(45749u);
                    case 5: return IW.Q(45905u);
                    case 6: return IW.Q(46039u);
                    case 7: case 8: case 9: case 10: case 11:
                    case 12: case 13: case 14: case 15:
                        return "";
                    case 16: return IW.Q(46114u);
                    case 17: return IW.Q(46187u);
                    case 18: return IW.Q(46308u);
                    case 19: return IW.Q(46435u);
                    case 20: return IW.Q(46556u);
                    case 21: return IW.Q(46657u);
                    case 22: return IW.Q(46752u);
                }
                if (value == LW.B(344))
                    return IW.Q(37858u);
                return "";
            }
            // Upper half: values above LW.B(104). The tree splits at LW.B(348), LW.B(352),
            // LW.B(356) and LW.B(360) before reaching the leaves.
            if (value <= LW.B(348))
            {
                if (value <= LW.B(352))
                {
                    if (value <= LW.B(356))
                    {
                        // Lowest leaf of this half, made of two equality tests.
                        if (value <= LW.B(360))
                        {
                            if (value == LW.B(364))
                                return IW.Q(46884u);
                            if (value == LW.B(368))
                                return IW.Q(48418u);
                            return "";
                        }
                        // For values above LW.B(360), three runs are tried in order: offsets 0 to
                        // 7 from LW.B(372), 0 to 7 from LW.B(376), and 0 to 4 from LW.B(380).
                        switch (value - LW.B(372))
                        {
                            case 0: return IW.Q(12103u);
                            case 1: return IW.Q(47030u);
                            case 2: return IW.Q(47103u);
                            case 3: return IW.Q(47174u);
                            case 4: return IW.Q(47249u);
                            case 5: return IW.Q(47314u);
                            case 6: return IW.Q(47381u);
                            case 7: return IW.Q(47464u);
                        }
                        switch (value - LW.B(376))
                        {
                            case 0: return IW.Q(38883u);
                            case 1: return IW.Q(47543u);
                            case 2: return IW.Q(47648u);
                            case 3: return IW.Q(47711u);
                            case 4: return IW.Q(47816u);
                            case 5: return IW.Q(47891u);
                            case 6: return IW.Q(47968u);
                            case 7: return IW.Q(48033u);
                        }
                        switch (value - LW.B(380))
                        {
                            case 0: return IW.Q(38988u);
                            case 1: return IW.Q(48116u);
                            case 2: return IW.Q(48191u);
                            case 3: return IW.Q(48272u);
                            case 4: return IW.Q(48335u);
                        }
                        return "";
                    }
                    // For values above LW.B(356), there are two leaves of three equality tests
                    // each, split at LW.B(384).
                    if (value <= LW.B(384))
                    {
                        if (value == LW.B(388))
                            return IW.Q(39021u);
                        if (value == LW.B(392))
                            return IW.Q(39062u);
                        if (value == LW.B(396))
                            return IW.Q(39097u);
                        return "";
                    }
                    if (value == LW.B(400))
                        return IW.Q(39132u);
                    if (value == LW.B(404))
                        return IW.Q(39219u);
                    if (value == LW.B(408))
                        return IW.Q(39306u);
                    return "";
                }
                // Values above LW.B(352) split at LW.B(412), then at LW.B(416).
                if (value <= LW.B(412))
                {
                    if (value <= LW.B(416))
                    {
                        if (value == LW.B(420))
                            return IW.Q(39357u);
                        // Covers offsets 0 to 22 from LW.B(424), reached after the LW.B(420) test
                        // fails. Cases 6 and 7 share one IW.Q argument, as do cases 17 and 18.
                        // Offsets 4, 9 to 14 and 19 to 21 return an empty string explicitly.
                        switch (value - LW.B(424))
                        {
                            case 0: return IW.Q(39396u);
                            case 1: return IW.Q(39449u);
                            case 2: return IW.Q(39482u);
                            case 3: return IW.Q(39553u);
                            case 4: return "";
                            case 5: return IW.Q(39622u);
                            case 6: return IW.Q(39675u);
                            case 7: return IW.Q(39675u);
                            case 8: return IW.Q(39716u);
                            case 9: case 10: case 11: case 12: case 13: case 14:
                                return "";
                            case 15: return IW.Q(39771u);
                            case 16: return IW.Q(39814u);
                            case 17: return IW.Q(39865u);
                            case 18: return IW.Q(39865u);
                            case 19: case 20: case 21:
                                return "";
                            case 22: return IW.Q(39926u);
                        }
                        if (value == LW.B(428))
                            return IW.Q(39969u);
                        return "";
                    }
                    // For values above LW.B(416), one equality test runs first, then offsets 0 to
                    // 49 from LW.B(436), then offsets 0 to 2 from LW.B(440).
                    if (value == LW.B(432))
                        return IW.Q(40034u);
                    // Several stretches return an empty string explicitly: 2 to 6, 10 to 14, 27 to
                    // 30 and 39 to 46. Cases 19 and 20 share an argument. Case 47 reuses IW.Q
                    // argument 27596, the same as the LW.B(124) test in the first leaf of this
                    // method.
                    switch (value - LW.B(436))
                    {
                        case 0: return IW.Q(50680u);
                        case 1: return IW.Q(50711u);
                        case 2: case 3: case 4: case 5: case 6:
                            return "";
                        case 7: return IW.Q(50841u);
                        case 8: return IW.Q(50934u);
                        case 9: return IW.Q(51033u);
                        case 10: case 11: case 12: case 13: case 14:
                            return "";
                        case 15: return IW.Q(51090u);
                        case 16: return IW.Q(51157u);
                        case 17: return IW.Q(51192u);
                        case 18: return IW.Q(51241u);
                        case 19: return IW.Q(51272u);
                        case 20: return IW.Q(51272u);
                        case 21: return IW.Q(51319u);
                        case 22: return IW.Q(51364u);
                        case 23: return IW.Q(51423u);
                        case 24: return IW.Q(51484u);
                        case 25: return IW.Q(51705u);
                        case 26: return IW.Q(51724u);
                        case 27: case 28: case 29: case 30:
                            return "";
                        case 31: return IW.Q(51749u);
                        case 32: return IW.Q(51788u);
                        case 33: return IW.Q(51833u);
                        case 34: return IW.Q(51866u);
                        case 35: return IW.Q(51903u);
                        case 36: return IW.Q(51940u);
                        case 37: return IW.Q(51975u);
                        case 38: return IW.Q(52024u);
                        case 39: case 40: case 41: case 42:
                        case 43: case 44: case 45: case 46:
                            return "";
                        case 47: return IW.Q(27596u);
                        case 48: return IW.Q(52057u);
                        case 49: return IW.Q(52106u);
                    }
                    // Case 0 uses IW.Q argument 41327, the same as offset 0 of the LW.B(576) run,
                    // so the two codes read the same.
                    switch (value - LW.B(440))
                    {
                        case 0: return IW.Q(41327u);
                        case 1: return IW.Q(52149u);
                        case 2: return IW.Q(52224u);
                    }
                    return "";
                }
                // Values above LW.B(412) split here. Those not above LW.B(444) get three equality
                // tests. Larger values get one equality test, offsets 0 to 14 from LW.B(464), and
                // a final equality test.
                if (value <= LW.B(444))
                {
                    if (value == LW.B(448))
                        return IW.Q(51521u);
                    if (value == LW.B(452))
                        return IW.Q(51612u);
                    if (value == LW.B(456))
                        return IW.Q(40053u);
                    return "";
                }
                if (value == LW.B(460))
                    return IW.Q(40118u);
                // Offsets 7 and 11 return an empty string explicitly, which stops the search
                // before the LW.B(468) test.
                switch (value - LW.B(464))
                {
                    case 0: return IW.Q(50045u);
                    case 1: return IW.Q(50072u);
                    case 2: return IW.Q(50115u);
                    case 3: return IW.Q(50162u);
                    case 4: return IW.Q(50203u);
                    case 5: return IW.Q(50258u);
                    case 6: return IW.Q(50311u);
                    case 7: return "";
                    case 8: return IW.Q(50374u);
                    case 9: return IW.Q(50421u);
                    case 10: return IW.Q(50474u);
                    case 11: return "";
                    case 12: return IW.Q(50525u);
                    case 13: return IW.Q(50576u);
                    case 14: return IW.Q(50637u);
                }
                if (value == LW.B(468))
                    return IW.Q(48447u);
                return "";
            }
            // Values above LW.B(348) split at LW.B(472), LW.B(476), LW.B(480) and LW.B(508). Most
            // leaves here are chains of equality tests.
            if (value <= LW.B(472))
            {
                if (value <= LW.B(476))
                {
                    if (value <= LW.B(480))
                    {
                        if (value == LW.B(484))
                            return IW.Q(48476u);
                        // Covers offsets 0 to 2 from LW.B(488), checked between the LW.B(484) and
                        // LW.B(492) equality tests.
                        switch (value - LW.B(488))
                        {
                            case 0: return IW.Q(48511u);
                            case 1: return IW.Q(48538u);
                            case 2: return IW.Q(48561u);
                        }
                        if (value == LW.B(492))
                            return IW.Q(48592u);
                        return "";
                    }
                    if (value == LW.B(496))
                        return IW.Q(48625u);
                    if (value == LW.B(500))
                        return IW.Q(48646u);
                    if (value == LW.B(504))
                        return IW.Q(37943u);
                    return "";
                }
                if (value <= LW.B(508))
                {
                    if (value == LW.B(512))
                        return IW.Q(37992u);
                    if (value == LW.B(516))
                        return IW.Q(38025u);
                    if (value == LW.B(520))
                        return IW.Q(40278u);
                    return "";
                }
                if (value == LW.B(524))
                    return IW.Q(38066u);
                if (value == LW.B(528))
                    return IW.Q(38157u);
                if (value == LW.B(532))
                    return IW.Q(38188u);
                return "";
            }
            // Values above LW.B(472) and not above LW.B(536) split at LW.B(540) into two leaves of
            // three equality tests each.
            if (value <= LW.B(536))
            {
                if (value <= LW.B(540))
                {
                    if (value == LW.B(544))
                        return IW.Q(38219u);
                    if (value == LW.B(548))
                        return IW.Q(38272u);
                    if (value == LW.B(552))
                        return IW.Q(38305u);
                    return "";
                }
                if (value == LW.B(556))
                    return IW.Q(38360u);
                if (value == LW.B(560))
                    return IW.Q(38397u);
                if (value == LW.B(564))
                    return IW.Q(38525u);
                return "";
            }
            // Values above LW.B(536) and not above LW.B(568) go through three steps: an equality
            // test with LW.B(572), offsets 0 to 3 from LW.B(576) with offset 2 returning an empty
            // string, then an equality test with LW.B(580).
            if (value <= LW.B(568))
            {
                if (value == LW.B(572))
                    return IW.Q(38440u);
                switch (value - LW.B(576))
                {
                    case 0: return IW.Q(41327u);
                    case 1: return IW.Q(41378u);
                    case 2: return "";
                    case 3: return IW.Q(41425u);
                }
                if (value == LW.B(580))
                    return IW.Q(41561u);
                return "";
            }
            // Top of the range, for values above LW.B(568). Offsets 0 to 19 from LW.B(584) are
            // tried first; case 15 reuses IW.Q argument 39097 from the LW.B(396) test. Then come
            // offsets 0 to 11 from LW.B(588), then one equality test.
            switch (value - LW.B(584))
            {
                case 0: return IW.Q(52275u);
                case 1: return IW.Q(52334u);
                case 2: return IW.Q(52367u);
                case 3: return IW.Q(52400u);
                case 4: return IW.Q(52459u);
                case 5: return IW.Q(52486u);
                case 6: return IW.Q(52515u);
                case 7: return IW.Q(52548u);
                case 8: return IW.Q(52615u);
                case 9: return IW.Q(52650u);
                case 10: return IW.Q(52715u);
                case 11: return IW.Q(52752u);
                case 12: return IW.Q(52765u);
                case 13: return IW.Q(52824u);
                case 14: return IW.Q(52960u);
                case 15: return IW.Q(39097u);
                case 16: return IW.Q(41686u);
                case 17: return IW.Q(41824u);
                case 18: return IW.Q(41881u);
                case 19: return IW.Q(41928u);
            }
            switch (value - LW.B(588))
            {
                case 0: return IW.Q(40337u);
                case 1: return IW.Q(40378u);
                case 2: return IW.Q(40449u);
                case 3: return IW.Q(40522u);
                case 4: return IW.Q(40591u);
                case 5: return IW.Q(40662u);
                case 6: return IW.Q(40769u);
                case 7: return IW.Q(40892u);
                case 8: return IW.Q(40961u);
                case 9: return IW.Q(41022u);
                case 10: return IW.Q(41202u);
                case 11: return IW.Q(41263u);
            }
            if (value == LW.B(592))
                return IW.Q(41304u);
            // Final fallback for the highest range, reached when neither run nor the LW.B(592)
            // test matched.
            return "";
        }
    }
}

// CD.C unpacks the two manifest resources that EmbeddedResource.cs reads: "VP3300_device%" (ResourceConstants:
// Int32 little-endian at each offset) and "VP3300_device$" (ResourceStrings: length prefix, then UTF-16 bytes). The obfuscator's
// real cipher (key 97) is unknown, so the resources beside this file (VP3300_device.constants.gz / .strings.gz) are plain gzip.
// Their content is the table of VP3300_device/IDTech_device.SecureTask.cs, recovered by aligning it with its readable twins:
// GetDeviceCert2 with SelnoLor.SMFG.GetDeviceCert2; RALRINOR_SetKeysPKI, RALRINOR_KeyVerification, RunCommand with
// SelnoLor/RALRINOR.cs; Start/EndSecureTask with SelnoLor.UMFG/SMFG. Offsets not listed hold 0.
// Enum-valued entries hold the enums' current numbers (regenerate the resource if those enums are renumbered).
//   GetDeviceCert2: 14061=20 14069=4000 14073=0 14077=DEVICE_PROTOCOL_VIVOPAY 14081=1 14085=DEVICE_PROTOCOL_STANDARD_TRANSPARENT
//     14089=IDT_DEVICE_PX7 14093=1 14097=2 14113=0 14117=0 14133=9 14137=0 14141=10 14157=9 14161=0 14185=0 14189=RETURN_CODE_DO_FAIL
//     14193=0 14197=0 14201=0 14205=IDT_DEVICE_VP5300 14209=20 14261=IDT_DEVICE_VP5300 14289=11 14293=0 14297=11 14301=0 14305=5
//     14309=6 14317=8 14321=9 14329=11 14333=0 14337=11 14341=0
//     strings 1771="72" 1776="20" 1781="7230821166" 1753="AA" 1762="20" 1814="72"
//   RALRINOR_SetKeysPKI: 14345=0 14349=0 14353=128 14361=IDTECH_VIVOPAY; 1823="11" 1828="SET_KEY_SUCCESS." 1897="SET_KEY_FAIL.\r\n"
//     1987="CMDSTRING_FAIL." 2032="SET_KEY" 2049="SET_KEY_FAIL.\r\n" 292="\r\n"
//     1982="\r\n": room for 2 characters only; the twin's "\r\nError -> " is cut to them.
//   RALRINOR_KeyVerification: 14413=0 14417=0 14421=0 14425=512 14433=IDTECH_VIVOPAY 14457=0 14461=0 14465=1 14473=2 14477=3
//     14485=4 14489=5 14501=2 14505=0 14509=4 14513=0 14517=6 14521=0; 2114="07" 2119="Response Received:"
//     2196="KV failed with an incomplete response." 2289="Blank PEDkKvKaNonce" 2376="pedkKV = " 2395="pedkKA = " 2416="pedknonce = "
//     2453="KV success." 2514="KV failed with " 2601="unable to parse-incomplete response." 2767="COMMAND_BUILD_FAILURE."
//     2850="Sending " 2901="Waiting ...\r\n" 2958="KEY_VERIFICATION" 3014="KEY_VERIFY_SUCCESS." 3089="KEY_VERIFY_FAIL.\r\n"
//     2991="pedknonce =": room for 11 characters, the twin's "pedknonce = " loses its last space.
//   Start/EndSecureTask: 14541=10 14549=32 14553=0 14557=32 14565=10; 3170="" 3239="" (SCMD.START/ENDSECURETASK: no value in the code)
//   RunCommand: 14577=512; 3308=" OK" 3315="No response.\r\n" 3354=" Response:\r\n" (room for 3, 19 and 12 characters: the
//     twin's " SUCCESS.\r\n", "No response from device.\r\n", " Response Received:\r\n" do not fit)
//   ProcessSymmetricRALRINOR / device_startRALRINOR_Symmetric (no caller reaches them; twin RALRINORWeb/API.cs with CmdString,
//     which has no values): 3444="POST" 3473="89" 3600="89" 3737="89" (SuccessCode "89", PrinoLor/API.cs) 1191="0x" (as in
//     IDTech_device.Commands.cs) 3453="\"" (1 character; "" would make Replace throw) 3379="" 3456="" 3492="" 3583="" 3619="" 3636="";
//     14629=256 14633=256 14641=5000 14681=5000 14793=5000 (use only).
// 1771 is also the command byte of RALRINOR_SetKeysPKI/KeyVerification, whose twin sends "B9" there: the job path
// GetDeviceCert2 (twin "72") decides it.
using System.IO;
using System.IO.Compression;

namespace A
{
    /// <summary>
    /// Unpacks one manifest resource: C returns the whole decompressed payload as a single byte
    /// array, which the callers then slice.
    /// </summary>
    internal static class CD
    {
        /// <summary>
        /// s must hold gzip data positioned at its start. The result keeps the entire payload in
        /// memory.
        /// </summary>
        internal static byte[] C(long key, Stream s)
        {
            // Disposing the GZipStream also disposes s, so callers cannot read s again after this
            // returns.
            using (GZipStream z = new GZipStream(s, CompressionMode.Decompress))
            using (MemoryStream m = new MemoryStream())
            {
                // A stream that is not gzip makes the decompressor throw InvalidDataException. An
                // empty compressed payload yields a zero-length array.
                z.CopyTo(m);
                // ToArray copies only the bytes written, not the buffer's spare capacity.
                return m.ToArray();
            }
        }
    }
}

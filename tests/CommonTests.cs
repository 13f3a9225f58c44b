/*
 * Checks the static helpers of Common without a reader: command framing with its checksum, mapping
 * reader status pairs to RETURN_CODE, TLV encoding and parsing, FFE4 grouping, BCD conversion and
 * firmware version comparison. Each test calls the helpers directly and compares the result with
 * hand-worked bytes. No test depends on shared state or on call order.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace IDTechSDK.Tests
{
    public class CommonTests
    {
        [Fact]
        public void FrameCarriesHeaderCommandLengthDataAndCrc()
        {
            // CRC16-CCITT (poly 0x1021, init 0) of the 14 bytes before it, worked out bit by bit: 0x64D9, sent LSB first
            byte[] frame = Common.grsiP2Command(0x18, 0x01);
            // The frame is the header bytes, then command 0x18, subcommand 0x01, a two-byte data
            // length of 00 00 and the checksum, 16 bytes in all.
            Assert.Equal(new byte[] { 0x56, 0x69, 0x56, 0x4F, 0x74, 0x65, 0x63, 0x68, 0x32, 0x00, 0x18, 0x01, 0x00, 0x00, 0xD9, 0x64 }, frame);
            // Null and empty data must frame exactly like the two-argument overload, so neither
            // adds data bytes or changes the length field.
            Assert.Equal(frame, Common.grsiP2Command(0x18, 0x01, null));
            Assert.Equal(frame, Common.grsiP2Command(0x18, 0x01, ""));

            // Data is given as a hex string, so "00" becomes one byte and the frame grows from 16
            // to 17 bytes.
            byte[] withData = Common.grsiP2Command(0x04, 0x01, "00");
            Assert.Equal(17, withData.Length);
            // Skipping the 12 header, command and subcommand bytes leaves the length 00 01 written
            // high byte first, the single data byte 00, and the new checksum low byte first.
            Assert.Equal(new byte[] { 0x00, 0x01, 0x00, 0x62, 0x49 }, withData.Skip(12).ToArray());
        }

        [Fact]
        public void IdgStatusMapsToReturnCode()
        {
            // getIDGError works from the (frame byte, status) pair. 00/00 is success. A frame byte
            // of 00 puts the status under 0x3000, so 08 becomes 0x3008. A frame byte of 0x66 puts
            // it under 0x1000. An unrecognised frame byte such as 0x12 gives the exception error.
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, Common.getIDGError(0x00, 0x00));
            Assert.Equal((RETURN_CODE)0x3008, Common.getIDGError(0x00, 0x08));
            Assert.Equal((RETURN_CODE)0x1005, Common.getIDGError(0x66, 0x05));
            Assert.Equal(RETURN_CODE.RETURN_CODE_EXCEPTION_ERROR, Common.getIDGError(0x12, 0x05));
        }

        [Fact]
        public void TlvRoundTripsMultiByteTagsAndLongLengths()
        {
            string longValue = new string('A', 2 * 200);      // 200 bytes: length 81 C8
            var tags = new Dictionary<string, string> { { "9F02", "000000001000" }, { "5A", "4761739001010010" }, { "DFEE26", longValue } };
            byte[] tlv = Common.encodeTags(tags);
            Assert.Equal(new byte[] { 0x5A, 0x08 }, tlv.Take(2).ToArray());                    // sorted by tag
            // Offsets follow from the sorted order. 5A takes 2 + 8 = 10 bytes, so 9F02 starts at
            // 10. It takes 3 + 6 = 9 bytes, so DFEE26 starts at 19. Its length of 200 is above
            // 127, so it needs the two-byte form 81 C8.
            Assert.Equal(new byte[] { 0x9F, 0x02, 0x06 }, tlv.Skip(10).Take(3).ToArray());
            Assert.Equal(new byte[] { 0xDF, 0xEE, 0x26, 0x81, 0xC8 }, tlv.Skip(19).Take(5).ToArray());

            // Parsing the encoded stream must give back the same tag/value pairs; both sides are
            // sorted because dictionary order is not fixed.
            Dictionary<string, string> back = Common.processTLVUnencrypted(tlv, false);
            Assert.Equal(tags.OrderBy(t => t.Key), back.OrderBy(t => t.Key));

            var data = new IDTTransactionData();
            // With true as the last argument, processTLVStream keeps the raw stream byte for byte
            // in emv_unencryptedTags.
            Common.processTLVStream(tlv, ref data, true);
            Assert.Equal(tlv, data.emv_unencryptedTags);
            Assert.Null(Common.processTLVUnencrypted(tlv.Take(tlv.Length - 1).ToArray(), false));   // cut short

            // The string holds two FFE4 groups, each with its own length byte. The first carries
            // tag 9F06 with a five-byte AID, so the result has two entries and the AID is read
            // back under Common.AIDstring.
            byte[] groups = Common.getByteArray("FFE408" + "9F0605A000000003" + "00" + "FFE403" + "5F2A01");
            var byAid = Common.processTLVByFFE4(groups);
            Assert.Equal(2, byAid.Length);
            Assert.Equal("A000000003", byAid[0][Common.AIDstring]["9F06"]);
        }

        [Fact]
        public void BcdAndVersionCompare()
        {
            // BcdToDec reads each nibble as a decimal digit: 0x59 gives 5 × 10 + 9 = 59. DecToBcd
            // does the reverse, turning 47 into 0x47.
            Assert.Equal(59, Common.BcdToDec(0x59));
            Assert.Equal(0x47, Common.DecToBcd(47));
            // Traced part by part as numbers: 1 = 1, 01 = 1, then 009 < 10, so the first version
            // is earlier.
            Assert.True(Common.version1Earlier2("FW v1.01.009", "FW v1.1.10"));
            Assert.False(Common.version1Earlier2("FW_01.50.003", "FW_01.50.~"));      // '~' matches any number
        }
    }
}

using System.Collections.Generic;
using IDTechSDK.Stubs;
using Xunit;

namespace IDTechSDK.Tests
{
    [Collection("Reader")]
    public class CardTests
    {
        readonly ReaderFixture fx;
        public CardTests(ReaderFixture fx) { this.fx = fx; fx.Use(); }

        [Fact]
        public void Job7_ContactCardPowerOnSelectAndPowerOff()
        {
            fx.Reader.InsertCard(new ReaderStandIn.ChipCard
            {
                Atr = ReaderStandIn.Hex("3B02145091"),
                Applications = new Dictionary<string, string> { { "A0000000031010", "VISA" } }
            });
            byte[] atr = null, resp = null;
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, VP3300_icc.IDTech_icc.icc_powerOnICC(ref atr, 0));
            Assert.Equal("3B02145091", Common.getHexStringFromBytes(atr).ToUpper());
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, VP3300_icc.IDTech_icc.icc_exchangeAPDU("00A4040007A000000003101000", ref resp));
            Assert.EndsWith("500456495341" + "9000", Common.getHexStringFromBytes(resp).ToUpper());
            VP3300_icc.IDTech_icc.icc_exchangeAPDU("00A4040007A000000004101000", ref resp);
            Assert.Equal("6A82", Common.getHexStringFromBytes(resp).ToUpper());
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, VP3300_icc.IDTech_icc.icc_powerOffICC());
            fx.Reader.RemoveCard();
            Assert.Equal(RETURN_CODE.RETURN_CODE_NO_CARD, VP3300_icc.IDTech_icc.icc_powerOnICC(ref atr, 0));
        }
    }
}

using NorreTra.Common;
using Xunit;

namespace NorreTra.Tests
{
    /// <summary>
    /// The telnet replies are enum names (ToString). Several spellings of one code share its
    /// value, and the name sent must stay the one the clients know.
    /// </summary>
    public class ReplyTextTests
    {
        [Fact]
        public void EverySuccessSpellingIsOneCodeRepliedAsOk()
        {
            Assert.Equal(NorreTraResult.Ok, NorreTraResult.Success);
            Assert.Equal(NorreTraResult.Ok, NorreTraResult.NORRETRA_SUCCESS);
            Assert.Equal(NorreTraResult.Ok, NorreTraResult.API_SUCCESS);
            Assert.Equal("Ok", NorreTraResult.Success.ToString());
            Assert.Equal("Ok", NorreTraResult.NOERROR.ToString());
            Assert.Equal("LayoutNotFound", NorreTraResult.LayoutNotFound.ToString());
        }

        [Fact]
        public void StateSpellingsAreTwoValuesShownAsOffAndOn()
        {
            Assert.Equal(State.On, State.Enabled);
            Assert.Equal(State.Off, State.STATE_OFF);
            Assert.Equal("Off", State.Disabled.ToString());
            Assert.Equal("On", State.ON.ToString());
        }

        [Fact]
        public void EncoderSettingsKeepTheNamesSetEncoderMatches()
        {
            // SetEncoder compares the user's text with these names; the controller reads the
            // same settings back under its own spellings.
            Assert.Equal("ConstantBitRate", RateControlMode.Constant.ToString());
            Assert.Equal("PeakConstrainedVBR", RateControlMode.Variable.ToString());
            Assert.Equal("Hi444Pred", H264Profile.High444.ToString());
            Assert.Equal("LossLess", H264Profile.CQP.ToString());
            Assert.Equal(EncodingMode.LowLatency, EncodingMode.Fast);
        }

        [Fact]
        public void TransitionStatusFromTheControllerIsShownUnderItsName()
        {
            // The controller sets Running; the scheduler checks TRANSST_RUNNING; Transition shows it.
            Assert.Equal(TransitionStatus.Running, TransitionStatus.TRANSST_RUNNING);
            Assert.Equal("Running", TransitionStatus.TRANSST_RUNNING.ToString());
            Assert.Equal("Paused", TransitionStatus.TRANSST_PAUSED.ToString());
        }
    }
}

/*
 * Checks that the terms of use show on a first start over an empty main page, go away once
 * accepted, and stay hidden after a close and restart.
 */
using Xunit;

namespace Tests.App
{
    public class StartTests
    {
        [Fact]
        public void TermsShowUntilAcceptedThenNeverAgain()
        {
            // Built without Started(), so this test issues start itself and sees the first-run
            // state.
            var phone = new TestPhone();
            string first = phone.Run("start", "dump");
            Assert.Contains("FaceMASK.MainPage", first);
            Assert.Contains("TermsOfUse", first);
            Assert.Contains("There is no item here", first);

            string accepted = phone.Run("tap AcceptButton", "dump");
            Assert.DoesNotContain("TermsOfUse", accepted);

            string again = phone.Run("close", "start", "dump");
            Assert.Contains("FaceMASK.MainPage", again);
            Assert.DoesNotContain("TermsOfUse", again);
        }
    }
}

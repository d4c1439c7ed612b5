/*
 * Tests the settings, about and help pages by driving a TestPhone with command scripts. Each test
 * taps controls by name or by screen point, then reads back page dumps, PhoneOutput lines or
 * SettingsFile state. The first test sets the process-wide culture, so its checks depend on the
 * app applying the saved language again when it starts.
 */
using System.Globalization;
using System.Linq;
using UIFramework.Framework;
using WindowsPhone.Host;
using Xunit;

namespace Tests.App
{
    public class SettingsTests
    {
        [Fact]
        public void LanguagePickSurvivesCloseAndStartAndAutoFallsBack()
        {
            // Captured before any language pick, so the auto fallback at the end can be compared
            // with the culture the test process began in.
            CultureInfo startup = CultureInfo.CurrentUICulture;
            var phone = new TestPhone().Started();
            string page = phone.Run("tap SettingButton", "dump");
            Assert.Contains("FaceMASK.SettingPage", page);
            Assert.Contains("#LanguageAuto", page);
            Assert.Contains("#Language_en", page);

            // Closing right after the pick means the next start must read it back from the
            // settings file, not from memory.
            phone.Run("tap Language_en", "close");
            // A new start begins in another culture, as a new process would.
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
            phone.Run("start");
            // On start the saved pick is restored and applied to both the current and the UI
            // culture, replacing the invariant culture set above.
            Assert.Equal("en", SettingsFile.Culture.Name);
            Assert.Equal("en", CultureInfo.CurrentCulture.Name);
            Assert.Equal("en", CultureInfo.CurrentUICulture.Name);

            phone.Run("tap SettingButton", "tap LanguageAuto");
            // Choosing auto clears the stored culture to null and returns the UI culture to the
            // one captured at the start.
            Assert.Null(SettingsFile.Culture);
            Assert.Equal(startup.Name, CultureInfo.CurrentUICulture.Name);
            Assert.Contains("FaceMASK.MainPage", phone.Run("back", "dump"));
        }

        [Fact]
        public void AboutStartsOneReviewUntilUnloadedAndTheEmail()
        {
            var phone = new TestPhone().Started();
            Assert.Contains("FaceMASK.About", phone.Run("tap AboutButton", "dump"));

            // "rate this app" is the first button under the title (0,40 480x20).
            phone.Run("tap 240 50", "tap 240 50", "tap emailus");
            // The same point is tapped twice, yet only one review task is logged before the email
            // task.
            Assert.Equal(
                new[]
                {
                    "MarketplaceReviewTask: the app's review page in the Store",
                    "EmailComposeTask: to feedback@facemask.example, subject \"Face Mask Feedback\"",
                },
                PhoneOutput.Lines);

            Assert.Contains("FaceMASK.MainPage", phone.Run("back", "dump"));
            // Leaving with back and opening About again lets the same tap start a second review,
            // giving a count of 2.
            phone.Run("tap AboutButton", "tap 240 50");
            Assert.Equal(2, PhoneOutput.Lines.Count(l => l.StartsWith("MarketplaceReviewTask")));
        }

        [Fact]
        public void HelpIsAnEmptyGrid()
        {
            var phone = new TestPhone().Started();
            string help = phone.Run("tap HelpButton", "dump");
            Assert.Contains("FaceMASK.Help", help);
            // The help dump ends with the layout root grid at the full 480x800 view size and
            // nothing under it.
            Assert.EndsWith("Grid #LayoutRoot (0,0 480x800)", help.TrimEnd());
            Assert.Contains("FaceMASK.MainPage", phone.Run("back", "dump"));
        }
    }
}

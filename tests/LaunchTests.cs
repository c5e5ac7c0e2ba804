using Android.StandIn;
using Android.Widget;
using Tajpset.Host;
using Xunit;

// The stand-in device and MessagingCenter hold static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tajpset.Tests
{
    public class LaunchTests
    {
        [Fact]
        public void AllowingEverything_OpensTheMainScreen()
        {
            Program.Start(34);
            Device.AllFilesAccess = true;
            Device.Back();
            Device.Answer(Answer.Allow);

            var main = Assert.IsType<MainActivity>(Device.Screens[^1]);
            Assert.Equal("Tajpset", main.SupportActionBar.Title);
            Assert.Equal("識別番号：" + Device.AndroidId.ToUpperInvariant(), main.FindViewById<TextView>(Resource.Id.textSerialNumber).Text);
            Assert.Equal("(1.0)", main.FindViewById<TextView>(Resource.Id.textVersion).Text);
        }
    }
}

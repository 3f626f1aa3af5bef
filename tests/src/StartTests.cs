/*
 * Launches MainActivity and checks what it shows before any tag is read: the toolbar title and
 * subtitle, colours parsed from hex extras written with or without "#", and the version text. It
 * also checks that the launch starts LogService, and that a launch without a command finishes at
 * once with no result.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using PrineVio.NFC.Droid.App;
using PrineVio.NFC.Droid.App.Services;
using Xunit;
using static PrineVio.NFC.Tests.Host;

namespace PrineVio.NFC.Tests
{
    /// <summary>
    /// What a launch shows before any tag, and the launch without a command.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void ALaunchShowsItsTitlePartnerColoursAndVersionLineAndStartsTheLogUpload()
        {
            var logService = new Intent(Application.Context, typeof(LogService));
            // Stopping the service first means the final StopService can only return true if the
            // launch started the service again.
            Application.Context.StopService(logService);
            var activity = Launch(Intent("Identify").PutExtra(Key(Extra.LockData), Locks.CommonLockData()).PutExtra(Key(Extra.ToolbarTitle), "Behälter prüfen")
                .PutExtra(Key(Extra.PartnerKey), "P1").PutExtra(Key(Extra.BackgroundColor), "1E5AA0").PutExtra(Key(Extra.ForegroundColor), "#FFFFFF").PutExtra(Key(Extra.AccentColor), "FFC107"));

            var toolbar = activity.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            Assert.Equal("Behälter prüfen", toolbar.Title);
            // The subtitle is a keyed prefix followed by the partner key.
            Assert.Equal(Key(-1132514126) + "P1", toolbar.Subtitle);
            Assert.Equal(Color.ParseColor("#1E5AA0"), activity.Window.StatusBarColor);
            Assert.Equal(Color.ParseColor("#1E5AA0"), toolbar.BackgroundColor);
            Assert.Equal(Key(-1132513238), activity.FindViewById<TextView>(Resource.Id.version).Text);
            Assert.False(activity.IsFinishing);
            Assert.True(Application.Context.StopService(logService));
        }

        [Fact]
        public void ALaunchWithoutACommandEndsAtOnceWithoutAResult()
        {
            // A bare intent carries no command.
            var activity = Launch(new Intent());

            Assert.True(activity.IsFinishing);
            Assert.Null(activity.ResultData);
        }
    }
}

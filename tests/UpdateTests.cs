/*
 * Tests the update button: a temporary assets folder holds a System and a Sounds tree, Tap opens
 * the main screen with those assets and clicks, and the resulting dialog's message and spinner are
 * read. Device.Loop lets time pass until a condition holds or the milliseconds run out, and it
 * returns whether the condition held. Afterwards the destination folders are compared with the
 * assets. Dispose deletes the assets and every top folder that Make created.
 */
using Android.StandIn;
using Android.Views;
using Android.Widget;
using Xunit;

namespace Tajpset.Tests
{
    public class UpdateTests : IDisposable
    {
        const string SystemFiles = "/storage/emulated/0/Trimble Data/System Files";
        const string Sounds = "/storage/emulated/0/Trimble Data/Languages/Japanese/Sounds";
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a fresh assets folder.
        /// </summary>
        readonly string assets = Directory.CreateTempSubdirectory().FullName;
        readonly List<string> made = new();

        public UpdateTests()
        {
            // sub/c.txt sits in a subfolder, which Files leaves out of the comparison.
            foreach (var file in new[] { "System/a.txt", "System/b.txt", "System/sub/c.txt", "Sounds/x.wav", "Sounds/y.wav" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(assets, file)));
                File.WriteAllText(Path.Combine(assets, file), file);
            }
        }

        public void Dispose()
        {
            // Where(Directory.Exists) skips folders that are already gone, and the deletes are
            // recursive.
            foreach (var folder in made.Append(assets).Where(Directory.Exists))
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Both helpers give null when no dialog is open.
        /// </summary>
        static string Message => Device.Dialogs.SingleOrDefault()?.FindViewById<TextView>(Resource.Id.messageView).Text;

        static ViewStates? Spinner => Device.Dialogs.SingleOrDefault()?.FindViewById<ProgressBar>(Resource.Id.progressBar).Visibility;

        /// <summary>
        /// Make walks up to the highest missing ancestor. For example, after SystemFiles exists,
        /// Make(Sounds) stops at Trimble Data/Languages, because Trimble Data exists, and records
        /// Languages.
        /// </summary>
        void Make(string folder)
        {
            var top = folder;
            while (!Directory.Exists(Path.GetDirectoryName(top)))
            {
                top = Path.GetDirectoryName(top);
            }
            // A folder that already existed is never recorded, so Dispose leaves it alone.
            if (!Directory.Exists(top))
            {
                made.Add(top);
            }
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// Files are sorted by path so that the two sequences line up.
        /// </summary>
        static IEnumerable<string> Files(string folder) =>
            Directory.GetFiles(folder).Order().Select(f => Path.GetFileName(f) + ":" + File.ReadAllText(f));

        void Tap() => LaunchTests.OpenMain(assets).FindViewById<Button>(Resource.Id.button).PerformClick();

        [Fact]
        public void Update_CopiesBothFolders_ThenShowsDone_AndCloses()
        {
            Make(SystemFiles);
            Make(Sounds);
            // A longer file already in place shows that the copy replaces it whole, with no
            // leftover bytes.
            File.WriteAllText(Path.Combine(SystemFiles, "a.txt"), "an older and longer file");
            Tap();

            Assert.Equal(("アップデート中...", ViewStates.Visible), (Message, Spinner));
            Assert.True(Device.Loop(() => Message == "完了しました。", 5000));
            Assert.Equal(ViewStates.Invisible, Spinner);
            // The dialog closes by itself after showing the result.
            Assert.True(Device.Loop(() => Device.Dialogs.Count == 0, 5000));
            Assert.Equal(Files(Path.Combine(assets, "System")), Files(SystemFiles));
            Assert.Equal(Files(Path.Combine(assets, "Sounds")), Files(Sounds));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Update_WithADestinationMissingOrUnwritable_ShowsFailed_AndStillCopiesTheOther(bool unwritable)
        {
            // When unwritable is false, SystemFiles is never made, so that destination is missing.
            Make(Sounds);
            if (unwritable)
            {
                // A folder where a file goes cannot be opened for writing.
                Make(Path.Combine(SystemFiles, "a.txt"));
            }
            Tap();

            Assert.True(Device.Loop(() => Message == "失敗しました。", 5000));
            Assert.True(Device.Loop(() => Device.Dialogs.Count == 0, 5000));
            // The Sounds copy completes even though the System copy failed.
            Assert.Equal(Files(Path.Combine(assets, "Sounds")), Files(Sounds));
        }

        [Fact]
        public void WhilePaused_TheDialogStaysAsItWas_AndResumeAppliesTheLatestState()
        {
            Make(SystemFiles);
            Make(Sounds);
            Tap();

            // The result comes about two seconds after the tap, the closing two seconds later.
            Device.Pause();
            // Looping on false just lets three seconds pass while the dialog is paused.
            Device.Loop(() => false, 3000);
            Assert.Equal("アップデート中...", Message);
            Device.Resume();
            // Resume shows the result that arrived during the pause.
            Assert.Equal("完了しました。", Message);

            Device.Pause();
            Device.Loop(() => false, 3000);
            Assert.Equal("完了しました。", Message);
            Device.Resume();
            // The close that came due during the second pause takes effect on resume.
            Assert.Empty(Device.Dialogs);
        }
    }
}

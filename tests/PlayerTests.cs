/*
 * Drives a live MainForm through its buttons and reads its private graph by reflection to check
 * states and results. xUnit creates a new instance for each test, so each test gets its own form
 * and its own temporary folder, and Dispose removes both. Songs are silent WAV files written by
 * WriteWav, and PumpUntil runs the message loop so that end-of-song handling can reach the form
 * while a test waits.
 */
namespace DShowPlay.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;

    using DShowCAC;
    using Xunit;

    /// <summary>
    /// The player's jobs through MainForm, under Xvfb with the ole32 stand-in from stubs/
    /// </summary>
    public class PlayerTests : IDisposable
    {
        #region helpers

        readonly MainForm _form = new MainForm();

        readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public PlayerTests()
        {
            Directory.CreateDirectory(_dir);
            _form.Show();
        }

        public void Dispose()
        {
            if (!_form.IsDisposed)
                _form.Close();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// The search goes through nested controls and takes the first match; a name that matches
        /// nothing throws instead of returning null.
        /// </summary>
        Control Find(string name)
        {
            return _form.Controls.Find(name, true)[0];
        }

        SoundGraph Graph
        {
            // The field name must match the form's private field exactly, or GetField returns null
            // and the getter throws.
            get { return (SoundGraph)typeof(MainForm).GetField("_soundGraph", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_form); }
        }

        bool Locked
        {
            // Locked is true only when all three controls are disabled, so a single one left
            // enabled counts as unlocked.
            get { return !Find("comboDeviceOut").Enabled && !Find("textFilePath").Enabled && !Find("btnFiler").Enabled; }
        }

        /// <summary>
        /// What btnFiler_Click does once the dialog answers OK
        /// </summary>
        bool Open(string path)
        {
            // The graph is stopped first, as before a new file is loaded, and the private
            // RenderSongFile is then called directly to skip the file dialog.
            Graph.StopAndExit();
            typeof(MainForm).GetMethod("RenderSongFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_form, new object[] { path });
            return Graph.IsRenderFile();
        }

        void Click(string name)
        {
            ((Button)Find(name)).PerformClick();
        }

        /// <summary>
        /// Runs the message loop until the condition holds or the time is up
        /// </summary>
        static bool PumpUntil(Func<bool> condition, int milliseconds)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (!condition() && stopwatch.ElapsedMilliseconds < milliseconds)
            {
                // DoEvents lets queued window messages run, so the form can react to the end of a
                // song while the test waits.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // The condition is checked once more after the loop, so a condition that turns true
            // right at the deadline still counts as met.
            return condition();
        }

        /// <summary>
        /// A silent 8 kHz 16-bit mono WAV file of the given length
        /// </summary>
        string WriteWav(string name, double seconds)
        {
            string path = Path.Combine(_dir, name);
            // With 8000 samples per second at 2 bytes each, one second takes 16000 bytes; for
            // example, 0.5 s gives 8000 data bytes.
            int dataBytes = (int)(seconds * 16000);
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write("RIFF".ToCharArray());
                // The RIFF size counts everything after its own 8-byte header: 4 for "WAVE", 24
                // for the fmt chunk and 8 for the data header, which makes 36 plus the data.
                writer.Write(36 + dataBytes);
                writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16);
                // The fields are PCM format 1, one channel, 8000 Hz, 16000 bytes per second, a
                // 2-byte block and 16 bits per sample.
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(8000);
                writer.Write(16000);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write("data".ToCharArray());
                writer.Write(dataBytes);
                // For 16-bit PCM, zero bytes are silence.
                writer.Write(new byte[dataBytes]);
            }
            return path;
        }

        #endregion

        [Fact]
        public void StartCreatesTheGraphAndExitClosesTheForm()
        {
            Assert.NotNull(Graph);
            Assert.Equal(FilterState.Stopped, Graph.GetState());

            Click("btnExit");

            Assert.True(_form.IsDisposed);
        }

        [Fact]
        public void OpenRendersAWavFileAndRefusesAMissingOne()
        {
            // The open after the failed one succeeds too, which shows a refused file leaves the
            // graph ready for the next.
            Assert.True(Open(WriteWav("song.wav", 1)));
            Assert.False(Open(Path.Combine(_dir, "missing.wav")));
            Assert.True(Open(WriteWav("next.wav", 1)));
        }

        [Fact]
        public void PlayLocksTheControlsAndStopUnlocksThem()
        {
            Open(WriteWav("song.wav", 1));

            Click("btnPlay");
            Assert.True(Locked);
            Assert.Equal(FilterState.Running, Graph.GetState());

            Click("btnStop");
            Assert.False(Locked);
            Assert.Equal(FilterState.Stopped, Graph.GetState());
        }

        [Fact]
        public void EndOfTheSongStopsAndUnlocksByItself()
        {
            Open(WriteWav("song.wav", 0.5));

            Click("btnPlay");

            Assert.True(PumpUntil(() => !Locked, 5000));
            Assert.Equal(FilterState.Stopped, Graph.GetState());
        }

        [Fact]
        public void RewindPlaysTheWholeSongAgain()
        {
            Open(WriteWav("song.wav", 1));
            Click("btnPlay");
            Assert.True(PumpUntil(() => !Locked, 5000));

            // At the end, Play completes at once.
            Click("btnPlay");
            // Play at the end of the song finishes at once, because the position stays at the end
            // until it is rewound.
            Assert.True(PumpUntil(() => !Locked, 500));

            Click("btnRewind");
            Click("btnPlay");
            // After Rewind, a 1-second song must still be playing 700 ms later, which shows it
            // restarted from the beginning.
            Assert.False(PumpUntil(() => !Locked, 700));
            Assert.True(PumpUntil(() => !Locked, 5000));
        }

        [Fact]
        public void WindowsMediaFilesGoThroughTheAsfReader()
        {
            // An ASF Header Object with no header objects in it
            string asf = Path.Combine(_dir, "clip.WMA");
            byte[] header = new byte[30];
            new Guid("75b22630-668e-11cf-a6d9-00aa0062ce6c").ToByteArray().CopyTo(header, 0);
            // Byte 16, right after the 16-byte identifier, gets 30, the array's own length.
            header[16] = 30;
            File.WriteAllBytes(asf, header);

            Assert.True(Open(asf));
            // A WAV file renamed to .wma is refused, which shows the extension alone decides that
            // the ASF reader is used.
            Assert.False(Open(WriteWav("wave.wma", 1)));

            // Without the reader the file is refused.
            Environment.SetEnvironmentVariable("OLE32_STANDIN_UNREGISTERED", "WMAsfReader");
            try
            {
                Assert.False(Open(asf));
            }
            finally
            {
                // The variable is cleared in finally so later tests see the reader again even when
                // the assertion fails.
                Environment.SetEnvironmentVariable("OLE32_STANDIN_UNREGISTERED", null);
            }
        }

        [Fact]
        public void IsWindowsMediaFileIgnoresTheCaseOfTheExtension()
        {
            Assert.True(Graph.IsWindowsMediaFile("SONG.WMA"));
            Assert.True(Graph.IsWindowsMediaFile("clip.wmv"));
            Assert.False(Graph.IsWindowsMediaFile("song.wav"));
            // A name with no extension doesn't count as a Windows Media file.
            Assert.False(Graph.IsWindowsMediaFile("song"));
        }
    }
}

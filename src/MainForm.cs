/*
 * Runs the player window: on load it fills the device combo and creates one SoundGraph, which the
 * handlers use for the rest of the form's life, and on closing it releases both. Choosing a file
 * stops and releases any previous graph, then builds a new one for that file and registers the
 * form's handle for graph event messages. Play, Stop and Rewind drive the graph, and WndProc
 * routes WM_GRAPHNOTIFY to OnGraphNotify, which stops playback once the graph reports an end.
 * Device and file controls are disabled by StartProc and re-enabled by StopProc.
 */
namespace DShowPlay
{
    using System;
    using System.Runtime.InteropServices.ComTypes;
    using System.Windows.Forms;

    using DShowCAC;

    /// <summary>
    /// MainForm
    /// </summary>
    public partial class MainForm : Form
    {
        #region variables

        /// <summary>
        /// Stays null until MainForm_Load runs; every handler dereferences it.
        /// </summary>
        SoundGraph _soundGraph = null;

        #endregion

        #region methods

        /// <summary>
        /// Constructor
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Load form
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">EventArgs</param>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // Skips device enumeration and COM graph creation when the form is hosted by the
            // designer.
            if (this.DesignMode) return;

            comboDeviceOut.InitComboBox();

            _soundGraph = new SoundGraph();
        }

        /// <summary>
        /// Close form
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">EventArgs</param>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.DesignMode) return;

            // Releases the device monikers before the graph is torn down.
            comboDeviceOut.ExitComboBox();

            // StopAndExit catches its own exceptions, so closing continues even if stopping fails.
            _soundGraph.StopAndExit();
        }

        /// <summary>
        /// WndProc
        /// </summary>
        /// <param name="m">inputed Message</param>
        protected override void WndProc(ref Message m)
        {
            int iMsg = m.Msg;

            switch (iMsg)
            {
                // Posted by the filter graph once SetNotifyWindow has registered this form's
                // handle.
                case SoundGraph.WM_GRAPHNOTIFY:
                    OnGraphNotify(m.WParam, m.LParam);
                    break;
                default:
                    break;
            }
            // Called for every message, including WM_GRAPHNOTIFY, so default processing still
            // runs.
            base.WndProc(ref m);
        }

        #region ui related

        /// <summary>
        /// Select File
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">EventArgs</param>
        private void btnFiler_Click(object sender, EventArgs e)
        {
            // 音楽ファイルを開く処理
            openFileDialog.DefaultExt = ".mp3";

            // An empty value lets the dialog choose its own starting folder.
            openFileDialog.InitialDirectory = "";

            // Each entry is a description|pattern pair; with the default FilterIndex of 1, the WMA
            // entry is shown first.
            openFileDialog.Filter =
                "Windows Audio (*.wma)|*.wma|" +
                "MP3 audio (*.mp3)|*.mp3|" +
                "WAV audio (*.wav)|*.wav|" +
                "AU audio (*.au)|*.au|" +
                "AIFF audio (*.aif)|*.aif|" +
                "SND audio (*.snd)|*.snd|" +
                "MPEG audio (*.mpa)|*.mpa|" +
                "MPEG audio (*.mp1)|*.mp1|" +
                "MPEG audio (*.mp2)|*.mp2|" +
                "MIDI (*.mid)|*.mid|" +
                "MIDI (*.midi)|*.midi|" +
                "MIDI (*.rmi)|*.rmi|" +
                "All Files (*.*)|*.*";

            // Clears the designer-set name so the dialog opens with an empty file box.
            openFileDialog.FileName = "";

            if (DialogResult.OK == openFileDialog.ShowDialog())
            {
                textFilePath.Text = openFileDialog.FileName;
                // The old graph must be stopped and released first, because RenderSongFile returns
                // without work while a file is rendered or the state is not Stopped.
                _soundGraph.StopAndExit();
                RenderSongFile(openFileDialog.FileName);
            }
        }

        /// <summary>
        /// Rewind
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">EventArgs</param>
        private void btnRewind_Click(object sender, EventArgs e)
        {
            // Position 0 seeks to the start without changing the run state; with no graph built,
            // SeekPosition just returns S_OK.
            _soundGraph.SeekPosition(0);
        }

        /// <summary>
        /// Play
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">EventArgs</param>
        private void btnPlay_Click(object sender, EventArgs e)
        {
            StartProc();
        }

        /// <summary>
        /// Stop
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">EventArgs</param>
        private void btnStop_Click(object sender, EventArgs e)
        {
            StopProc();
        }

        /// <summary>
        /// Exit
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">EventArgs</param>
        private void btnExit_Click(object sender, EventArgs e)
        {
            // Close raises FormClosing, where the combo and graph are released.
            this.Close();
        }

        /// <summary>
        /// EnableUI
        /// </summary>
        /// <param name="enable">To set parameter</param>
        private void EnablePlayUI(bool enable)
        {
            // Keeps device and file from changing while the graph is running.
            comboDeviceOut.Enabled = enable;
            textFilePath.Enabled = enable;
            btnFiler.Enabled = enable;
        }

        #endregion

        #region player related

        /// <summary>
        /// RenderSongFile
        /// </summary>
        /// <param name="strFilePath">Song File Path</param>
        private void RenderSongFile(string strFilePath)
        {
            // After StopAndExit this flag is false again, so a freshly chosen file passes this
            // check.
            if (_soundGraph.IsRenderFile())
                return;

            FilterState filterState = _soundGraph.GetState();

            if (filterState != FilterState.Stopped)
            {
                return;
            }

            try
            {
                // The graph is created, built for the file and then linked to this window; a
                // failure in any step tears the whole graph down so the next attempt starts from
                // nothing.
                _soundGraph.InitInstance();
                _soundGraph.RenderSongFile(strFilePath);
                _soundGraph.SetNotifyWindow(this.Handle);
            }
            catch (Exception exception)
            {
                _soundGraph.StopAndExit();
            }
        }

        /// <summary>
        /// OnGraphNotify
        /// </summary>
        /// <param name="wparam">WPARAM</param>
        /// <param name="lparam">LPARAM</param>
        /// <returns>HRESULT</returns>
        private int OnGraphNotify(IntPtr wparam, IntPtr lparam)
        {
            // IsComplete drains every queued event; wparam and lparam are not needed for that.
            if (_soundGraph.IsComplete())
            {
                StopProc();
            }
            // WndProc ignores this value.
            return 0;
        }

        /// <summary>
        /// Play
        /// </summary>
        private void StartProc()
        {
            // Controls are disabled before the state check; StopProc is the path that enables them
            // again.
            EnablePlayUI(false);

            FilterState filterState = _soundGraph.GetState();

            // Compares SoundGraph's cached state, not a state read from the graph.
            if (filterState != FilterState.Stopped)
                return;

            try
            {
                // With no file rendered, StartPlay throws E_NOINTERFACE; the catch calls StopProc,
                // which finds Stopped and just re-enables the controls.
                _soundGraph.StartPlay();
            }
            catch (Exception exception)
            {
                StopProc();
            }
        }

        /// <summary>
        /// Stop Player
        /// </summary>
        private void StopProc()
        {
            FilterState filterState = _soundGraph.GetState();

            try
            {
                // Only a running graph is stopped; WaitForStop then blocks up to 500 ms for the
                // transition.
                if (filterState == FilterState.Running)
                {
                    _soundGraph.StopPlay();
                    _soundGraph.WaitForStop();
                }
            }
            catch (Exception exception)
            {                
            }
            // Runs whether or not stopping threw.
            EnablePlayUI(true);
        }

        #endregion

        #endregion
    }
}

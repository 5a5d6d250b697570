/*
 * Runs a WPF window that lists built-in and user test patterns and broadcasts the selected one as
 * an NDI video source, alongside a 1 kHz tone on four audio channels. At startup the constructor
 * claims an instance slot, creates the NDI sender and the audio thread, then fills the pattern
 * list. Built-in patterns come from gzip-packed UYVY resources, each paired with a PNG thumbnail.
 * User patterns are PNG files in a per-user folder. Changing the selection rebuilds the shared
 * native frame under a lock, and a one-second timer resends that frame from a pool thread. Closing
 * stops the timer and the audio thread before freeing native memory and tearing down the sender.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Application_Network_TestPatterns.Properties;
using Components.UI.Styles;
using Microsoft.Win32;
using NewTek;
using Processing.FXlib.CLR;
using Settings = Application_Network_TestPatterns.Properties.Settings;
using Image = System.Drawing.Image;

namespace Application_Network_TestPatterns
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds the built-in patterns first, in sorted resource-name order, followed by the user
        /// patterns; the list box binds to this collection.
        /// </summary>
        public ObservableCollection<TestPattern> TestPatterns { get; private set; }
        private const int xres = 1920;
        private const int yres = 1080;
        /// <summary>
        /// Bytes per line of a packed UYVY frame at two bytes per pixel: 1920 * 2 = 3840.
        /// </summary>
        private const int stride = 3840;
        /// <summary>
        /// Size of one full built-in frame: 3840 bytes * 1080 lines = 4147200 bytes. OutputResource
        /// copies exactly this many bytes.
        /// </summary>
        private const int bufferSize = 4147200;
        private string WindowName = "NDI Test Patterns";
        private EventWaitHandle uniqueHandle;
        /// <summary>
        /// Slot number from 1 to 8 claimed in the constructor. It stays 0 when every slot is taken.
        /// </summary>
        private int instance = 0;
        /// <summary>
        /// Linear gain per volume-combo index, from full scale at index 0 down to silence at the
        /// last index. Every lookup clamps its index into this array's range.
        /// </summary>
        private double[] Volumes = new [] { 1.0, 0.501187205, 0.251188636, 0.1, 0.0630957335, 0.01, 0.0 };
        private System.Timers.Timer _timer;
        /// <summary>
        /// Suppresses VolumeChanged until the constructor has set up the combo's starting
        /// selection.
        /// </summary>
        private bool _initializing = true;
        private Dictionary<string,string> YuvResources = new Dictionary<string, string>();

        public MainWindow()
        {
            // Named events act as up to eight instance slots. createdNew is true only for the
            // first process to create a name. The handle is kept in a field so the slot stays held
            // until this process exits; a handle to a slot that another process holds is closed at
            // once, so that slot frees when its owner exits.
            for (var i = 1; i < 9; i++)
            {
                var name = string.Format("NDITestPatternsInstance{0}", i);
                var createdNew = false;
                try
                {
                    uniqueHandle = new EventWaitHandle(false, EventResetMode.AutoReset, name, out createdNew);
                    if (createdNew)
                    {
                        instance = i;
                        break;
                    }
                    uniqueHandle.Dispose();
                }
                catch
                {
                }
            }

            // All eight names already exist, so the constructor stops here before
            // InitializeComponent and before the timer is created.
            if (instance == 0)
            {
                MessageBox.Show("Too many instances currently running.", WindowName);
                return;
            }

            // Instance 1 keeps the plain title. Later instances get a suffix, for example "NDI
            // Test Patterns (3)"; InitNDI appends the same suffix to the source name.
            if (instance > 1)
            {
                WindowName += string.Format(" ({0})", instance);
            }

            Title = WindowName;

            TestPatterns = new ObservableCollection<TestPattern>();
            // The sender and the audio thread are created before any pattern is selected, so the
            // first selection made below already has a sender to publish to.
            InitNDI();

            InitializeComponent();

            var yuvResources = new List<string>();
            var resourceNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            foreach (var resourceName in resourceNames)
            {
                // Only gzip-packed UYVY resources count as built-in patterns; their thumbnails are
                // matched in a second pass below.
                if (resourceName.ToLower().EndsWith(".yuv.gz", StringComparison.InvariantCultureIgnoreCase))
                {
                    yuvResources.Add(resourceName);
                }
            }

            yuvResources.Sort();
            foreach (var resource in yuvResources)
            {
                // Derives the display name from the text between the last dot and the ".yuv.gz"
                // suffix. For example, "X.Resources.ColorBars.yuv.gz" becomes
                // "X.Resources.ColorBars" and then "ColorBars". If the last dot is at index 0 or
                // 1, the whole remaining name is kept.
                var index = resource.LastIndexOf(".yuv.gz", StringComparison.InvariantCultureIgnoreCase);
                var prettyName = resource.Remove(index);
                var prettyIndex = prettyName.LastIndexOf('.');
                if (prettyIndex > 1)
                {
                    prettyName = prettyName.Remove(0, prettyIndex + 1);
                }

                if (string.IsNullOrEmpty(prettyName))
                {
                    continue;
                }

                // A built-in pattern is listed only if a resource ending in "." plus this PNG name
                // exists. Without a thumbnail, or if the thumbnail fails to decode, the pattern is
                // skipped.
                var thumbnailName = prettyName + ".png";

                foreach (var resourceName in resourceNames)
                {
                    if (!resourceName.ToLower().EndsWith("." + thumbnailName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }

                    try
                    {
                        using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                        {
                            var testPattern = new TestPattern();
                            testPattern.DisplayName = prettyName;
                            testPattern.YuvResource = resource;
                            testPattern.IsUserPattern = false;
                            // OnLoad reads the whole image now, so disposing the stream at the end
                            // of the using block does not break the icon.
                            testPattern.Icon = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);

                            TestPatterns.Add(testPattern);
                        }

                        break;
                    }
                    catch
                    {
                        break;
                    }
                }
            }

            LoadUserPatterns();

            // Restores the last choice by display name, and the first match wins if names repeat.
            // An unknown or empty name falls back to index 0, the first built-in pattern.
            var selectedPattern = Settings.Default["LastSelectedPattern"] as string;
            var initialIndex = 0;
            if (!string.IsNullOrEmpty(selectedPattern))
            {
                for (var i = 0; i < TestPatterns.Count; i++)
                {
                    if (TestPatterns[i].DisplayName == selectedPattern)
                    {
                        initialIndex = i;
                        break;
                    }
                }
            }

            // Setting the index raises PatternListBox_SelectionChanged, which sends the first
            // video frame.
            PatternListBox.SelectedIndex = initialIndex;

            // The stored volume is clamped into the Volumes range. _initializing is cleared just
            // before the assignment, so the resulting VolumeChanged event persists the value and
            // refills the audio buffer.
            var initialVolume = Math.Max(0, Math.Min(Volumes.Length - 1, (int)Settings.Default["Volume"]));
            _initializing = false;
            VolumeCombo.SelectedIndex = initialVolume;

            PatternListBox.Focus();

            // Elapsed runs on a thread-pool thread, not the UI thread. SendMessage's lock keeps it
            // from reading a frame that CreateMessage is rebuilding.
            _timer = new System.Timers.Timer(1000);
            _timer.Elapsed += _timer_Elapsed;
            _timer.Start();
        }

        /// <summary>
        /// Lists every PNG under the per-user folder, including subfolders, as a user pattern. For
        /// user patterns, YuvResource holds the PNG's full path rather than a resource name.
        /// </summary>
        private void LoadUserPatterns()
        {
            var userPatternsDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Vendor\TestPatterns\User\";
            if (!Directory.Exists(userPatternsDir))
            {
                // If the folder cannot be created, no user patterns are loaded and startup
                // continues.
                try
                {
                    Directory.CreateDirectory(userPatternsDir);
                }
                catch
                {
                    return;
                }
            }

            var files = Directory.GetFiles(userPatternsDir, "*.png", SearchOption.AllDirectories);
            foreach (var file in files)
            {
                var testPattern = new TestPattern();
                testPattern.DisplayName = Path.GetFileNameWithoutExtension(file);
                testPattern.YuvResource = file;
                testPattern.IsUserPattern = true;
                if (File.Exists(file))
                {
                    testPattern.Icon = BitmapFrame.Create(new Uri(file), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    TestPatterns.Add(testPattern);
                }
            }
        }

        public void OnCloseClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            _timer.Stop();
            Close();
        }

        /// <summary>
        /// The delete button's Tag carries the TestPattern it belongs to. Removing it also deletes
        /// its PNG file, and any failure to delete the file is ignored.
        /// </summary>
        public void OnDeleteClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null)
                return;

            var testPattern = button.Tag as TestPattern;
            if (null == testPattern)
                return;

            var index = TestPatterns.IndexOf(testPattern);
            // Moving the selection to the previous entry first makes that pattern go out on NDI.
            // Deleting the first entry sets -1, which clears the selection; the handler then
            // returns early, and the timer keeps resending the old frame.
            if (PatternListBox.SelectedIndex == index)
            {
                PatternListBox.SelectedIndex = index - 1;
            }

            TestPatterns.Remove(testPattern);
            try
            {
                File.Delete(testPattern.YuvResource);
            }
            catch
            {
            }
            
        }

        public void OnMinimizeClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }

        public void OnMaxiClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (WindowState == WindowState.Normal)
            {
                WindowState = System.Windows.WindowState.Maximized;
                Max_Toggle_Button.IsChecked = true;
            }
            else
            {
                WindowState = System.Windows.WindowState.Normal;
                Max_Toggle_Button.IsChecked = false;
            }
        }

        public void OnUrlClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            var url = "http://www.vendor.example";

            try
            {
                Process.Start(url);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Double-click on the header toggles maximize, mirroring OnMaxiClicked. A single press
        /// starts a window drag, which DragMove requires to happen while the left button is held.
        /// </summary>
        private void Header_grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                if (WindowState == WindowState.Normal)
                {
                    WindowState = System.Windows.WindowState.Maximized;
                    Max_Toggle_Button.IsChecked = true;
                }
                else
                {
                    WindowState = System.Windows.WindowState.Normal;
                    Max_Toggle_Button.IsChecked = false;
                }
            }
            else
            {
                DragMove();
            }
        }
        private void OnHelpDialogCloseClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            Help_toggle.IsChecked = false;
        }

        private void VisitNewTekStore(object sender, System.Windows.RoutedEventArgs e)
        {
            Process.Start("https://store.vendor.example");
        }

        /// <summary>
        /// Together these fields fix the audio format: four planar float channels at 48 kHz.
        /// </summary>
        private const int numAudioChannels = 4;
        private const int audioSampleRate = 48000;
        private IntPtr bufferPtr = IntPtr.Zero;
        private IntPtr sendInstancePtr = IntPtr.Zero;
        private IntPtr audioBufferPtr = IntPtr.Zero;

        /// <summary>
        /// Returns a NUL-terminated UTF-8 copy in unmanaged memory. The array is one byte longer
        /// than the encoded text, so its last byte stays zero. The caller owns the pointer and must
        /// release it with Marshal.FreeHGlobal.
        /// </summary>
        private static IntPtr StringToUtf8(string managedString)
        {
            int len = System.Text.Encoding.UTF8.GetByteCount(managedString);
            byte[] buffer = new byte[len + 1];

            System.Text.Encoding.UTF8.GetBytes
                (managedString, 0, managedString.Length, buffer, 0);

            IntPtr nativeUtf8 = Marshal.AllocHGlobal(buffer.Length);
            Marshal.Copy(buffer, 0, nativeUtf8, buffer.Length);

            return nativeUtf8;
        }

        /// <summary>
        /// Given no length, counts bytes up to the first zero byte and decodes that many. A given
        /// length is used as-is, with no terminator check.
        /// </summary>
        private static string Utf8ToString(IntPtr nativeUtf8, uint? length = null)
        {
            uint len = 0;
            if (length.HasValue)
            {
                len = length.Value;
            }
            else
            {
                while (Marshal.ReadByte(nativeUtf8, (int)len) != 0) len++;
            }

            var buffer = new byte[len];
            Marshal.Copy(nativeUtf8, buffer, 0, buffer.Length);
            return System.Text.Encoding.UTF8.GetString(buffer);
        }

        private void InitNDI()
        {
            // The advertised source name is "Test Pattern", with " (n)" added for instance n > 1
            // so that concurrent instances publish distinct sources.
            var name = "Test Pattern";
            if (instance > 1)
            {
                name += string.Format(" ({0})", instance);

            }
            var namePtr = StringToUtf8(name);
            var groups = IntPtr.Zero;

            NDIlib.initialize();
            var createDescription = new NDIlib.send_create_t
            {
                p_ndi_name = namePtr,
                p_groups = groups,
                clock_video = true,
                clock_audio = true
            };

            // A zero result leaves sendInstancePtr unset. Every sending path checks for that, so
            // the window runs without output, and no audio buffer or thread is created.
            sendInstancePtr = NDIlib.send_create(ref createDescription);
            Marshal.FreeHGlobal(namePtr);
            Marshal.FreeHGlobal(groups);

            if (sendInstancePtr == IntPtr.Zero)
            {
                Console.WriteLine("Failed to create send instance");
                return;
            }

            InitAudio();
        }

        private int audioStride;
        private int audioNumSamples;
        private bool exitThread;
        private Thread audioThread;

        /// <summary>
        /// 48000 / 1000 = 48.0, times 100 gives 4800 samples per channel; 4800 * 4 bytes gives a
        /// stride of 19200 bytes. Four channels need 76800 bytes in total, laid out as consecutive
        /// per-channel blocks.
        /// </summary>
        private void InitAudio()
        {
            var audioSampleRateF = (double)audioSampleRate/1000;
            audioNumSamples = (int) audioSampleRateF * 100; // 100ms of sample
            audioStride = audioNumSamples*sizeof (float);
            audioBufferPtr = Marshal.AllocHGlobal(numAudioChannels*audioStride);
            // The buffer must be filled before the thread starts, because the thread sends this
            // memory from its first iteration.
            FillAudioBuffer();

            audioThread = new Thread(AudioThreadProc);
            // As a background thread it cannot keep the process alive, but window_Closing still
            // waits for it before freeing the buffer it reads.
            audioThread.IsBackground = true;
            audioThread.Name = "NdiTestPatternAudioThread";
            audioThread.Start();
        }

        /// <summary>
        /// Writes a sine at one cycle per millisecond, i.e. 1 kHz, scaled by the chosen volume. At
        /// i = 12, x = 0.25 ms and sin(pi/2) = 1, so the sample equals the amplitude. 4800 samples
        /// are exactly 100 cycles, so repeated sends join without a jump. The same wave is copied
        /// into every channel block.
        /// </summary>
        private void FillAudioBuffer()
        {
            if (audioBufferPtr == IntPtr.Zero)
                return;

            var cfgVolume =  Math.Max(0, Math.Min(Volumes.Length - 1, (int)Settings.Default["Volume"]));
            var amplitude = Volumes[cfgVolume];
            var samplesPerMillisecond = (double)audioSampleRate / 1000;

            var buffer = new float[audioNumSamples];
            for (var i = 0; i < audioNumSamples; i++)
            {
                var x = i/samplesPerMillisecond;
                buffer[i] = (float)(Math.Sin(2*Math.PI*x)*amplitude);
            }

            for (var i = 0; i < numAudioChannels; i++)
            {
                var ptr = new IntPtr(audioBufferPtr.ToInt64() + i*audioStride);
                Marshal.Copy(buffer, 0, ptr, audioNumSamples);
            }
        }


        private void AudioThreadProc()
        {
            // Exits at once if InitAudio or InitNDI did not complete, so nothing is sent from an
            // empty or zero-sized buffer.
            if (audioBufferPtr == IntPtr.Zero || sendInstancePtr == IntPtr.Zero || audioStride == 0 || audioNumSamples == 0)
                return;

            var audioFrame = new NDIlib.audio_frame_v2_t
            {
                sample_rate = audioSampleRate,
                no_channels = numAudioChannels,
                no_samples = audioNumSamples,
                timecode = NDIlib.send_timecode_synthesize,
                p_data = audioBufferPtr,
                channel_stride_in_bytes = audioStride,
            };

            // Sends the same 100 ms block over and over. With clock_audio set on the sender, each
            // send is paced to the sample rate, and the loop ends once window_Closing sets
            // exitThread.
            while (!exitThread && sendInstancePtr != IntPtr.Zero)
            {
                NDIlib.send_send_audio_v2(sendInstancePtr, ref audioFrame);
            }
        }


        /// <summary>
        /// Guards bufferPtr and videoFrame, which the UI thread rebuilds while the timer thread
        /// resends them.
        /// </summary>
        private static readonly object messageLockObj = new object();
        private NDIlib.video_frame_v2_t videoFrame;

        /// <summary>
        /// Replaces the shared frame buffer with one sized for xres by yres: UYVY at two bytes per
        /// pixel, plus a one-byte-per-pixel alpha plane after it when alpha is set. For 1920x1080
        /// with alpha, that is 4147200 + 2073600 = 6220800 bytes. The new buffer is uninitialized,
        /// and callers fill it before sending.
        /// </summary>
        private bool CreateMessage(int xres, int yres, bool alpha=false)
        {
            if (sendInstancePtr == IntPtr.Zero)
                return false;

            lock (messageLockObj)
            {
                // Clean up any old frame
                if (bufferPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(bufferPtr);
                    bufferPtr = IntPtr.Zero;
                }

                // Checked again inside the lock, after the old buffer is freed.
                if (sendInstancePtr == IntPtr.Zero)
                    return false;

                var stride = xres*2;
                var bufferSize = yres*stride;
                if (alpha)
                {
                    bufferSize += xres*yres; 
                }
                bufferPtr = Marshal.AllocHGlobal(bufferSize);

            
                var fourCC = alpha ? NDIlib.FourCC_type_e.FourCC_type_UYVA : NDIlib.FourCC_type_e.FourCC_type_UYVY;
                // Picture aspect is width over height, for example 1920 / 1080 ≈ 1.78. A 720-wide
                // frame with 480 to 576 lines is sent as 4:3 instead.
                var pixelAspect = (float)xres / yres;
                if (xres == 720 && yres < 577 && yres > 479)
                {
                    pixelAspect = 4.0f / 3.0f;
                }
            
                videoFrame = new NDIlib.video_frame_v2_t
                {
                    xres = xres,
                    yres = yres,
                    FourCC = fourCC,
                    frame_rate_N = 30000,
                    frame_rate_D = 1001,
                    picture_aspect_ratio = pixelAspect,
                    frame_format_type = NDIlib.frame_format_type_e.frame_format_type_progressive,
                    timecode = 0,
                    p_data = bufferPtr,
                    line_stride_in_bytes = stride
                };
            }

            return bufferPtr != IntPtr.Zero;
        }

        /// <summary>
        /// Sends whatever videoFrame currently describes. Holding the lock keeps CreateMessage from
        /// freeing bufferPtr during the send.
        /// </summary>
        private void SendMessage()
        {
            if (sendInstancePtr == IntPtr.Zero)
                return;

            lock (messageLockObj)
            {
                NDIlib.send_send_video_v2(sendInstancePtr, ref videoFrame);
            }
        }

        /// <summary>
        /// Decompresses a built-in pattern in full and copies exactly one 1920x1080 UYVY frame from
        /// it. A resource that decompresses to fewer bytes makes the copy throw; the empty catch
        /// absorbs that, and no frame is sent.
        /// </summary>
        private void OutputResource(string patternName)
        {
            if (!CreateMessage(xres, yres))
                return;

            try
            {
                // The array serves as a read chunk during decompression and is then replaced by
                // the full decompressed result.
                var buffer = new byte[bufferSize];

                using (var resStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(patternName))
                {
                    using (var gzStream = new GZipStream(resStream, CompressionMode.Decompress))
                    {
                        using (var msOut = new MemoryStream())
                        {
                            int bytesRead;
                            do
                            {
                                bytesRead = gzStream.Read(buffer, 0, bufferSize);
                                if (bytesRead > 0)
                                {
                                    msOut.Write(buffer, 0, bytesRead);
                                }
                            } while (bytesRead > 0);
                            buffer = msOut.ToArray();
                        }

                        Marshal.Copy(buffer, 0, bufferPtr, bufferSize);
                        SendMessage();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Converts a chosen image into a 32-bit ARGB PNG in the user folder, keeping its base
        /// name. For example, "bars.jpg" becomes "bars.png" there. Any decode or save error is
        /// reported and nothing is added.
        /// </summary>
        public void OnAddPatternClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            var userPatternsDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Vendor\TestPatterns\User\";
            if (!Directory.Exists(userPatternsDir))
            {
                try
                {
                    Directory.CreateDirectory(userPatternsDir);
                }
                catch
                {
                    return;
                }
            }

            const string filter = "All Images|*.bmp;*.jpg;*.jpeg;*.jpe;*.jif;*.jfif;*.jfi;*.tif;*.tiff;*.png" +
                                  // BMP images
                                  "|BMP images|*.bmp" +
                                  // JPEG images
                                  "|JPEG images|*.jpg; *.jpeg; *.jpe; *.jif; *.jfif; *.jfi" +
                                  // PNG images
                                  "|PNG images|*.png" +
                                  // TIFF images
                                  "|TIFF images|*.tiff; *.tif";
            
            var replacing = false;
            var openFileDialog = new OpenFileDialog();
            // Reopens the dialog in the folder used for the previous import, which is saved right
            // after a file is chosen.
            openFileDialog.InitialDirectory = Settings.Default["LastImportDir"] as string;
            openFileDialog.Filter = filter;
            
            var result = openFileDialog.ShowDialog();
            if (result == true)
            {
                Settings.Default["LastImportDir"] = Path.GetDirectoryName(openFileDialog.FileName);
                Settings.Default.Save();

                var imageFilePath = openFileDialog.FileName;
                var pngName = Path.Combine(userPatternsDir, Path.GetFileName(imageFilePath));
                pngName = Path.ChangeExtension(pngName, ".png");
                try
                {
                    using var image = (System.Drawing.Bitmap)Image.FromFile(imageFilePath, true);
                    if (image == null)
                    {
                        MessageBox.Show(string.Format("Failed to load {0}", Path.GetFileName(imageFilePath)), WindowName);
                        return;
                    }

                    using var pngImage = image.Clone(new System.Drawing.Rectangle(0, 0, image.Width, image.Height), System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                    // Cancelling the overwrite prompt returns before saving, so the existing file
                    // and its list entry stay as they were.
                    if (File.Exists(pngName))
                    {
                        replacing = true;
                        if (MessageBox.Show(this, "Overwrite existing file?", "File exists.", 
                            MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                            return;
                    }
                    pngImage.Save(pngName, System.Drawing.Imaging.ImageFormat.Png);
                }
                catch
                {
                    MessageBox.Show(string.Format("Failed to import {0}", Path.GetFileName(imageFilePath)), WindowName);
                    return;                    
                }

                // The old list entry for the same path is removed before the new one is added. If
                // it was selected, the selection steps back one entry first, just as in
                // OnDeleteClicked. The loop breaks right after Remove, so the collection is not
                // enumerated after being changed.
                if (replacing)
                {
                    foreach (var cur in TestPatterns)
                    {
                        if (cur.YuvResource == pngName)
                        {
                            var index = TestPatterns.IndexOf(cur);
                            if (PatternListBox.SelectedIndex == index)
                            {
                                PatternListBox.SelectedIndex = index - 1;
                            }
                            TestPatterns.Remove(cur);
                            break;
                        }
                    }
                }

                var testPattern = new TestPattern();
                testPattern.DisplayName = Path.GetFileNameWithoutExtension(pngName);
                testPattern.YuvResource = pngName;
                testPattern.IsUserPattern = true;
                if (File.Exists(pngName))
                {
                    testPattern.Icon = BitmapFrame.Create(new Uri(pngName), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    TestPatterns.Add(testPattern);
                    // Selecting the new entry sends it over NDI through
                    // PatternListBox_SelectionChanged.
                    PatternListBox.SelectedItem = testPattern;
                }
            }
        }
        /// <summary>
        /// Sends a user PNG at its own size as a UYVA frame. The ARGB clone gives a fixed 32-bit
        /// BGRA byte layout for the converter. The converter writes packed UYVY data at bufferPtr
        /// and the alpha plane right after it, at offset yres * xres * 2, using BT.709
        /// coefficients. Any failure is swallowed and nothing is sent.
        /// </summary>
        private void OutputUserPattern(TestPattern tp)
        {
            try
            {
                var image = (System.Drawing.Bitmap)Image.FromFile(tp.YuvResource, true);
                if (image == null)
                    return;

                var pngImage = image.Clone(new System.Drawing.Rectangle(0, 0, image.Width, image.Height), System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                var xres = pngImage.Width;
                var yres = pngImage.Height;
                var bmpData = pngImage.LockBits(new System.Drawing.Rectangle(0, 0, pngImage.Width, pngImage.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, pngImage.PixelFormat);
                var stride = bmpData.Stride;
                var scan0 = bmpData.Scan0;

                // The bitmap bits stay locked during conversion and are unlocked after it, whether
                // or not a frame was created.
                if (CreateMessage(xres, yres, alpha: true))
                {
                    var uyvyStride = xres*2;
                    var offset = yres*uyvyStride;
                    var alphaBuf = bufferPtr + offset;
                    ColorConversion.BGRA.UYVY_A(scan0, stride, bufferPtr, uyvyStride, alphaBuf, xres, xres, yres, FormatConversion.eYcbcrColorSpace.eYCC_709);

                    SendMessage();
                }

                pngImage.UnlockBits(bmpData);
                pngImage.Dispose();
                image.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Resends the current frame each second, so a receiver that connects after a selection
        /// still gets the still image.
        /// </summary>
        void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (sendInstancePtr == IntPtr.Zero)
                return;

            SendMessage();
        }

        /// <summary>
        /// Fires on every selection change, including the restore in the constructor and the steps
        /// taken by delete and import. A null selection sends nothing and keeps the previous title
        /// and saved choice.
        /// </summary>
        private void PatternListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = PatternListBox.SelectedItem as TestPattern;
            if (item == null)
                return;

            PatternListBox.ScrollIntoView(PatternListBox.SelectedItem);

            if (item.IsUserPattern)
            {
                OutputUserPattern(item);
            }
            else
            {
                OutputResource(item.YuvResource);
            }

            Title = WindowName + " - " + item.DisplayName;

            Settings.Default["LastSelectedPattern"] = item.DisplayName;
            Settings.Default.Save();
        }

        /// <summary>
        /// The Items.Count check skips events raised before the combo holds one entry per Volumes
        /// value.
        /// </summary>
        private void VolumeChanged(object sender, SelectionChangedEventArgs e)
        {
            // avoid crashing when this event gets triggered early
            if (_initializing || VolumeCombo.Items.Count != Volumes.Length)
                return;

            var cfgVolume = Math.Max(0, Math.Min(Volumes.Length - 1, VolumeCombo.SelectedIndex));
            Settings.Default["Volume"] = cfgVolume;
            Settings.Default.Save();

            // Rewrites the shared audio block in place, so later sends from the audio thread use
            // the new amplitude.
            FillAudioBuffer();
        }

        /// <summary>
        /// Teardown order matters. The timer and audio thread must stop before the buffers they
        /// read are freed and before the sender is destroyed. The thread is polled every 100 ms
        /// until it has left its send loop.
        /// </summary>
        private void window_Closing(object sender, CancelEventArgs e)
        {
            _timer.Stop();
            
            if (audioThread != null)
            {
                exitThread = true;
                while (audioThread.IsAlive)
                {
                    Thread.Sleep(100);
                }
            }
            audioThread = null;

            if (bufferPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(bufferPtr);
            }
            Marshal.FreeHGlobal(audioBufferPtr);
            NDIlib.send_destroy(sendInstancePtr);
            NDIlib.destroy();
            Settings.Default.Save();
        }
        /// <summary>
        /// Runs once, since it unsubscribes itself, and puts keyboard focus on the selected item's
        /// container. The container can be null if the list has not generated it yet.
        /// </summary>
        private void window_ContentRendered(object sender, EventArgs e)
        {
            ContentRendered -= window_ContentRendered;
            var item = (ListBoxItem)PatternListBox.ItemContainerGenerator.ContainerFromItem(PatternListBox.SelectedItem);
            if (null != item)
                item.Focus();
        }
    }
}

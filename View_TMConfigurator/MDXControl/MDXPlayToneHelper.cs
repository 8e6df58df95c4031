/*
 * Plays a square-wave tone of a given frequency through DirectSound for as long as callers keep
 * asking for it. PlaySound moves to the owner control's UI thread and creates the device and
 * buffer description on first use. It then pushes the stop time half a second ahead and, if no
 * tone is running, starts Beep asynchronously. Beep fills a secondary buffer with one wave period,
 * loops it and waits until ticksStop passes, so repeated PlaySound calls lengthen the tone and
 * StopSound cuts it short. After a failed device creation, later calls stay silent.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.DirectX.DirectSound;
using System.Windows.Forms;
using SmartFrame.App.Manager;

namespace SmartFrame.Modules.View.TMConfigurator.MDXControl
{
    public class MDXPlayToneHelper
    {
        private delegate void PlaySoundInvoked(Control owner, int soundPlayingFrequency);

        /// <summary>
        /// Shared across threads: PlaySound and StopSound write it, and the polling loop in Beep
        /// reads it.
        /// </summary>
        private long ticksStop;
        /// <summary>
        /// Handle of the running Beep delegate; checked so that only one tone loop runs at a time.
        /// </summary>
        private IAsyncResult ar;

        private SecondaryBuffer applicationBuffer = null;

        /// <summary>
        /// Set once creation throws and never cleared, so device creation is attempted at most
        /// until its first failure.
        /// </summary>
        private bool createSoundDeviceFailed = false;
        private Device applicationDevice = null;
        private BufferDescription desc = null;
        const int MAX_FREQ = 32767; // 0x00007fff
        const int MIN_FREQ = 37;  // 0x00000025
        const int BITS_PER_SAMPLE = 16;
        const int NUM_CHANNELS = 1;  // ->  1 for mono, 2 for stereo
        const int SAMPLING_RATE = 44100; // 44100 samples per second
        const int BUFFER_SIZE = 44100;
        const int SCALE = 32767;

        public void StopSound()
        {
            // Setting the deadline to now makes the Beep loop exit at its next check, roughly a
            // millisecond later.
            ticksStop = DateTime.Now.Ticks;
        }

        public void Dispose()
        {
            if (applicationBuffer != null && !applicationBuffer.Disposed)
            {
                applicationBuffer.Dispose();
            }
            // Nulling desc makes a repeated Dispose call skip it.
            if (this.desc != null)
            {
                this.desc.Dispose();
                this.desc = null;
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern int MulDiv(int nNumber, int nNumerator, int nDenominator);

        public void PlaySound(Control owner, int soundPlayingFrequency)
        {
            if (owner.InvokeRequired)
            {
                // Invoke blocks until the re-entered call has finished on the UI thread.
                owner.Invoke(new PlaySoundInvoked(PlaySound), owner, soundPlayingFrequency);
                return;
            }

            if (this.applicationDevice == null && !CreateDirectSoundDevice(owner))
            {
                return; // Do not beep
            }

            //We will stop sound after half a second, to give it enough time before propper stop will be called explicitly
            this.ticksStop = DateTime.Now.Ticks + 5000000;

            // While a tone is already looping, only the extended deadline takes effect, and this
            // call's frequency is ignored.
            if (this.ar == null || this.ar.IsCompleted)
            {
                Action action = () => Beep(soundPlayingFrequency, 5000000);
                this.ar = action.BeginInvoke(null, null);
            }
        }

        private bool CreateDirectSoundDevice(Control owner)
        {
            if (createSoundDeviceFailed)
            {
                return false; // Do not try to create direct sound device each time, may lead to performance penalty and lags
            }

            try
            {
                this.applicationDevice = new Device();
                this.applicationDevice.SetCooperativeLevel(owner, CooperativeLevel.Priority);
                WaveFormat format = new WaveFormat();
                format.BitsPerSample = BITS_PER_SAMPLE;
                format.Channels = NUM_CHANNELS;
                // Mono at 16 bits gives BlockAlign 2 bytes and 44100 * 2 = 88200 average bytes per
                // second.
                format.BlockAlign = (short)(format.Channels * format.BitsPerSample / 8);
                format.FormatTag = WaveFormatTag.Pcm;
                format.SamplesPerSecond = SAMPLING_RATE;
                format.AverageBytesPerSecond = format.SamplesPerSecond * format.BlockAlign;
                // BufferBytes is left for Beep to set per frequency, since the buffer length
                // depends on the pitch.
                this.desc = new BufferDescription(format);
                desc.Flags = BufferDescriptionFlags.ControlFrequency |
                                   BufferDescriptionFlags.ControlPositionNotify |
                                   BufferDescriptionFlags.GlobalFocus;

                desc.DeferLocation = true;
            }
            catch (Exception ex)
            {
                createSoundDeviceFailed = true;
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Verbose);
                return false;
            }

            return true;
        }

        private bool Beep(int freq, int duration)
        {
            if (freq < MIN_FREQ)
            {
                freq = MIN_FREQ;
            }
            if (freq > MAX_FREQ)
            {
                freq = MAX_FREQ;
            }
            // Integer division rounds the pitch: 440 Hz gives 44100 / 880 = 50 samples, a
            // 100-sample period, which sounds at 441 Hz. At MAX_FREQ the quotient is 0, so it is
            // raised to 1, giving a 2-sample period of 22050 Hz.
            int samplesPerHalfWave = SAMPLING_RATE / (2 * freq);
            if (samplesPerHalfWave < 1)
            {
                samplesPerHalfWave = 1;
            }
            // This is a byte count: one period of 16-bit samples, e.g. 2 * 50 * 2 = 200 bytes for
            // 440 Hz.
            int nSamples = 2 * samplesPerHalfWave * BITS_PER_SAMPLE / 8;
            this.desc.BufferBytes = nSamples;


            // The previous tone's buffer is released before a new one is built from the reused
            // description.
            if (null != applicationBuffer)
            {
                applicationBuffer.Dispose();
            }

            applicationBuffer = null;
            try
            {
                // Create a new secondary buffer , the 
                // buffer is going to contain the generated sound
                applicationBuffer = new SecondaryBuffer(this.desc, applicationDevice);
                int nCyclesInDuration = MulDiv(freq, 2 * freq * samplesPerHalfWave, SAMPLING_RATE);
                int k = 0;

                int dwSamples = samplesPerHalfWave;
                short[] buf = new short[samplesPerHalfWave * 2];

                // first write the low (negative) part
                while (dwSamples-- > 0)
                {
                    for (int i = 0; i < NUM_CHANNELS; i++)
                    {
                        // -SCALE is -32767, not -32768, so both halves have the same amplitude.
                        buf[k] = -SCALE; k++;
                    }
                }
                // now write the high (positive) part
                dwSamples = samplesPerHalfWave;
                while (dwSamples-- > 0)
                {
                    for (int i = 0; i < NUM_CHANNELS; i++)
                    {
                        buf[k] = SCALE; k++;
                    }
                }
                // write the sample buffer to the sound buffer
                this.applicationBuffer.Write(0, buf, LockFlag.EntireBuffer);

                // play the sound
                BufferPlayFlags flags = BufferPlayFlags.Looping;
                // Looping replays the single period continuously until Stop is called.
                this.applicationBuffer.Play(0, flags);

                // The deadline can move while this waits: later by PlaySound, earlier by
                // StopSound.
                while (DateTime.Now.Ticks < ticksStop)
                {
                    Thread.Sleep(1);
                }

                // stop the sound
                this.applicationBuffer.Stop();
            }
            catch
            {
                // Any DirectSound failure ends the tone silently; the delegate's result is never
                // read.
                return false;
            }
            return true;
        }
    }
}

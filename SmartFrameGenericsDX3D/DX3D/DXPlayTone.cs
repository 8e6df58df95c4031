/*
 * Plays a square-wave tone of a given frequency through DirectSound for a given duration.
 * PlaySound moves to the owner control's UI thread, creates the device and buffer description on
 * first use, sets the stop time and, if no tone is running, starts Beep on an asynchronous
 * delegate. Beep builds a one-cycle looping buffer and waits in short sleeps until the stop time;
 * a later PlaySound or StopSound only moves that stop time, so a running tone is lengthened or cut
 * short rather than restarted at the new frequency. Dispose sets a flag that Beep checks while
 * waiting.
 */
using Microsoft.DirectX.DirectSound;
using SmartFrame.App.Manager;
using SmartFrame.Generic.Interfaces;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using IAsyncResult = System.IAsyncResult;

namespace SmartFrame.Generic.DX3D
{
	public class DXPlayTone : ITonePlayer, IDisposable
	{
		private IAsyncResult ar;
		
		public bool createSoundDeviceFailed { get; private set; } = false;
		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern int MulDiv(int nNumber, int nNumerator, int nDenominator);
		
		private const int MAX_FREQ = 32767;
		private const int MIN_FREQ = 37;
		private const int BITS_PER_SAMPLE = 16;
		private const int NUM_CHANNELS = 1;
		private const int SAMPLING_RATE = 44100;
		private const int BUFFER_SIZE = SAMPLING_RATE;
		private const int SCALE = 32767;
		
		private Microsoft.DirectX.DirectSound.Device device;
		private SecondaryBuffer buffer;
		private BufferDescription desc;
		private long ticksStop;
		private bool isDisposed = false;
		
		public void Dispose() 
		{
			isDisposed = true;
			if ((SecondaryBuffer)null != buffer && !buffer.Disposed) { buffer.Dispose(); }
			desc?.Dispose();
			desc = null;
			if ((Device)null != device && !device.Disposed) { device.Dispose(); }
		}
		
		public void StopSound() 
		{
			// Setting the stop time to now makes the waiting loop in Beep end on its next check.
			ticksStop = DateTime.Now.Ticks;
		}
		
		public void PlaySound(System.Windows.Forms.Control owner, int Frequency, int duration = 200) 
		{
			if (this.isDisposed) { return; }
			
			// The device's cooperative level is set against the owner, so setup runs on the
			// owner's thread.
			if (owner.InvokeRequired) {
				owner.Invoke(new PlaySoundInvoked(this.PlaySound), owner, Frequency, duration);
				return;
			}
			
			if ((Device)null == device && !this.CreateDirectSoundDevice(owner)) {
				return;
			}
			
			// A tick is 100 ns, so 10000 ticks make a millisecond; the default 200 ms gives
			// 2,000,000 ticks.
			ticksStop = DateTime.Now.Ticks + (duration * 10000);
			if (null == ar || ar.IsCompleted) {
				Action a = () => {
					this.Beep(Frequency);
				};
				// EndInvoke as the callback completes the call, and ar lets the next PlaySound
				// tell whether a tone is still playing.
				ar = a.BeginInvoke(a.EndInvoke, null);
				
				return;
			}
		}
		
		private bool CreateDirectSoundDevice(System.Windows.Forms.Control owner) 
		{
			// After one failure the device is not tried again.
			if (this.createSoundDeviceFailed) { return false; }
			try {
				device = new Device();
				device.SetCooperativeLevel(owner, CooperativeLevel.Priority);
				
				WaveFormat waveFormat = new WaveFormat();
				waveFormat.BitsPerSample = BITS_PER_SAMPLE;
				waveFormat.Channels = NUM_CHANNELS;
				waveFormat.BlockAlign = (short)(waveFormat.Channels * waveFormat.BitsPerSample / 8);
				waveFormat.FormatTag = WaveFormatTag.Pcm;
				waveFormat.SamplesPerSecond = SAMPLING_RATE;
				waveFormat.AverageBytesPerSecond = waveFormat.SamplesPerSecond * waveFormat.BlockAlign;
				desc = new BufferDescription(waveFormat);
				desc.Flags = BufferDescriptionFlags.GlobalFocus | BufferDescriptionFlags.ControlPositionNotify | BufferDescriptionFlags.ControlFrequency;
				desc.DeferLocation = true;
			} catch (Exception ex) {
				createSoundDeviceFailed = true;
				ErrorManager.Instance.HandleException(ex, SwitchLevel.Verbose);
				return false;
			}
			
			return true;
		}
		
		private bool Beep(int freq) 
		{
			if (this.isDisposed) { return false; }
			if (freq < MIN_FREQ) { freq = MIN_FREQ; }
			if (freq > MAX_FREQ) { freq = MAX_FREQ; }

			// Half a cycle in samples: 440 Hz gives 44100 / 880 = 50 samples low and 50 high, a
			// 100-sample cycle near 441 Hz.
			int period = SAMPLING_RATE / (2 * freq);
			if (period < 1) { period = 1; }

			// Two half-periods of 16-bit samples, so a 50-sample half gives 200 bytes.
			int bufferSize = 2 * period * BITS_PER_SAMPLE / 8;
			desc.BufferBytes = bufferSize;

			buffer?.Dispose();
			buffer = null;
			
			try {
				buffer = new SecondaryBuffer(desc, device);
				
				int gain = 2 * freq * period;
				gain = MulDiv(freq, gain, SAMPLING_RATE);
				
				int index = 0;
				int n = period;

				var data = new Int16[period * 2];
				while (n-- > 0) {
					for (int i = 0; i < NUM_CHANNELS; i++) {
						// The first half of the cycle is held at full negative amplitude, the
						// second half at full positive.
						data[index] = -MAX_FREQ;
						index++;
					}
				}
				
				n = period;
				while (n-- > 0) {
					for (int i = 0; i < NUM_CHANNELS; i++) {
						data[index] = MAX_FREQ;
						index++;
					}
				}
				
				buffer.Write(0, data, LockFlag.EntireBuffer);
				
				BufferPlayFlags playFlags = BufferPlayFlags.Looping;
				// Looping repeats the single cycle until Stop, so the buffer length does not limit
				// the tone's duration.
				buffer.Play(0, playFlags);
				
				long ticksWait;
				// Waits until the stop time, which PlaySound or StopSound can move meanwhile, and
				// returns early once disposed.
				while (DateTime.Now.Ticks < ticksStop) {
					ticksWait = ticksStop - DateTime.Now.Ticks;
					if (ticksWait > 100) { ticksWait = 100; }
					if (this.isDisposed) { return false; }
					Thread.Sleep(Convert.ToInt32(ticksWait));
				}
				if (!this.isDisposed) { buffer.Stop(); }
				return true;
			} catch {
			}
			return false;
		}
		
		private delegate void PlaySoundInvoked(System.Windows.Forms.Control owner, int Frequency, int duration);
	}
}

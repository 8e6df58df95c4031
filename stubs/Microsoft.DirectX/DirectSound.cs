// Stand-in for Managed DirectX DirectSound (Microsoft.DirectX.DirectSound), sound output not
// available here. Has: Device (SetCooperativeLevel), WaveFormat, BufferDescription, SecondaryBuffer
// (Write keeps the samples; Play and Stop only track the playing state) and the enums the
// callers use. Nothing is played.
using System;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectSound
{
    public enum CooperativeLevel { Priority }
    public enum WaveFormatTag : short { Pcm = 1 }
    [Flags] public enum BufferPlayFlags { Looping = 1 }
    [Flags] public enum LockFlag { EntireBuffer = 1 }
    [Flags] public enum BufferDescriptionFlags { ControlFrequency = 1, ControlPositionNotify = 2, GlobalFocus = 4 }

    public struct WaveFormat
    {
        public WaveFormatTag FormatTag;
        public short Channels;
        public int SamplesPerSecond;
        public int AverageBytesPerSecond;
        public short BlockAlign;
        public short BitsPerSample;
    }

    public class BufferDescription : IDisposable
    {
        public BufferDescription(WaveFormat format) { }

        public BufferDescriptionFlags Flags { get; set; }
        public int BufferBytes { get; set; }
        public bool DeferLocation { get; set; }

        public void Dispose() { }
    }

    public class Device : IDisposable
    {
        public bool Disposed { get; private set; }

        public void SetCooperativeLevel(Control owner, CooperativeLevel level) { }
        public void Dispose() { Disposed = true; }
    }

    public class SecondaryBuffer : IDisposable
    {
        private readonly byte[] data;

        public SecondaryBuffer(BufferDescription desc, Device parent)
        {
            data = new byte[desc.BufferBytes];
        }

        public bool Disposed { get; private set; }

        // Copies the samples into the buffer from byte offset bufferStartingLocation (the whole
        // buffer from 0 with LockFlag.EntireBuffer).
        public void Write(int bufferStartingLocation, Array data, LockFlag flags)
        {
            int start = (flags & LockFlag.EntireBuffer) != 0 ? 0 : bufferStartingLocation;
            Buffer.BlockCopy(data, 0, this.data, start, Math.Min(Buffer.ByteLength(data), this.data.Length - start));
        }

        public void Play(int priority, BufferPlayFlags flags) { }
        public void Stop() { }
        public void Dispose() { Disposed = true; }
    }
}

namespace SmartFrame.Modules.HW.Helper.RS232
{
    /// <summary>
    /// Serial port of an instrument in simulation mode: what the instrument would answer is put
    /// into InputBufferString, and Read takes it from there char by char.
    /// </summary>
    public class SimulationSerialPort
    {
        private string inputBuffer = "";

        public bool IsOpen { get; private set; }

        public string InputBufferString
        {
            get { return inputBuffer; }
            set { inputBuffer = value ?? ""; }
        }

        public void Open()
        {
            IsOpen = true;
        }

        public void Close()
        {
            IsOpen = false;
        }

        /// <summary>
        /// Moves up to count chars from the input buffer into buffer at offset and returns how
        /// many were moved (0 when the buffer is empty).
        /// </summary>
        public int Read(char[] buffer, int offset, int count)
        {
            int read = System.Math.Min(count, inputBuffer.Length);
            inputBuffer.CopyTo(0, buffer, offset, read);
            inputBuffer = inputBuffer.Substring(read);
            return read;
        }
    }
}

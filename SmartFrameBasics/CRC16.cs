using System;
using System.Collections.Generic;

namespace SmartFrame.Basic
{
    /// <summary>
    /// Table-driven CRC16 that shifts left (MSB first) with a selectable polynomial and start
    /// value. No final XOR is applied.
    /// </summary>
    public class CRC16
    {
        #region Static Properties for common functions

        /// <summary>
        /// As used in Autosar "Frame protection" E2E profile 5
        /// </summary>
        public static readonly ushort DefaultPolynomial_CCITT = 0x1021;

        /// <summary>
        /// The lazy singletons are not synchronised, so concurrent first access can build two
        /// instances. That is harmless because instances are immutable after construction.
        /// </summary>
        private static CRC16 ffffInstance = null;
        private static CRC16 zeroInstance = null;

        public static CRC16 FFFF
        {
            get
            {
                if (ffffInstance == null)
                {
                    ffffInstance = new CRC16(0xFFFF);
                }

                return ffffInstance;
            }
        }

        public static CRC16 Zero
        {
            get
            {
                if (zeroInstance == null)
                {
                    zeroInstance = new CRC16(0x0000);
                }

                return zeroInstance;
            }
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets the polynomial.
        /// </summary>
        /// <value>The polynomial.</value>
        public ushort Polynomial { get; private set; }
        /// <summary>
        /// Gets the start value.
        /// </summary>
        /// <value>The start value.</value>
        public ushort InitValue { get; private set; }
        #endregion

        #region public Methods

        /// <summary>
        /// Computes the CRC16 of the given bytes
        /// </summary>
        /// <param name="data">The bytes to compute the checksum from</param>
        /// <returns>The resulting checksum</returns>
        public ushort ComputeChecksum(byte[] data)
        {
            return this.ComputeChecksum(this.InitValue, data);
        }

        /// <summary>
        /// Computes the CRC16 of the given bytes
        /// </summary>
        /// <param name="data">The bytes to compute the checksum from</param>
        /// <returns>The resulting checksum</returns>
        public ushort ComputeChecksum(List<byte> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            return ComputeChecksum(data.ToArray());
        }

        /// <summary>
        /// Computes the CRC16 of the given bytes
        /// </summary>
        /// <param name="data">The bytes to compute the checksum from</param>
        /// <returns>The resulting checksum</returns>
        public ushort ComputeChecksum(ushort startValue, byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            ushort result = startValue;
            for (int i = 0; i < data.Length; ++i)
            {
                // MSB first: the high byte of the register, XORed with the data byte, picks the
                // table entry. For the 0xFFFF start value and polynomial 0x1021 this is the common
                // CRC-16/CCITT-FALSE calculation.
                result = (ushort)((result << 8) ^ Table[((result >> 8) ^ (0xff & data[i]))]);
            }

            return result;
        }

        /// <summary>
        /// Computes the CRC16 of the given bytes
        /// </summary>
        /// <param name="data">The bytes to compute the checksum from</param>
        /// <returns>The resulting checksum</returns>
        public byte[] ComputeChecksumBytes(byte[] data)
        {
            // BitConverter uses the machine byte order, which on x86 is little-endian: the low
            // byte comes first.
            return BitConverter.GetBytes(this.ComputeChecksum(data));
        }
        #endregion

        #region Private

        /// <summary>
        /// Instance field initialisers run before the constructor body, so the table already exists
        /// when InitTable is called.
        /// </summary>
        private ushort[] Table = new ushort[256];

        #region Constructors
        public CRC16(ushort initValue) : this(initValue, CRC16.DefaultPolynomial_CCITT)
        {
        }

        public CRC16(ushort initValue, ushort polynomial)
        {
            this.Polynomial = polynomial;
            this.InitValue = initValue;
            this.InitTable();
        }
        #endregion
        
        /// <summary>
        /// Initializes the table.
        /// </summary>
        private void InitTable()
        {
            ushort temp, a;
            for (int i = 0; i < Table.Length; ++i)
            {
                temp = 0;
                a = (ushort)(i << 8);
                for (int j = 0; j < 8; ++j)
                {
                    // The data bit and the CRC bit are tested together, so each entry equals the
                    // CRC of the byte i << 8 shifted through with a zero register.
                    if (((temp ^ a) & 0x8000) != 0)
                    {
                        temp = (ushort)((temp << 1) ^ this.Polynomial);
                    }
                    else
                    {
                        temp <<= 1;
                    }

                    a <<= 1;
                }

                Table[i] = temp;
            }
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;

namespace SmartFrame.Basic
{
	/// <summary>
	/// Container class for individual download blocks
	/// </summary>
	/// <seealso cref="System.ICloneable" />
	public class DownloadBlock : ICloneable
	{
		/// <summary>
		/// Gets or sets the address of the first byte in the block. Starts counting at 0.(Default block is 0).
		/// </summary>
		/// <value>The start address.</value>
		public UInt32 StartAddress { get; set; }
        /// <summary>
        /// Gets or sets the number of bytes in the block, can contain the length info bytes.
        /// </summary>
        /// <value>The number of bytes.</value>
        public int NumberOfBytes { get; set; }
        /// <summary>
        /// Gets or sets the number of encriptedbytes. Does not contain length info bytes.
        /// </summary>
        /// <value>The number of encripted bytes.</value>
        public int NumberOfEncriptedBytes { get; set; }

        /// <summary>
        /// [Obsolete] Gets the encripted data. Used to support enforceUniqueAddresses() in DSP.
		/// Use ByteData instead.
        /// </summary>
        /// <value>The data.</value>
		[Obsolete("Use ByteData")]
        public List<UInt64> Data { get; private set; }

        /// <summary>
        /// Gets the byte data.
        /// </summary>
        /// <value>The byte data.</value>
        public List<byte> ByteData { get; private set; }
        /// <summary>
        /// Gets or sets a value indicating whether the block is encrypted.
        /// </summary>
        /// <value>
        /// The encryption.
        /// </value>
        public byte Encryption { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has length information.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has length information; otherwise, <c>false</c>.
        /// </value>
        public bool HasLengthInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadBlock"/> class.
        /// </summary>
        public DownloadBlock()
		{
            // Both lists are created here and replaced only in Clone, so they are never null.
            Data = new List<UInt64>();
            ByteData = new List<byte>();
		}

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
		{
			// The output is the hex start address, both byte counts, then each byte as two hex
			// digits and each word as sixteen.
			string str = StartAddress.ToString("X") + ", " + NumberOfBytes.ToString() + ", " + NumberOfEncriptedBytes.ToString() + ", ";
            for (int i = 0; i < ByteData.Count; i++)
			{
                str += ByteData[i].ToString("X2") + ", ";
			}
			for (int i = 0; i < Data.Count; i++)
			{
				str += Data[i].ToString("X16") + ", ";
			}

			return str;
		}

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
		{
			// MemberwiseClone shares the lists, so they are copied here. That lets the clone be
			// changed without touching the original. The elements are value types, so copying each
			// list copies all the data.
			DownloadBlock ret = this.MemberwiseClone() as DownloadBlock;
			ret.Data = new List<UInt64>(ret.Data);
			ret.ByteData = new List<byte>(ret.ByteData);
			return ret;
		}
	}
}

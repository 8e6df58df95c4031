/*
 * Treats a whole update container as one download file. The raw file bytes form a single block
 * starting at address zero, while the device type and verification come from the container's meta
 * file. Both the block list and the container are built lazily on first access, so reading a large
 * file or extracting the meta data waits until Blocks or Container is read. The static Create is
 * the only way to get an instance, because the constructor is private.
 */
using System;
using System.Collections.Generic;
using SmartFrame.Basic.Properties;
using System.IO;

namespace SmartFrame.Basic.Download
{
    public class UpdateContainerFile : DownloadFile
    {
        // Fields
        private Lazy<List<DownloadBlock>> blocks;
        private Lazy<UpdateContainerBase> container;

        public override List<DownloadBlock> Blocks
        {
            get { return blocks?.Value; }
        }

        public UpdateContainerBase Container
        {
            get { return container.Value; }
        }

        internal static DownloadFile Create(String filename)
        {
            return new UpdateContainerFile(filename);
        }

        private UpdateContainerFile(String filename) : base(filename)
        {
            this.AddressBitWidth = 8;
            // Passing false means no locking on first access to Blocks. The container below passes
            // true, so concurrent first reads of Container build it once.
            this.blocks = new Lazy<List<DownloadBlock>>(() => { return LoadBlocks(this.Filename); }, false);
            this.container = new Lazy<UpdateContainerBase>(() => { return UpdateContainerBase.Create(this.Filename); }, true);
        }

        /// <summary>
        /// Camera is checked before COM hub, so a meta file that flags both reports Camera. Any
        /// other readable meta file is treated as DSP.
        /// </summary>
        public override DownloadDeviceType getDevType()
        {
            // Container is null if UpdateContainerBase.Create failed, which also gives Unknown.
            if (Container?.MetaFile == null)
                return DownloadDeviceType.Unknown;
            else if (Container.MetaFile.IsCameraUpdate)
                return DownloadDeviceType.Camera;
            else if (Container.MetaFile.IsCOMHubUpdate)
                return DownloadDeviceType.COMHub;
            else
                return DownloadDeviceType.DSP;
        }

        public override string Verify()
        {
            // The checks run in order: an unreadable container, then an unsupported meta version,
            // and only then the base class checks.
            if (Container?.MetaFile == null)
                return Resources.err_InvalidFileFormat + "\n" + Filename;
            else if (!SemanticVersionRangeCollection.KnownMetaVersions.Supports(Container.MetaFile.MetaVersion))
                return String.Format(Resources.err_MetaVersion, Container.MetaFile.MetaVersion);
            else
                return base.Verify();
        }

        #region private Functions

        //Methods
        private static List<DownloadBlock> LoadBlocks(String filename)
        {
            var blocks = new List<DownloadBlock>();
            GC.Collect();
            using (var stream = File.OpenRead(filename))
            {
                // Convert.ToInt32 throws OverflowException for a file of 2 GiB or more, so the
                // block size stays within int range.
                var size = Convert.ToInt32(stream.Length);
                var block = new DownloadBlock(size);
                block.NumberOfEncriptedBytes = 0;
                block.Encryption = 0;
                block.HasLengthInfo = false;
                block.StartAddress = 0;
                byte[] buffer = new byte[64 * 1024]; // 64 kb buffer
                int bytesRead;
                while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // A short read trims the buffer so that AddRange copies only the bytes
                    // actually read. For example, a 70,000-byte file reads 65,536 bytes and then
                    // 4,464.
                    if(bytesRead < buffer.Length)
                    {
                        Array.Resize(ref buffer, bytesRead);
                    }
                    block.ByteData.AddRange(buffer);
                }
                block.NumberOfBytes = size;
                blocks.Add(block);
            }
            return blocks;
        }

        #endregion
    }
}

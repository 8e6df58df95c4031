using System;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Head of a meta data block: type, version, offset and size of the payload that follows it.
    /// </summary>
    public struct MetaDataDescriptor
    {
        public const int SizeOf = 8;

        public UInt16 Type;
        public UInt16 Version;
        public UInt16 PayloadOffset;
        public UInt16 PayloadSize;
    }

    /// <summary>
    /// Payload head of the module port meta data: the OR of all cycle selectors of the file.
    /// </summary>
    public struct ModulePortSequenceDescriptorHeader
    {
        public const int SizeOf = 4;

        public UInt32 CycleSelector;
    }

    /// <summary>
    /// One entry per sensor after the header: its selector and the largest frame delay seen.
    /// </summary>
    public struct ModulePortSequenceDescriptor
    {
        public const int SizeOf = 8;

        public UInt32 Selector;
        public byte MaxFrameDelay;
        public byte Res0;
        public byte Res1;
        public byte Res2;
    }
}

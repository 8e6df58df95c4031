/*
 * Meta data block type numbers; ModulePortSequenceDescriptorType has value 0.
 */
namespace SmartFrame.Modules.DataPro.UMRR
{
    public enum MetaDataTypes : int
    {
        ModulePortSequenceDescriptorType,
    }
}

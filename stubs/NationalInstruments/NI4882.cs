// Stand-in for NI-488.2 (NationalInstruments.NI4882). The callers here only import the namespace
// and reach their GPIB instruments through VISA, so it holds no callable member.
namespace NationalInstruments.NI4882
{
    internal static class NamespaceHolder
    {
    }
}

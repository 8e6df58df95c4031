/*
 * Section 302 constants with alternate 2006 and Max0 of 22. Predecessor1/2 are at 0–1 and
 * Successor1/2 at 2–3, followed by Bidirectional, Cycle and Width at 4–6.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class Spline
  {
    public const int Section = 302;
    public const int SectionTMIfc = 2006;
    public const uint Dim = 1;
    public const uint Max0 = 22;
    public const int Predecessor1 = 0;
    public const int Predecessor2 = 1;
    public const int Successor1 = 2;
    public const int Successor2 = 3;
    public const int Bidirectional = 4;
    public const int Cycle = 5;
    public const int Width = 6;
  }
}

/*
 * Section 3050 constants in which Bias_ClassN sits at index N for classes 0 to 9.
 * ClassRestrictionBicycleLane is at 10.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class ObjectCassificationParam
  {
    public const int Section = 3050;
    public const uint Dim = 0;
    /// <summary>
    /// TMTrackingParam places its BiasClass entries at 21 to 30, so an index from one class does
    /// not carry over to the other.
    /// </summary>
    public const int Bias_Class0 = 0;
    public const int Bias_Class1 = 1;
    public const int Bias_Class2 = 2;
    public const int Bias_Class3 = 3;
    public const int Bias_Class4 = 4;
    public const int Bias_Class5 = 5;
    public const int Bias_Class6 = 6;
    public const int Bias_Class7 = 7;
    public const int Bias_Class8 = 8;
    public const int Bias_Class9 = 9;
    public const int ClassRestrictionBicycleLane = 10;
  }
}

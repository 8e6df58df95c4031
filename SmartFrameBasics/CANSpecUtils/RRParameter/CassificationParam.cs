/*
 * Section 250 constants, Dim 0, naming eleven entry indices from 0 to 10.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class CassificationParam
  {
    public const int Section = 250;
    public const uint Dim = 0;
    public const int Appearace_Arr0 = 0;
    public const int Appearace_Arr1 = 1;
    public const int Appearace_Arr2 = 2;
    public const int Appearace_Arr3 = 3;
    public const int Appearace_Arr4 = 4;
    /// <summary>
    /// The Dep entries sit five above the matching Arr entries, so Appearace_Dep2 is Appearace_Arr2
    /// plus 5, which gives 7.
    /// </summary>
    public const int Appearace_Dep0 = 5;
    public const int Appearace_Dep1 = 6;
    public const int Appearace_Dep2 = 7;
    public const int Appearace_Dep3 = 8;
    public const int Appearace_Dep4 = 9;
    public const int RCS_BikeThreshold = 10;
  }
}

namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class EnvModelParam
  {
    /// <summary>
    /// Single on/off parameter for the environment model.
    /// </summary>
    public const int Section = 3073;
    public const uint Dim = 0;
    public const int Active = 0;
  }
}

/* Stand-in for the PLCopen Safety function block SF_EmergencyStop_V1_00 of the safety runtime's library. */
public struct SF_EmergencyStop_V1_00
{
  public bool Activate;
  public bool S_EStopIn;
  public bool S_StartReset;
  public bool S_AutoReset;
  public bool Reset;
  public bool S_EStopOut;
  /// <summary>
  /// Unlike the PLCopen block, there are no Ready or DiagCode outputs.
  /// </summary>
  public bool Error;

  /* 0 idle, 1 wait for S_EStopIn, 2 wait for Reset, 3 safety output enabled, 4 static reset error */
  private int state;
  private bool resetOld;

  public void __SF_EmergencyStop_V1_00()
  {
    if (!Activate)
    {
      state = 0;
    }
    else if (state == 0)
    {
      state = S_StartReset && S_EStopIn ? 3 : 1;
    }
    else if (state == 4)
    {
      if (!Reset) state = 1;
    }
    else if (!S_EStopIn)
    {
      /* Reset held while waiting for S_EStopIn is a static reset */
      state = Reset ? 4 : 1;
    }
    else if (state == 1)
    {
      state = S_AutoReset ? 3 : 2;
    }
    else if (state == 2 && Reset && !resetOld)
    {
      state = 3;
    }
    resetOld = Reset;

    S_EStopOut = state == 3;
    Error = state == 4;
  }
}

/* Plain stand-in for the safe drive's motion function block SF_oS_MOTION_Basic_BR: no drive, only its DiagCode. */
/* Each S_Control_ input is TRUE when its function is not requested. */
public struct SF_oS_MOTION_Basic_BR
{
  public bool Activate;
  public bool S_Control_Reset;
  public bool S_Control_Activate;
  public bool S_Control_SS1;
  public bool S_Control_STO;
  public bool S_Control_STO1;
  public bool S_Control_SBC;
  public short S_AxisID;
  public ushort DiagCode;

  private bool acknowledged;
  private bool resetOld;

  public void __SF_oS_MOTION_Basic_BR()
  {
    bool active = Activate && S_Control_Activate;
    bool stoRequest = !(S_Control_STO && S_Control_STO1);
    bool request = stoRequest || !S_Control_SS1;

    /* After any STO/SS1 request, and at first start, a rising edge of S_Control_Reset acknowledges the restart */
    if (!active || request)
    {
      acknowledged = false;
    }
    else if (S_Control_Reset && !resetOld)
    {
      acknowledged = true;
    }
    resetOld = S_Control_Reset;

    DiagCode = 0;
    if (active)
    {
      DiagCode = (ushort)(0x8000
        | (stoRequest ? 0x0001 : 0)
        | (!S_Control_SS1 ? 0x0002 : 0)
        | (!S_Control_SBC ? 0x0004 : 0)
        | (!request && !acknowledged ? 0x0008 : 0));
    }
  }
}

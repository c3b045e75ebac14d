/* Stand-in for the IEC 61131-3 pulse timer TP of the safety runtime's library. PT in ms of PlcClock. */
public struct TP
{
  public bool IN;
  public int PT;
  /// <summary>
  /// No ET output, unlike IEC TP.
  /// </summary>
  public bool Q;

  private bool inOld;
  private long start;

  public void __TP()
  {
    /* A rising edge of IN while Q is FALSE starts a pulse of PT ms, whatever IN does meanwhile */
    if (IN && !inOld && !Q)
    {
      Q = true;
      start = PlcClock.Milliseconds;
    }
    if (Q && PlcClock.Milliseconds - start >= PT)
    {
      Q = false;
    }
    inOld = IN;
  }
}

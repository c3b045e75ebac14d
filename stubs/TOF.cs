/* Stand-in for the IEC 61131-3 off-delay timer TOF of the safety runtime's library. PT in ms of PlcClock. */
public struct TOF
{
  public bool IN;
  public int PT;
  /// <summary>
  /// No ET output, unlike IEC TOF.
  /// </summary>
  public bool Q;

  private bool inOld;
  private long start;

  public void __TOF()
  {
    /* Q follows IN at once when IN is TRUE, and PT ms after the falling edge of IN */
    if (!IN && inOld)
    {
      start = PlcClock.Milliseconds;
    }
    if (IN)
    {
      Q = true;
    }
    else if (PlcClock.Milliseconds - start >= PT)
    {
      Q = false;
    }
    inOld = IN;
  }
}

/* Stand-in for the safety runtime's clock: the runtime advances it each cycle, the timers in stubs/ read it. */
public static class PlcClock
{
  public static long Milliseconds;
}

/*
 * Drives Main through xUnit as the runtime would: tests set public static inputs, then Run
 * advances PlcClock in 10 ms cycles and calls __Main once per cycle, and outputs are read from
 * static fields or from the instance. xUnit builds a new MainTests, and so a new Main, for each
 * test. Statics would otherwise carry over between tests, so the constructor clears them first.
 * Most tests call Ready, then change one input and check what follows.
 */
using System;
using System.Reflection;
using Xunit;
using static Main;

/* One class: Main's inputs are static, so each test starts from their defaults */
public class MainTests
{
  private readonly Main main = new Main();

  public MainTests()
  {
    foreach (var field in typeof(Main).GetFields(BindingFlags.Public | BindingFlags.Static))
    {
      // Activator.CreateInstance of a value type gives its default, so each bool becomes false and
      // each ushort 0. PlcClock keeps running across tests, which the stub timers allow because
      // they only use differences of it.
      if (!field.IsLiteral) field.SetValue(null, Activator.CreateInstance(field.FieldType));
    }
  }

  /* Runs the task for ms in 10 ms cycles, as the runtime does */
  private void Run(int ms)
  {
    // ms is rounded up to whole cycles: Run(490) makes 49 cycles, Run(5) one and Run(0) none.
    for (int t = 0; t < ms; t += 10)
    {
      PlcClock.Milliseconds += 10;
      main.__Main();
    }
  }

  private void ResetEStop()
  {
    // The stub E-stop FB needs a rising edge of Reset. Reset still held while S_EStopIn is FALSE
    // would put it in its static reset error, so Reset drops again on the next cycle.
    resetEStop = true;
    Run(10);
    resetEStop = false;
    Run(10);
  }

  /* All modules, wiring and buttons OK, key switch in run, door closed and locked, E-stop reset */
  private void Ready()
  {
    SafeModule02Ok = SafeModule11Ok = SafeModule12Ok = SafeModule116Ok = true;
    SafeModule117Ok = SafeModule212Ok = SafeModule213Ok = true;
    eStopButtonOWS = eStopButtonOWSWiringOk = eStopButtonPendant = eStopButtonPendantWiringOk = true;
    keySwitchInRunPos = keySwitchWiringOk = true;
    cfGateClosedStatus = cfGateClosedWiringOk = cfGateLockStatus = true;
    // Three cycles with the inputs true come before the reset pulse, so its edge does not fall in
    // the first cycle the inputs are seen.
    Run(30);
    ResetEStop();
  }

  [Fact]
  public void ModuleStatusNeedsAllSevenModules()
  {
    Ready();
    Assert.True(AllSMOkToPlc);
    SafeModule212Ok = false;
    Run(10);
    Assert.False(AllSMOkToPlc);
  }

  [Fact]
  public void ResetReleasesModuleOutputsFor500ms()
  {
    // There is no Ready call, so the release pulse is expected even with every input at its
    // default.
    resetSafeMc = true;
    Run(10);
    resetSafeMc = false;
    Assert.True(SaveModule02OutputRelease && SafeModule213OutputRelease);
    // Traced for a TP with PT 500: the first cycle sets start at clock c+10. After Run(490) the
    // clock is c+500, and a difference of 490 keeps Q. At c+510 the difference reaches 500 and Q
    // drops.
    Run(490);
    Assert.True(SaveModule02OutputRelease && SafeModule213OutputRelease);
    Run(10);
    Assert.False(SaveModule02OutputRelease || SafeModule213OutputRelease);
  }

  [Fact]
  public void EmergencyStopNeedsBothButtonsAndAReset()
  {
    Ready();
    Assert.True(main.eStopCmdOut && eStopCmdOutToPlc);

    eStopButtonPendant = false;
    Run(10);
    Assert.False(main.eStopCmdOut || eStopCmdOutToPlc);
    Assert.False(eStopButtonPendantActToPlc);

    /* Reset held while the button is pressed is the FB's static reset error */
    resetEStop = true;
    Run(10);
    Assert.False(eStopButtonPendantOkToPlc);
    Assert.True(eStopButtonOWSOkToPlc);
    resetEStop = false;
    Run(10);
    Assert.True(eStopButtonPendantOkToPlc);

    /* Released again, it stays off until the next reset */
    eStopButtonPendant = true;
    // Two cycles without a reset edge leave the stub FB waiting for Reset.
    Run(20);
    Assert.False(eStopCmdOutToPlc);
    ResetEStop();
    Assert.True(eStopCmdOutToPlc);

    SafeModule116Ok = false;
    Run(10);
    Assert.False(eStopButtonOWSOkToPlc || eStopCmdOutToPlc);
  }

  [Fact]
  public void CycleStartIsA500msPulseOnlyWithEStopOk()
  {
    Ready();
    startPbOWSWiringOk = startPbOWS = true;
    Run(10);
    Assert.True(startPbOWSActToPlc);
    Run(490);
    Assert.True(startPbOWSActToPlc);
    Run(10);
    Assert.False(startPbOWSActToPlc);

    // Start is released first, so setting it again is a new rising edge, which the pressed E-stop
    // now blocks.
    startPbOWS = false;
    eStopButtonOWS = false;
    Run(10);
    startPbOWS = true;
    Run(10);
    Assert.False(startPbOWSActToPlc);
  }

  [Fact]
  public void CycleStopIsBlockedFor1000msAfterRelease()
  {
    Ready();
    stopPbOWSWiringOk = true;
    Run(10);
    Assert.True(stopPbOWSActToPlc);

    // True here means pressed. The test expects the active output to return only on the 100th
    // cycle after release: 99 cycles in Run(990), then one more.
    stopPbOWS = true;
    Run(10);
    Assert.False(stopPbOWSActToPlc);
    stopPbOWS = false;
    Run(990);
    Assert.False(stopPbOWSActToPlc);
    Run(10);
    Assert.True(stopPbOWSActToPlc);

    SafeModule117Ok = false;
    Run(10);
    Assert.False(stopPbOWSActToPlc || stopPbOWSWiringOkToPlc);
  }

  [Fact]
  public void PendantMovesOnlyInPendantModeWithEnableSwitch()
  {
    Ready();
    pendantEnableSwEnabledPos = pendantEnableSwWiringOk = true;
    Run(10);
    Assert.False(allowPendantMovesToPlc);
    InPendantModeFromPlc = true;
    Run(10);
    Assert.True(allowPendantMovesToPlc);
    pendantEnableSwEnabledPos = false;
    Run(10);
    Assert.False(allowPendantMovesToPlc);
    pendantEnableSwEnabledPos = true;
    eStopButtonOWS = false;
    Run(10);
    Assert.False(allowPendantMovesToPlc);
  }

  [Fact]
  public void ToolDoorStatusAndLockCommand()
  {
    Ready();
    Assert.True(cfGateClosedToPlc && cfGateClosedLockedToPlc && cfGateLockCmd);

    InSafeModeFromPlc = true;
    Run(10);
    Assert.False(cfGateLockCmd);
    // In safe mode the lock command comes only when the PLC requests it.
    cfLockGateFromPlc = true;
    Run(10);
    Assert.True(cfGateLockCmd);

    // Losing module 213 drops only the locked status, while losing module 212 also drops the
    // closed and wiring status.
    SafeModule213Ok = false;
    Run(10);
    Assert.True(cfGateClosedToPlc);
    Assert.False(cfGateClosedLockedToPlc);
    SafeModule212Ok = false;
    Run(10);
    Assert.False(cfGateClosedToPlc || cfGateClosedWiringOkToPlc);
  }

  [Fact]
  public void KeySwitchAndSafeMode()
  {
    Ready();
    Assert.True(keySwitchInRunPLC && main.SafeDriveEnable);
    Assert.False(InSafeModeToPlc);

    InSafeModeFromPlc = true;
    Run(10);
    Assert.False(main.SafeDriveEnable || InSafeModeToPlc);

    keySwitchInRunPos = false;
    Run(10);
    Assert.False(keySwitchInRunPLC);
    Assert.True(InSafeModeToPlc);

    InSafeModeFromPlc = false;
    keySwitchInRunPos = true;
    keySwitchWiringOk = false;
    Run(10);
    Assert.False(keySwitchInRunPLC || main.SafeDriveEnable);
  }

  [Fact]
  public void SafeAxesNeedResetAndDropToSS1()
  {
    Ready();
    InManualModeFromPlc = axOutEEnableFromPlc = axInESEnableFromPlc = true;
    axOutEBrakeRelReqFromPlc = axInEBrakeRelReqFromPlc = true;
    Run(10);
    // 0x8008 is the stub's active bit 0x8000 plus 0x0008, restart not yet acknowledged; no STO,
    // SS1 or SBC bit is set.
    Assert.Equal(0x8008, axOutEDiagCode);
    Assert.Equal(0x8008, axInEDiagCode);

    resetSafeMc = true;
    Run(10);
    Assert.Equal(0x8000, axOutEDiagCode);
    Assert.Equal(0x8000, axInEDiagCode);
    resetSafeMc = false;

    /* The mode-switch TOF keeps the drives enabled for 250 ms */
    InManualModeFromPlc = false;
    Run(250);
    Assert.Equal(0x8000, axOutEDiagCode);
    // The 26th cycle shows 0x8002, the SS1 request bit.
    Run(10);
    Assert.Equal(0x8002, axOutEDiagCode);
    Assert.Equal(0x8002, axInEDiagCode);

    InManualModeFromPlc = true;
    Run(10);
    // The stub clears the acknowledgement on any SS1 or STO request, so bit 0x0008 returns once
    // manual mode is back.
    Assert.Equal(0x8008, axOutEDiagCode);
    eStopButtonOWS = false;
    axInEBrakeRelReqFromPlc = false;
    Run(10);
    Assert.Equal(0x8002, axOutEDiagCode);
    // 0x8006 adds 0x0004, the stub's bit for S_Control_SBC FALSE, to the SS1 bit 0x0002.
    Assert.Equal(0x8006, axInEDiagCode);
  }

  [Fact]
  public void SpindleAndZNeedModule02AndADoorLockedInProduction()
  {
    Ready();
    InProductionModeFromPlc = axSpindleEnableFromPlc = axZEnableFromPlc = true;
    Run(10);
    Assert.True(axSpindleEnableCmd && axZEnableCmd);

    SafeModule02Ok = false;
    Run(10);
    Assert.False(axSpindleEnableCmd || axZEnableCmd);
    SafeModule02Ok = true;

    cfGateLockStatus = false;
    Run(260);
    Assert.False(axSpindleEnableCmd || axZEnableCmd);
  }

  [Fact]
  public void PumpNeedsTheDoorClosedAndLocked()
  {
    Ready();
    cfPumpEnableFromPlc = true;
    Run(10);
    Assert.True(cfPumpEnableCmd);
    cfGateClosedStatus = false;
    Run(10);
    Assert.False(cfPumpEnableCmd);
  }
}

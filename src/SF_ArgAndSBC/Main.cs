/// <summary>
/// Combines safety inputs into output flags and enable commands on every call to __Main. The static
/// fields are the shared input and output signals. The instance fields hold values computed during
/// one call, plus timer and safety block instances whose state carries over from call to call.
/// __Main works in a fixed order: module status, release pulse, the two e-stop blocks, pushbuttons,
/// pendant, gate, then drive enables. Later steps read flags set earlier in the same call, such as
/// eStopCmdOut, SafeDriveEnable and tmrModeSwitch.Q, so reordering the sections would make them use
/// values from the previous call.
/// </summary>
public class Main
{
  public const bool CONST_BOOL_1 = true;
  public const bool CONST_DTSAFEBOOL_0 = false;
  public const bool CONST_DTSAFEBOOL_1 = true;
  public const short CONST_DTSAFEINT_0 = 0;
  public const short CONST_DTSAFEINT_1 = 1;
  public const int CONST_SAFETIME_250 = 250;
  public const int CONST_SAFETIME_500 = 500;
  public const int CONST_SAFETIME_1000 = 1000;
  public const int CONST_TIME_500 = 500;

  /// <summary>
  /// Static flags are the exchanged signals: the FromPlc fields are read here, and the ToPlc, Ok,
  /// Cmd and DiagCode fields are written by __Main.
  /// </summary>
  public static bool allowPendantMovesToPlc;
  public static bool AllSMOkToPlc;
  public static bool axInEBrakeRelReqFromPlc;
  public static ushort axInEDiagCode;
  public static bool axInESEnableFromPlc;
  public static bool axOutEBrakeRelReqFromPlc;
  public static ushort axOutEDiagCode;
  public static bool axOutEEnableFromPlc;
  public static bool axSpindleBrakeRelReqFromPlc;
  public static ushort axSpindleDiagCode;
  public static bool axSpindleEnableCmd;
  public static bool axSpindleEnableFromPlc;
  public static bool axZBrakeRelReqFromPlc;
  public static ushort axZDiagCode;
  public static bool axZEnableCmd;
  public static bool axZEnableFromPlc;
  public static bool cfGateClosedLockedToPlc;
  public static bool cfGateClosedStatus;
  public static bool cfGateClosedToPlc;
  public static bool cfGateClosedWiringOk;
  public static bool cfGateClosedWiringOkToPlc;
  public static bool cfGateLockCmd;
  public static bool cfGateLockStatus;
  public static bool cfLockGateFromPlc;
  public static bool cfPumpEnableCmd;
  public static bool cfPumpEnableFromPlc;
  public static bool eStopButtonOWS;
  public static bool eStopButtonOWSActToPlc;
  public static bool eStopButtonOWSOkToPlc;
  public static bool eStopButtonOWSWiringOk;
  public static bool eStopButtonPendant;
  public static bool eStopButtonPendantActToPlc;
  public static bool eStopButtonPendantOkToPlc;
  public static bool eStopButtonPendantWiringOk;
  public static bool eStopCmdOutToPlc;
  public static bool InCycleFromPlc;
  public static bool InEmoModeFromPlc;
  public static bool InManualModeFromPlc;
  public static bool InPendantModeFromPlc;
  public static bool InProductionModeFromPlc;
  public static bool InSafeModeFromPlc;
  public static bool InSafeModeToPlc;
  public static bool keySwitchInRunPLC;
  public static bool keySwitchInRunPos;
  public static bool keySwitchWiringOk;
  public static bool keySwitchWiringOkPlc;
  public static bool pendantEnableSwEnabledPos;
  public static bool pendantEnableSwEnabledToPlc;
  public static bool pendantEnableSwWiringOk;
  public static bool pendantEnableSwWiringOkToPlc;
  public static bool resetEStop;
  public static bool resetSafeMc;
  public static bool SafeModule02Ok;
  public static bool SafeModule116Ok;
  public static bool SafeModule117Ok;
  public static bool SafeModule11Ok;
  public static bool SafeModule12Ok;
  public static bool SafeModule212Ok;
  public static bool SafeModule213Ok;
  public static bool SafeModule213OutputRelease;
  public static bool SaveModule02OutputRelease;
  public static bool startPbOWS;
  public static bool startPbOWSActToPlc;
  public static bool startPbOWSWiringOk;
  public static bool startPbOWSWiringOkToPlc;
  public static bool stopPbOWS;
  public static bool stopPbOWSActToPlc;
  public static bool stopPbOWSWiringOk;
  public static bool stopPbOWSWiringOkToPlc;

  /// <summary>
  /// Per-call results that later sections of __Main read back, for example eStopCmdOut gating the
  /// start button, the pendant and SafeDriveEnable.
  /// </summary>
  public bool SafeDriveEnable;
  public bool allowPendantMoves;
  public bool eStopCmdOut;
  public bool cfGateClosedLocked;
  public bool cfGateClosed;
  public bool cfGateLocked;
  public bool keySwitchInRun;

  /// <summary>
  /// These block instances keep state between calls, and their outputs only change when __Main
  /// calls them, so the timers can only run out if __Main is called repeatedly.
  /// </summary>
  public SF_oS_MOTION_Basic_BR sffbAxInE_Enable;
  public SF_oS_MOTION_Basic_BR sffbAxOutE_Enable;
  public SF_EmergencyStop_V1_00 sffbEStopOws;
  public SF_EmergencyStop_V1_00 sffbEStopPendant;
  public TOF tmrModeSwitch;
  public TP tmrModuleRelease;
  public TP tmrStartPbPulse;
  public TP tmrStopPbPulse;

  /// <summary>
  /// Each CONST_DTSAFEBOOL_1 term in the AND chain below is true, so AllSMOkToPlc depends only on
  /// the seven SafeModule flags 02, 11, 12, 116, 117, 212 and 213, and one false module makes it
  /// false.
  /// </summary>
  public void __Main()
  {
    /* Module status check */
    /* ---------------------------------------------------------------------------------------------------------------------- */
		AllSMOkToPlc = SafeModule02Ok
			&& CONST_DTSAFEBOOL_1
			&& CONST_DTSAFEBOOL_1

			&& SafeModule11Ok
			&& SafeModule12Ok
			&& CONST_DTSAFEBOOL_1
			&& CONST_DTSAFEBOOL_1

			&& CONST_DTSAFEBOOL_1
			&& SafeModule116Ok
			&& SafeModule117Ok
			&& CONST_DTSAFEBOOL_1

			&& SafeModule212Ok
			&& SafeModule213Ok
			&& CONST_DTSAFEBOOL_1
			&& CONST_DTSAFEBOOL_1;

    /* Module Release Request */
    /* ---------------------------------------------------------------------------------------------------------------------- */
    tmrModuleRelease.IN = resetEStop || resetSafeMc;
    // Either reset request starts one 500 pulse, and the same pulse drives both module output
    // releases below.
    tmrModuleRelease.PT = CONST_TIME_500;
    tmrModuleRelease.__TP();

		/* Reset E-Stop -> 500ms TP -> Output Release */
		SaveModule02OutputRelease = tmrModuleRelease.Q;
		SafeModule213OutputRelease = tmrModuleRelease.Q;

    /* Emergency stop */
    /* ---------------------------------------------------------------------------------------------------------------------- */
    sffbEStopOws.Activate = CONST_BOOL_1;
    sffbEStopOws.S_EStopIn = eStopButtonOWS;
    sffbEStopOws.S_StartReset = CONST_DTSAFEBOOL_0; // Do not use start
    sffbEStopOws.S_AutoReset = CONST_DTSAFEBOOL_0; // Do not use auto
    sffbEStopOws.Reset = resetEStop;
    // Activate is true and start and auto reset are false, so after the block trips only the Reset
    // input, fed from resetEStop, can be used to restore S_EStopOut.
    sffbEStopOws.__SF_EmergencyStop_V1_00();

		eStopButtonOWSActToPlc = sffbEStopOws.S_EStopOut;

    // Unlike the pendant check below, the OWS button also needs SafeModule116Ok to count as OK.
    eStopButtonOWSOkToPlc = !(sffbEStopOws.Error) 
			&& eStopButtonOWSWiringOk
			&& SafeModule116Ok;

    sffbEStopPendant.Activate = CONST_BOOL_1;
    sffbEStopPendant.S_EStopIn = eStopButtonPendant;
    sffbEStopPendant.S_StartReset = CONST_DTSAFEBOOL_0; // Do not use start
    sffbEStopPendant.S_AutoReset = CONST_DTSAFEBOOL_0; // Do not use auto
    sffbEStopPendant.Reset = resetEStop;
    sffbEStopPendant.__SF_EmergencyStop_V1_00();

		eStopButtonPendantActToPlc = sffbEStopPendant.S_EStopOut;

		eStopButtonPendantOkToPlc = !(sffbEStopPendant.Error)
		  && eStopButtonPendantWiringOk;

    // All four terms must be true, so tripping or a fault on either e-stop clears eStopCmdOut for
    // the start button, the pendant and the drive enable.
    eStopCmdOut   = 
			eStopButtonOWSActToPlc 
			&& eStopButtonOWSOkToPlc 
			&& eStopButtonPendantActToPlc 
			&& eStopButtonPendantOkToPlc;

		eStopCmdOutToPlc = eStopCmdOut;

    /* Buttons */
    /* ---------------------------------------------------------------------------------------------------------------------- */

    /* Cycle Start pushbutton on the OWS, startPbOWS, with a safety module to do wiring and cross-fault monitoring */

    startPbOWSWiringOkToPlc = startPbOWSWiringOk && SafeModule117Ok;

    // A TP block is triggered only by a rising edge of IN, so holding the button produces one 500
    // pulse rather than a steady signal.
    tmrStartPbPulse.IN = startPbOWSWiringOkToPlc
                          && startPbOWS
                          && eStopCmdOut;
    tmrStartPbPulse.PT = CONST_SAFETIME_500;
    tmrStartPbPulse.__TP();

    startPbOWSActToPlc = tmrStartPbPulse.Q;

    /* Cycle Stop pushbutton on the OWS, stopPbOWS, no safety module required - NC pushbutton conencted to safety relay */

    tmrStopPbPulse.IN = stopPbOWS;
    tmrStopPbPulse.PT = CONST_SAFETIME_1000;
    tmrStopPbPulse.__TP();
    
    stopPbOWSWiringOkToPlc = stopPbOWSWiringOk && SafeModule117Ok;
    // For example, when stopPbOWS rises the pulse runs for 1000, and if stopPbOWS falls again
    // after 200 the output stays false for another 800 before it can return to true.
    stopPbOWSActToPlc = (!(tmrStopPbPulse.Q || stopPbOWS)) && stopPbOWSWiringOkToPlc;
                         
    /* Pendant */
    /* ----------------------------------------------------------------------------------------------------------------------*/

    /*  Pendant enable switch with two contacts and a safety module to do wiring and cross-fault monitoring */
    pendantEnableSwEnabledToPlc = pendantEnableSwEnabledPos;
    pendantEnableSwWiringOkToPlc = pendantEnableSwWiringOk;
        
    // Pendant moves need pendant mode from the PLC, the e-stop chain OK, the enable switch pressed
    // and its wiring OK. The constant term is always true.
    allowPendantMoves = InPendantModeFromPlc 
                         && CONST_DTSAFEBOOL_1
                         && eStopCmdOut 
                         && pendantEnableSwEnabledToPlc 
                         && pendantEnableSwWiringOkToPlc;

		allowPendantMovesToPlc = allowPendantMoves;

    /* Tooling door / pump interlock gate */
    /* ----------------------------------------------------------------------------------------------------------------------*/

    /* Solenoid used to lock the door closed so it cannot be easily opened. Switch and safety module 213 to do both wiring */
    /* and cross-fault monitoring for both lock and gate plus one input to spare. */

    cfGateLocked = cfGateLockStatus && SafeModule213Ok && SafeModule212Ok;

		cfGateClosedWiringOkToPlc = SafeModule212Ok && cfGateClosedWiringOk;

    cfGateClosed = cfGateClosedStatus && cfGateClosedWiringOkToPlc;
		cfGateClosedToPlc = cfGateClosed;

    // Production mode and the pump enable use this combined flag, so an unlocked but closed gate
    // blocks both.
    cfGateClosedLocked = cfGateLocked && cfGateClosed;
		cfGateClosedLockedToPlc = cfGateClosedLocked;

    /* Drive controls */
    /* ----------------------------------------------------------------------------------------------------------------------*/

    /* Key switch with two contacts and a safety module to do wiring and cross-fault monitoring. Define a drive enable */
    /* based on the key switch position and no e-stop. This is used to enable the sf drives. We are in safe mode when */
    /* keyswitch position is safe mode or emergency mode */

    keySwitchWiringOkPlc = keySwitchWiringOk && SafeModule116Ok;
    keySwitchInRun = keySwitchInRunPos && keySwitchWiringOkPlc; 
    keySwitchInRunPLC = keySwitchInRun;

    // Safe mode is reported only while the key switch is not read as Run and the PLC reports safe
    // or emergency mode.
    InSafeModeToPlc = !(keySwitchInRun) && (InSafeModeFromPlc || InEmoModeFromPlc);

    // The lock is commanded whenever the PLC is in neither safe nor emergency mode. In those modes
    // it is commanded only if cfLockGateFromPlc is set.
    cfGateLockCmd = !(InSafeModeFromPlc || InEmoModeFromPlc) || cfLockGateFromPlc;

    // keySwitchInRun already includes keySwitchWiringOk and SafeModule116Ok, so the result depends
    // on the e-stop chain, the key in Run and InSafeModeFromPlc being false.
    SafeDriveEnable = (eStopCmdOut && 
                        keySwitchInRun && 
                        keySwitchWiringOk && SafeModule116Ok) 
                       && !(InSafeModeFromPlc);

    // Manual and pendant modes enable the axes at once, while production mode also needs the gate
    // closed and locked. As an off-delay timer, Q stays true for 250 after IN drops.
    tmrModeSwitch.IN = (InProductionModeFromPlc && cfGateClosedLocked) 
                        || InManualModeFromPlc || InPendantModeFromPlc;
    tmrModeSwitch.PT = CONST_SAFETIME_250;
    tmrModeSwitch.__TOF();

    /* AX.O_E_ - Output servo - E - Vertical server axis */
    sffbAxOutE_Enable.Activate = CONST_BOOL_1;
    sffbAxOutE_Enable.S_Control_Reset = resetSafeMc;
    sffbAxOutE_Enable.S_Control_Activate = CONST_DTSAFEBOOL_1;
    // SS1 takes the combined drive enable, the PLC axis request and the mode timer. STO and STO1
    // are tied true, and the brake control follows the PLC brake release request.
    sffbAxOutE_Enable.S_Control_SS1 = SafeDriveEnable 
                                      && axOutEEnableFromPlc 
                                      && tmrModeSwitch.Q;
    sffbAxOutE_Enable.S_Control_STO = CONST_DTSAFEBOOL_1;
    sffbAxOutE_Enable.S_Control_STO1 = CONST_DTSAFEBOOL_1;
    sffbAxOutE_Enable.S_Control_SBC = axOutEBrakeRelReqFromPlc;
    sffbAxOutE_Enable.S_AxisID = CONST_DTSAFEINT_0;
    sffbAxOutE_Enable.__SF_oS_MOTION_Basic_BR();

    // The diagnostic code is copied out after the block call, so it reflects the inputs set in
    // this call.
    axOutEDiagCode = sffbAxOutE_Enable.DiagCode;


    /* AX.I_E_ - Input of the servo press, model - E - vertical axis of servo */
    sffbAxInE_Enable.Activate = CONST_BOOL_1;
    sffbAxInE_Enable.S_Control_Reset = resetSafeMc;
    sffbAxInE_Enable.S_Control_Activate = CONST_DTSAFEBOOL_1;
    sffbAxInE_Enable.S_Control_SS1 = SafeDriveEnable 
                                     && axInESEnableFromPlc 
                                     && tmrModeSwitch.Q;
    sffbAxInE_Enable.S_Control_STO = CONST_DTSAFEBOOL_1;
    sffbAxInE_Enable.S_Control_STO1 = CONST_DTSAFEBOOL_1;
    sffbAxInE_Enable.S_Control_SBC = axInEBrakeRelReqFromPlc;
    // This axis uses ID 1, and the output axis above uses ID 0.
    sffbAxInE_Enable.S_AxisID = CONST_DTSAFEINT_1;
    sffbAxInE_Enable.__SF_oS_MOTION_Basic_BR();

    // The output axis and this input axis are built from the same gating, and each uses its own
    // PLC enable and brake flags.
    axInEDiagCode = sffbAxInE_Enable.DiagCode;


    /* AX.S_Y_ - SPINDLE - Vertical Spindle */
    axSpindleEnableCmd = SafeDriveEnable 
                          && axSpindleEnableFromPlc 
                          && tmrModeSwitch.Q 
                          && SafeModule02Ok;
	
    /* AX.Z_AXIS_ */
    axZEnableCmd = SafeDriveEnable 
                    && axZEnableFromPlc 
                    && tmrModeSwitch.Q 
                    && SafeModule02Ok;
							
		/* CF_Pump Cutting Fluid Pump 	CF.PUMP_ */
		cfPumpEnableCmd = SafeDriveEnable 
		                   && cfPumpEnableFromPlc 
		                   && cfGateClosedLocked
		                   && SafeModule02Ok;
  }
}

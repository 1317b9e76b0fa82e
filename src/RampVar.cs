/*
 * Holds the per-variable state for a ramping move: tag IDs, values paired with quality codes, move
 * flags and status text, DMC limits, and snapshots of the initial limits and setpoint. InitVar
 * resets the working values to -9999 with quality 1 and clears the flags and text. Update1,
 * Update2 and ResetStatus each adjust part of that state depending on the current flags and
 * qualities.
 */
using AOLUtils;

namespace AOLEngineDLL
{
    public class RampVar
    {
        public int VarID;
        public short RampType;
        public int StepBoundTID;
        public int UB1TID;
        public int UB2TID;
        public int LB1TID;
        public int LB2TID;
        public int RT1ID;
        public int RT2ID;
        public int UT1ID;
        public int UT2ID;
        public float RT1Val;
        public float RT2Val;
        public bool VarOK;
        public float StartPosVal;
        public short StartPosQual;
        public string MoveStart;      //LOWERBOUND|UPPERBOUND|UNDEF
        public float StepBoundVal;
        public short MoveFlag;     //0-No Ramp Move, 1-Ramping Up, 2-ramping Down, 3-. 4-LimitReached on Ramp down, 5-LimitReached on Ramp up, 6-Ramp with DMC Variables limit
        public float IncrMove;
        public short CurMoveFlag;
        public float RampMoveValue;
        public short RampMoveQual;
        public float RampFlagVal;
        public string NRmpTxt;
        public string BNDTxt;
        public short MoveSign;    //0-No Move,1-Positive ramp Move,2-Negative ramp Move.

        public float UpboundVal;
        public float LowboundVal;
        public string CtrlState;
        public string OptState;
        public float ETFlagVal;
        public float RampTargetVal;
        public short RampTargetQual;
        public float DMCHighVal;
        public float DMCLowVal;
        public bool LoopStatus;
        public float CurDMCHighVal;
        public float CurDMCLowVal;
        public float SPVal;
        public short SPQual;

        public float IniDMCHighVal; 
        public float IniDMCLowVal;
        public bool IniLoopStatus;
        public float IniSPVal;
        public short IniSPQual;
        public float RTOResultsVal;
        public float RTOResultsMove;

         public float SPTol;
         public float EndTime;

        public short NextWrt;

        public void InitVar()
        {
            // Quality 1 goes with the -9999 value. Update1 and ResetStatus copy StartPosVal into
            // the target only when its quality is 0.
            this.StartPosVal = -9999f;
            this.StartPosQual = 1;

            this.RampTargetVal = -9999f;
            this.RampTargetQual = 1;

            this.IncrMove = -0f;
            this.MoveFlag = 0;

            this.MoveStart = "UNDEF";
            this.StepBoundVal = -9999f;

            this.RampMoveValue = -9999f;
            this.RampMoveQual = 1;

            // A zero flag lets the next Update2 call take effect.
            this.RampFlagVal = 0f;
            this.NRmpTxt = "";
            this.BNDTxt = "";
            this.MoveSign = 0;

        }
        public void Update1()
        {
            // Acts only when no move is flagged; while a move is flagged, the target and move
            // values are left as they are.
            if (this.MoveFlag == 0)     //'No Move
            {
                if (this.StartPosQual == 0)
                    this.RampTargetVal = this.StartPosVal;	//Sets the value to starting point
                else
                    this.RampTargetVal = -9999f;
                this.RampMoveValue = 0f;

                this.IncrMove=0f;
            }
        }

        public void Update2(string OV_NRMPTXT, float OV_RFlag)
        {
            // A negative flag leaves every field unchanged. Because this stores OV_RFlag, a
            // negative override makes later Update2 calls do nothing until InitVar sets the flag
            // back to 0.
            if (this.RampFlagVal >= 0)
            {
                this.BNDTxt = "";
                this.NRmpTxt = OV_NRMPTXT;
                this.RampFlagVal = OV_RFlag;

                this.MoveFlag = 0;
                this.MoveSign = 0;
            }
        }
        /// <summary>
        /// Same target and move reset as Update1, but it runs whatever MoveFlag is and leaves
        /// IncrMove untouched.
        /// </summary>
        public void ResetStatus()
        {
            if (this.StartPosQual == 0)
                this.RampTargetVal = this.StartPosVal;
            else
                this.RampTargetVal = -9999f;
            this.RampMoveValue = 0f;
        }
    }
}

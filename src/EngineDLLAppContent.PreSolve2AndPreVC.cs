/*
 * Runs the per-case script step that precedes a solve (PreSolve2) or the step named PreVC,
 * returning an Int32 status. Both look up a script name for the case and phase and check its
 * files. When access is granted, they wrap the script run in "{{APO" and "}}APO" journal comments
 * and dispatch on the model kind. PreSolve2 also runs solution-mode library scripts for other
 * model kinds and then saves an X file chosen by case number. A nonzero status sets iCasePhase to
 * 11 and calls CaseCleanup, while fault text collected in sErrMsg is rethrown with the routine
 * name added.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

using AOLUtils;
using SimulatorUtils;

namespace AOLEngineDLL
{
  public partial class EngineDLLAppContent : ClientAppContent
  {

#region -- public methods ----

    /// <summary>
    /// Returns 0 on success, -4 for script problems, -5 when the X file save fails, or 1020 or
    /// -1021 passed through from a script run; iCasePhase is written back only when cleanup runs.
    /// </summary>
    public static Int32 PreSolve2(IEngModel xModel, Int16 iCaseNo, ref Int16 iCasePhase)
    {
      // sErrMsg holds faults that become an exception at BailPoint, while iStat holds handled
      // failures that are returned after cleanup.
      string sErrMsg = "";
      Int32 iErr = 0;
      Int32 iStat = 0;

      try
      {
        // A blank or whitespace name skips the whole script section, but the method still goes on
        // to the X file save below.
        string sScriptName = GetScriptName(xModel, iCaseNo, iCasePhase, out iErr);
        Int16 iXFileNo;

        if (!String.IsNullOrWhiteSpace(sScriptName))
        {
          bool bModJScriptAccess, bModelScriptMissing, bModelScriptBadSS;
          List<string> lsActualScriptSSNames, lsModelScriptMemberNames;

          // The returned text and the two flags are checked in this order: error text, missing
          // file, bad subflowsheet name. Each failure is logged, sets -4 and jumps to BailPoint.
          sErrMsg = ScriptFilesExist(xModel, xModel.OnDirModelFolder, sScriptName, m_fnEngine,
            out bModJScriptAccess, out bModelScriptMissing, out bModelScriptBadSS,
            out lsActualScriptSSNames, out lsModelScriptMemberNames);

          if (sErrMsg != "")
          {
            MessageUtils.LogMessageToEngineLog(m_fnEngine, String.Format(AOLLocalization.Properties.Resources.ErrorEncounteredWhileCheckingScriptFileSpecification, sScriptName) + sErrMsg, true);
            // The text is cleared after logging so that BailPoint returns -4 and runs cleanup
            // instead of throwing.
            sErrMsg = "";
            iStat = -4;
            goto BailPoint;
          }

          if (bModelScriptMissing)
          {
            MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.OneOrMoreSpecifiedScriptFileIsMissing, true);
            iStat = -4;
            goto BailPoint;
          }

          if (bModelScriptBadSS)
          {
            MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.OneOrMoreInvalidTopLevelHYSYSEOSubflowsheetNameEncountered, true);
            iStat = -4;
            goto BailPoint;
          }

          // A script is run only when this flag is set; otherwise control falls through to the X
          // file save.
          if (bModJScriptAccess)
          {
            // A non-empty reply from JournalComment jumps straight to BailPoint, where it is
            // thrown without cleanup.
            sErrMsg = JournalComment(xModel, "{{APO");
            if (sErrMsg != "") goto BailPoint;

            // A+ models are tested first, then the two HYSYS EO types; both invokers report their
            // result through iErr.
            if (xModel.IsAPlusModel)
            {
              // Run A+ model optimization script
              APEOUtils.InvokeScriptDrvrForAPEO(xModel.APServer, xModel.SimEng,
                xModel.OnDirModelFolder, sScriptName,
                xModel.MsgTextParamName, xModel.MsgFlagParamName,
                m_fnEngine, ref iErr);
            }
            else if (xModel.ModelType == ModelFileTypes.ASPENHYSYSEO ||
                     xModel.ModelType == ModelFileTypes.ASPENHYSYSEOFleet)
            {
              // Run HYSYS model optimization script
              HYSYSEOUtils.InvokeScriptDrvrForHYSYSEO(xModel.CxsCase, xModel.OnDirModelFolder, sScriptName,
                lsActualScriptSSNames, lsModelScriptMemberNames,
                xModel.MsgTextParamName, xModel.MsgFlagParamName,
                m_fnEngine, ref iErr);
            }
            else
            {
              Int16 iSolMode;

              // A mode of 0 runs no library script, 2 runs PreRecon, and any other value runs
              // RunAMPreOptScripts followed by PreOpt.
              sErrMsg = GetSolMode(xModel, iCaseNo, out iSolMode);
              if (sErrMsg != "") goto BailPoint;

              if (iSolMode != 0)
              {
                if (iSolMode == 2)
                {
                  // IsAUModel models call the "Utilities" library; others call "Modeler" inside a
                  // try, so the after message is written only when that call returns.
                  if (xModel.IsAUModel)
                  {
                    xModel.AMObj.ActiveDocument.Flowsheet.InvokeLibraryScript("Utilities", "PreRecon");

                    if (m_MessageLevel >= 3)
                    {
                      string sMsg = AOLLocalization.Properties.Resources.AfterPreoptScript;
                      WriteEngineLog(sMsg);
                      MessageToClientPanels(sMsg);
                    }
                  }
                  else
                  {
                    try
                    {
                      xModel.AMObj.ActiveDocument.Flowsheet.InvokeLibraryScript("Modeler", "PreRecon");

                      if (m_MessageLevel >= 3)
                      {
                        string sMsg = AOLLocalization.Properties.Resources.AfterPreoptScript;
                        WriteEngineLog(sMsg);
                        MessageToClientPanels(sMsg);
                      }
                    }
                    catch (Exception eXcpt) { } // Cover up the "Not Implemented" response from modeler utility
                  }
                }
                else
                {
                  // A failure here is logged and returned as -4 with cleanup, not thrown.
                  sErrMsg = RunAMPreOptScripts(xModel);
                  if (sErrMsg != "")
                  {
                    iStat = -4;
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.ProblemInvokingPreOptimizationScripts + "\r\n" + sErrMsg, true);
                    sErrMsg = "";
                    goto BailPoint;
                  }

                  if (xModel.IsAUModel)
                  {
                    xModel.AMObj.ActiveDocument.Flowsheet.InvokeLibraryScript("Utilities", "PreOpt");

                    if (m_MessageLevel >= 3)
                    {
                      string sMsg = AOLLocalization.Properties.Resources.AfterPreoptScript;
                      WriteEngineLog(sMsg);
                      MessageToClientPanels(sMsg);
                    }
                  }
                  else
                  {
                    try
                    {
                      xModel.AMObj.ActiveDocument.Flowsheet.InvokeLibraryScript("Modeler", "PreOpt");

                      if (m_MessageLevel >= 3)
                      {
                        string sMsg = AOLLocalization.Properties.Resources.AfterPreoptScript;
                        WriteEngineLog(sMsg);
                        MessageToClientPanels(sMsg);
                      }
                    }
                    catch (Exception eXcpt) { } // Cover up the "Not Implemented" response from modeler utility
                  }
                }
              }
            }

            // These two codes are returned as they are, after setting phase 11 and cleanup,
            // skipping the closing journal comment and BailPoint. For example, iErr 1020 makes the
            // method return 1020 with iCasePhase 11.
            if (iErr == 1020 ||
                iErr == -1021)
            {
              iCasePhase = 11;
              CaseCleanup(xModel, iCaseNo, iCasePhase);

              iStat = iErr;
              return iStat;
            }

            sErrMsg = JournalComment(xModel, "}}APO");
            if (sErrMsg != "") goto BailPoint;

            // Any other nonzero code is mapped to -4, but only after the journal bracket has been
            // closed.
            if (iErr != 0)
            {
              iStat = -4;
              MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.ProblemInvokingScript + " " + sScriptName, true);
              goto BailPoint;
            }
          }
        }

        // Case 1 saves file 5, case 2 saves 9 and case 3 saves 14. Every path that reaches here
        // has iStat 0, so any other case number returns 0 without saving.
        if (iCaseNo == 1)
          iXFileNo = 5;
        else if (iCaseNo == 2)
          iXFileNo = 9; 
        else if (iCaseNo == 3)
          iXFileNo = 14;  
        else goto BailPoint;

        // A save failure is logged and returns -5, with cleanup run at BailPoint.
        XFileSave(xModel, iXFileNo, out iErr);
        if (iErr != 0) 
        {
          iStat = -5;
          MessageUtils.LogMessageToEngineLog(m_fnEngine, String.Format(AOLLocalization.Properties.Resources.ProblemSavingXFileId, iXFileNo), true);
        }
      }
      catch (Exception eXcpt) { sErrMsg = eXcpt.Message + "\r\n" + eXcpt.StackTrace; }

    // Any exception caught above leaves its message and stack trace in sErrMsg, so it takes the
    // throw branch.
    BailPoint:

      if (sErrMsg.Length > 0)
      {
        // The routine name comes from reflection on the running method. No cleanup runs on this
        // path, and iCasePhase is left unchanged.
        sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
        throw new Exception(sErrMsg);
      }
      else
      {
        // Cleanup happens here only for handled failures; the caller sees phase 11 through the ref
        // parameter.
        if (iStat != 0)
        {
          iCasePhase = 11;
          CaseCleanup(xModel, iCaseNo, iCasePhase);
        }
      }
      return iStat;
    } // PreSolve2

    /// <summary>
    /// Uses the same checks, journal bracket and A+ or HYSYS EO dispatch as PreSolve2, with no
    /// solution-mode branch and no X file save. For other model kinds no script runs, so iErr still
    /// holds the value from GetScriptName when it is tested below.
    /// </summary>
    public static Int32 PreVC(IEngModel xModel, Int16 iCaseNo, ref Int16 iCasePhase)
    {
      string sErrMsg = "";
      Int32 iErr = 0;
      Int32 iStat = 0;

      try
      {
        string sScriptName = GetScriptName(xModel, iCaseNo, iCasePhase, out iErr);

        if (!String.IsNullOrWhiteSpace(sScriptName))
        {
          bool bModJScriptAccess, bModelScriptMissing, bModelScriptBadSS;
          List<string> lsActualScriptSSNames, lsModelScriptMemberNames;

          sErrMsg = ScriptFilesExist(xModel, xModel.OnDirModelFolder, sScriptName, m_fnEngine,
            out bModJScriptAccess, out bModelScriptMissing, out bModelScriptBadSS, out lsActualScriptSSNames, out lsModelScriptMemberNames);

          if (sErrMsg != "")
          {
            // Unlike PreSolve2, a line break is placed before the checker's text.
            MessageUtils.LogMessageToEngineLog(m_fnEngine, String.Format(AOLLocalization.Properties.Resources.ErrorEncounteredWhileCheckingScriptFileSpecification, sScriptName) + "\r\n" + sErrMsg, true);
            sErrMsg = "";
            iStat = -4;
            goto BailPoint;
          }

          if (bModelScriptMissing)
          {
            MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.OneOrMoreSpecifiedScriptFileIsMissing, true);
            iStat = -4;
            goto BailPoint;
          }

          if (bModelScriptBadSS)
          {
            MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.OneOrMoreInvalidTopLevelHYSYSEOSubflowsheetNameEncountered, true);
            iStat = -4;
            goto BailPoint;
          }

          // If this flag is clear, the method returns 0 without running any script.
          if (bModJScriptAccess)
          {
            sErrMsg = JournalComment(xModel, "{{APO");
            if (sErrMsg != "") goto BailPoint;

            if (xModel.IsAPlusModel)
            {
              // Run A+ model optimization script
              APEOUtils.InvokeScriptDrvrForAPEO(xModel.APServer, xModel.SimEng,
                 xModel.OnDirModelFolder, sScriptName,
                 xModel.MsgTextParamName, xModel.MsgFlagParamName,
                 m_fnEngine, ref iErr);
            }
            else if (xModel.ModelType == ModelFileTypes.ASPENHYSYSEO ||
                    xModel.ModelType == ModelFileTypes.ASPENHYSYSEOFleet)
            {
              // Run HYSYS model optimization script
              HYSYSEOUtils.InvokeScriptDrvrForHYSYSEO(xModel.CxsCase, xModel.OnDirModelFolder, sScriptName,
                lsActualScriptSSNames, lsModelScriptMemberNames,
                xModel.MsgTextParamName, xModel.MsgFlagParamName,
                m_fnEngine, ref iErr);
            }

            // As in PreSolve2, these two codes are returned directly with phase 11, leaving the
            // journal bracket open.
            if (iErr == 1020 ||
                iErr == -1021)
            {
              iCasePhase = 11;
              CaseCleanup(xModel, iCaseNo, iCasePhase);

              iStat = iErr;
              return iStat;
            }

            sErrMsg = JournalComment(xModel, "}}APO");
            if (sErrMsg != "") goto BailPoint;

            // There is no jump here because BailPoint follows immediately, where -4 triggers
            // cleanup.
            if (iErr != 0)
            {
              iStat = -4;
              MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.ProblemInvokingScript + " " + sScriptName, true);
            }
          }
        }
      }
      catch (Exception eXcpt) { sErrMsg = eXcpt.Message + "\r\n" + eXcpt.StackTrace; }

    // Reached by jumps or by falling out of the try; exception text captured by the catch leads to
    // a throw.
    BailPoint:

      if (sErrMsg.Length > 0)
      {
        sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
        throw new Exception(sErrMsg);
      }
      else
      {
        // A nonzero iStat, such as -4, sets phase 11 and runs CaseCleanup before the status is
        // returned.
        if (iStat != 0)
        {
          iCasePhase = 11;
          CaseCleanup(xModel, iCaseNo, iCasePhase);
        }
      }
      return iStat;
    } // PreVC

#endregion

  } // EngineDLLAppContent class

} // namespace

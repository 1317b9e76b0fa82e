/*
 * Keeps the engine's task schedule sorted by run time and rebuilds the in-memory set of models
 * from the configuration database. AddToScheduleList skips a repeated non-removable task, asks
 * Bsearch for a 1-based slot in m_ScheduleList so RunAt stays in ascending order, and then bumps
 * m_NumTasks, which Bsearch has just reset to the list count. LoadModels releases the old models,
 * reads six tables, builds one APModel per Models row and indexes it by name and by MID. It then
 * picks the model whose case settings are pushed out as the EO model info, using GetFirstModelID
 * when exactly one RTO model is loaded. Each routine catches its own exceptions and turns them
 * into a message that ends with the routine name; AddToScheduleList logs it, and the other two
 * return it, with an empty string meaning success.
 */
namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : AOLUtils.ClientAppContent
    {
        /// <summary>
        /// Inserts aTask into m_ScheduleList so RunAt stays in ascending order; errors are written
        /// to the engine log, not thrown.
        /// </summary>
        public static void AddToScheduleList(ref AOLTask aTask)
        {
            int pos = 0;
            short flag = 0;
            AOLTask task;
            string strMsg = "";

            try
            {
                // A non-removable task is not added again when a non-removable task with the same
                // RunAt, ScheduleType and model name (compared ignoring case) is already
                // scheduled; removable tasks skip this check.
                if (aTask.Removable == 0)
                {
                    int i;
                    // m_ScheduleList is indexed from 1, so the loop runs from 1 to Count
                    // inclusive.
                    for (i = 1; i <= m_ScheduleList.Count; i++)
                    {
                        task = (AOLTask)m_ScheduleList[i];
                        if (task.Removable == 0 && aTask.RunAt == task.RunAt && aTask.ScheduleType == task.ScheduleType &&
                            (string.Compare(aTask.ModelName, task.ModelName, true) == 0)) return;
                    }
                }

                // Bsearch returns pos and flag: 0 means the list is empty, a negative flag means
                // insert before pos, and a positive flag means insert after pos.
                Bsearch(aTask.RunAt, out pos, out flag);
                // Flag 0 is only returned for an empty list, so a plain Add makes the task the
                // first entry.
                if (flag == 0)
                {
                    m_ScheduleList.Add(aTask);
                }
                else if (flag < 0)
                {
                    // The new RunAt is smaller than the entry at pos, so the task goes in front of
                    // it.
                    m_ScheduleList.Add(aTask, Before: pos);
                }
                else if (flag > 0)
                {
                    // The new RunAt is equal to or greater than the entry at pos, so a task with
                    // an existing run time goes after the matching entry.
                    m_ScheduleList.Add(aTask, After: pos);
                }

                // Bsearch has just set m_NumTasks to the count before the insert, so this
                // increment makes it match the new count.
                m_NumTasks++;
            }
            catch (System.Exception exc)
            {
                // Any failure, such as an index out of range, becomes a message plus stack trace,
                // and the task is simply not added.
                strMsg = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (strMsg != "")
            {
                // The class and method signature are added so the engine log shows where the error
                // came from.
                strMsg = strMsg + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString() ;
                AOLUtils.MessageUtils.LogMessageToEngineLog(m_fnEngine, strMsg);
            }
        }

        /// <summary>
        /// Finds where aTime belongs among the RunAt values of m_ScheduleList, which must already
        /// be in ascending order, using 1-based positions.
        /// </summary>
        public static void Bsearch(double aTime, out int iPos, out short iFlag)
        {
            // m_NumTasks is resynced from the list here, so AddToScheduleList can rely on it
            // matching the list after its increment.
            m_NumTasks = m_ScheduleList.Count;
            iPos = 0;
            iFlag = 0;

            // Empty list: pos 0 and flag 0 tell the caller to append.
            if (m_NumTasks == 0) return;

            // Earlier than the first task: insert before position 1.
            if (aTime < ((AOLTask)m_ScheduleList[1]).RunAt)
            {
                iPos = 1;
                iFlag = -1;
                return;
            }

            // At or after the last task, equal times included: insert after the last position.
            // With one task this check and the one above cover every time, so the loop below only
            // runs when there are at least two tasks.
            if (aTime >= ((AOLTask)m_ScheduleList[m_NumTasks]).RunAt)
            {
                iPos = m_NumTasks;
                iFlag = 1;
                return;
            }

            // From here RunAt[low] <= aTime < RunAt[high] holds, and the loop keeps this true
            // while closing the gap until the two positions are adjacent.
            int high;
            int low = 1;
            high = m_NumTasks;

            int c;

            double m;
            int cnt = 0;

            do
            {
                cnt++;

                // Integer midpoint; for low 1 and high 4 this gives 2.
                c = low + ((high - low) / 2);
                m = ((AOLTask)m_ScheduleList[c]).RunAt;

                // An exact match returns at once with insert after c. Among several equal times,
                // this need not be the last of them.
                if (aTime == m)
                {
                    iPos = c;
                    iFlag = 1;
                    return;
                }

                // Moving high or low to c, not past it, keeps the invariant; the loop stops when
                // high equals low + 1.
                if (aTime < m)
                {
                    high = c;
                }
                else
                {
                    low = c;
                }
            } while (high != low + 1);

            // The new time lies between low and high, so the task goes before high. Example: RunAt
            // 10,20,30,40 and aTime 25 gives c=2 (20, low=2), then c=3 (30, high=3), and the
            // result is pos 3 with flag -1.
            iPos = high;
            iFlag = -1;
        }

        /// <summary>
        /// Rebuilds m_ModelCol, m_dicMIDAPModel and m_lstModelName from the Models table and its
        /// child tables, then sets the RTO watch model and pushes its EO settings to the data
        /// server. Returns "" on success or an error message ending with the routine name.
        /// </summary>
        static string LoadModels(System.Data.SqlClient.SqlConnection cn)
        {
            string strErr = "";

            System.Data.DataTable tbl1 = null;
            System.Data.DataTable tbl2 = null;
            System.Data.DataTable tbl3 = null;
            System.Data.DataTable tbl4 = null;
            System.Data.DataTable tbl5 = null;
            System.Data.DataTable tbl6 = null;

            string strTableLine;
            // Holds MID, model name and ApRunType for each model's summary line; after the loop,
            // slot 0 is reused for the backup log path.
            string[] strSplit = new string[3];
            System.Collections.Generic.List<string> lstLine = new System.Collections.Generic.List<string>();

            string q;

            APModel model;
            string strMName;

            short ap_run_type_ori;
            short ap_run_type;
            AOLUtils.ModelTypeEnum ap_run_type_enum;
            string eoModeStr1;
            string eoModeStr2;
            short caseMode1;
            short caseMode2;
            string q1;
            int tmpInt;
            bool bTemp;
            bool bTemp2;
            short shtTemp;

            // Counts models that end up in RTO mode; it decides below whether exactly one RTO
            // model is loaded.
            short cntRTO = 0;

            try
            {
                // The watch folder and EO model type are cleared first, so a failed load does not
                // leave the old model's values behind.
                m_RTOWatchModelOnlineDir = "";
                AOLUtils.AppUtils.m_EOModelType = (short)AOLUtils.ModelTypeEnum.Unknown;

                m_lstModelName.Clear();
                m_dicMIDAPModel.Clear();

                if (m_ModelCol != null)
                {
                    // Each old model gets RTK before the collection is emptied and replaced.
                    foreach (APModel model1 in m_ModelCol)
                    {
                        model1.RTK();
                    }
                    AOLUtils.CollectionUtils.ClearMyCol(m_ModelCol);
                    m_ModelCol = null;
                }

                // A fresh collection is always created, so the loop below starts with no models,
                // even if the old one was null.
                m_ModelCol = new Microsoft.VisualBasic.Collection();

                // Any error from the schedule reset stops the load; control jumps to cleanup at L0
                // and returns that error.
                strErr = ReInitializeProjectSchedule();
                if (strErr != "") goto L0 ;

                // These are the defaults that get pushed at the end when no watch model is chosen:
                // Unknown type, case modes -1 and empty HEO modes.
                AOLUtils.AppUtils.m_EOModelType = (short)AOLUtils.ModelTypeEnum.Unknown;
                AOLUtils.AppUtils.m_Case1_Solution_Mode = -1;
                AOLUtils.AppUtils.m_Case2_Solution_Mode = -1;
                AOLUtils.AppUtils.m_HEOCase1_Solution_Mode = "";
                AOLUtils.AppUtils.m_HEOCase2_Solution_Mode = "";

                // Separator used to join the MID, name and ApRunType of each model into one
                // summary line.
                strTableLine = AOLUtils.AOLConstants.StringSemicolon;

                q = "SELECT * FROM Models ORDER BY ModelName";
                // An empty Models table jumps to L0 with no error, so the load counts as
                // successful with zero models, and the data-server push below is skipped.
                strErr = AOLUtils.SQLDBUtils.GetCliRS(cn, q, out tbl1);
                if (strErr.Length > 0) goto L0;
                if (tbl1.Rows.Count <= 0) goto L0;

                // Each child table is read in full once and handed to the per-model loaders, which
                // work with these rows instead of querying again.
                q = "SELECT * FROM CaseScripts ORDER BY ID";
                strErr = AOLUtils.SQLDBUtils.GetCliRS(cn, q, out tbl2);
                if (strErr.Length > 0) goto L0;

                q = "SELECT * FROM ReadSupScripts ORDER BY ID";
                strErr = AOLUtils.SQLDBUtils.GetCliRS(cn, q, out tbl3);
                if (strErr.Length > 0) goto L0;

                q = "SELECT * FROM Journals ORDER BY ID";
                strErr = AOLUtils.SQLDBUtils.GetCliRS(cn, q, out tbl4);
                if (strErr.Length > 0) goto L0;

                q = "SELECT * FROM XFiles ORDER BY ID";
                strErr = AOLUtils.SQLDBUtils.GetCliRS(cn, q, out tbl5);
                if (strErr.Length > 0) goto L0;

                q = "SELECT * FROM SigTIDMIDs ORDER BY SigName";
                strErr = AOLUtils.SQLDBUtils.GetCliRS(cn, q, out tbl6);
                if (strErr.Length > 0) goto L0;

                // Builds one APModel per Models row, in model name order.
                foreach (System.Data.DataRow r in tbl1.Rows)
                {
                    model = new APModel();

                    strMName = r["ModelName"].ToString();
                    m_lstModelName.Add(strMName);

                    model.ModelName = strMName;
                    // Name and MID are stored in the summary slots as they are read; ApRunType
                    // follows below.
                    strSplit[1] = strMName;

                    // The direct casts in this loop need the exact column type; a DBNull or a
                    // different type throws and is caught below, which ends the whole load.
                    model.ModelID= (int)r["MID"];  
                    strSplit[0] = model.ModelID.ToString();

                    // Any failed child loader stops the load, leaving the models built so far in
                    // the collections.
                    strErr = LoadCaseScripts(tbl2, model);
                    if (strErr != "") goto L0;

                    strErr = LoadReadSupScripts(tbl3, model);
                    if (strErr != "") goto L0;

                    // Journals are only loaded when m_AOLRunType is 1; otherwise the model keeps
                    // whatever journal data APModel starts with.
                    if (m_AOLRunType == 1)
                    {
                        strErr = LoadJournals(tbl4, model);
                        if (strErr != "") goto L0;
                    }

                    strErr = LoadXFiles(tbl5, model);
                    if (strErr != "") goto L0;

                    strErr = LoadSigTIDMIDs(tbl6, model);
                    if (strErr != "") goto L0;

                    // Nullable text columns become "" so the model never holds null for these
                    // strings.
                    if (r["ObjectToRun"] == System.DBNull.Value)
                    {
                        model.ObjectToRun = "";
                    }
                    else
                    {
                        model.ObjectToRun = r["ObjectToRun"].ToString();
                    }

                    if (r["PathToAIBlockCfgXML"] == System.DBNull.Value)
                    {
                        model.PathToAIBlocks = "";
                    }
                    else
                    {
                        model.PathToAIBlocks = r["PathToAIBlockCfgXML"].ToString();
                    }

                    if (r["ObjectList"] == System.DBNull.Value)
                    {
                        model.ObjectList = "";
                    }
                    else
                    {
                        //  Restore the semicolons that were replaced when the ObjectList field was stored
                        model.ObjectList = r["ObjectList"].ToString().Replace(AOLUtils.AOLConstants.SemicolonReplacement, AOLUtils.AOLConstants.StringSemicolon);
                    }

                    // Runs only after ObjectList has been assigned; an error here stops the load.
                    strErr = model.SetHYSYSEOSubflowsheetListAndHEOVarPrefixList();
                    if (strErr != "") goto L0;

                    model.LoadOnce = (bool)r["LoadOnce"];
                    model.RunModelInRTOMode = (bool)r["RunModelInRTOMode"];

                    // The model type is worked out from the model name, separately from the
                    // ApRunType column read below; this type drives the per-type overrides later
                    // in the loop.
                    ap_run_type_ori = AOLUtils.TypeUtils.GetModelType(model.ModelName);
                    ap_run_type = ap_run_type_ori;
                    ap_run_type_enum = (AOLUtils.ModelTypeEnum) ap_run_type_ori;

                    model.ModelPath = r["ModelPath"].ToString();
                    model.OnLinePath = r["OnLinePath"].ToString();
                    model.HistoryRoot = r["HistoryRoot"].ToString();
                    model.ApRunType = (short)r["ApRunType"];
                    strSplit[2] = model.ApRunType.ToString();

                    // ApRunType 2 on a model where IsAPlusModel is true turns RTO mode on even if
                    // the column said otherwise.
                    if (model.ApRunType == 2 && model.IsAPlusModel)
                    {
                        model.RunModelInRTOMode = true;
                    }

                    // Counted after the override above, so forced models count as well.
                    if (model.RunModelInRTOMode)
                    {
                        cntRTO++;
                    }

                    model.AcmRunType = (short)r["AcmRunType"];
                    model.NumberOfCases = (short)r["Ncases"];
                    model.SSDRequired = (bool)r["SSDRequired"];
                    model.DataVldRequired = (bool)r["DataValidationRequired"];
                    model.WeightType = (short)r["AcmWeightType"];
                    model.WatchDog = (int)r["WatchDog"];
                    model.InitTimeOut = (float)r["InitTimeOut"];

                    model.Case1MaxExecTime = (float)r["Case1MaxExecTime"];

                    // Cases 1 and 2 take their flag, solution mode and timeout from the row.
                    model.SetCaseFlag(1, (short)r["CaseFlag1"]);
                    caseMode1 = (short)r["Case1SolMode"];
                    model.SetCaseMode(1, caseMode1);
                    model.SetTimeOut(1, (float)r["Case1TimeOut"]);

                    model.SetCaseFlag(2, (short)r["CaseFlag2"]);
                    caseMode2 = (short)r["Case2SolMode"];
                    model.SetCaseMode(2, caseMode2);
                    model.SetTimeOut(2, (float)r["Case2TimeOut"]);

                    // A null HEO mode falls back to the column's StringDefault from the table
                    // metadata, not to "".
                    if (r["HEOCase1SolMode"] == System.DBNull.Value)
                    {
                        eoModeStr1 = AOLUtils.AOLSystemHelper.dicAOLTableInfo["MODELS"].dicAOLFieldInfo["HEOCASE1SOLMODE"].StringDefault;
                    }
                    else
                    {
                        eoModeStr1 = r["HEOCase1SolMode"].ToString();
                    }

                    model.SetCaseHEOMode(1 , eoModeStr1);


                    if (r["HEOCase2SolMode"] == System.DBNull.Value)
                    {
                        eoModeStr2 = "" ;
                        eoModeStr2 = AOLUtils.AOLSystemHelper.dicAOLTableInfo["MODELS"].dicAOLFieldInfo["HEOCASE2SOLMODE"].StringDefault;
                    }
                    else
                    {
                        eoModeStr2 = r["HEOCase2SolMode"].ToString();
                    }

                    model.SetCaseHEOMode(2, eoModeStr2);

                    // Case 3 always gets flag 2, whatever the row holds.
                    model.SetCaseFlag(3, 2);

                    // FullCaseFlag is only read for models with three or more cases, and run type
                    // 2 always turns it into a short case.
                    if (model.NumberOfCases >= 3)
                    {
                        model.FullCase = (short)r["FullCaseFlag"];
                        if (m_AOLRunType == 2) model.FullCase = (short)AOLUtils.CaseScriptTypeEnum.ShortCase;
                    }

                    model.IsDynamicCase = (bool)r["IsDynamicCase"];
                    model.LookAheadInterval = (double)r["LookAheadInterval"];

                    model.TerminateModelOnErrorEvenIfLoadOnceIsOn = (bool)r["TerminateModelOnErrorEvenIfLoadOnceIsOn"];

                    // This comes after LoadOnce and TerminateModelOnErrorEvenIfLoadOnceIsOn were
                    // read, so for RTO models of these types it replaces the stored values:
                    // LoadOnce is forced on, and GDF and Aspen also always terminate on error.
                    if ( model.RunModelInRTOMode)
                    {
                        if (ap_run_type_enum == AOLUtils.ModelTypeEnum.HYSYS || ap_run_type_enum == AOLUtils.ModelTypeEnum.UniSim ||
                                            ap_run_type_enum == AOLUtils.ModelTypeEnum.HYSYSDynamic || ap_run_type_enum == AOLUtils.ModelTypeEnum.GDF || ap_run_type_enum == AOLUtils.ModelTypeEnum.Aspen)
                        {
                            model.LoadOnce = true;
                            if (ap_run_type_enum == AOLUtils.ModelTypeEnum.GDF || ap_run_type_enum == AOLUtils.ModelTypeEnum.Aspen)
                            {
                                model.TerminateModelOnErrorEvenIfLoadOnceIsOn = true;
                            }
                        }
                    }

                    // Case 3 is fixed at mode 3 and HEO mode "3"; SetEOCaseCol is called only once
                    // all three cases have their modes.
                    model.SetCaseMode(3, 3);
                    model.SetCaseHEOMode(3, "3");
                    model.SetEOCaseCol();

                    // Wait settings are read only for GDF and Aspen; any other type gets zeros and
                    // false, whatever the row holds.
                    if (ap_run_type == (short)AOLUtils.ModelTypeEnum.GDF || ap_run_type == (short)AOLUtils.ModelTypeEnum.Aspen)
                    {
                        model.WaitAfterModelOpen = (int)r["WaitAfterOpen"];
                        model.WaitPostSimulation = (int)r["WaitPostSimulation"];
                        model.WaitAfterModelOpenUserEnteredFlag = (bool)r["WaitAfterOpenUserEntered"];
                    }
                    else
                    {
                        model.WaitAfterModelOpen = 0;
                        model.WaitPostSimulation = 0;
                        model.WaitAfterModelOpenUserEnteredFlag = false;
                    }

                    // WaitBeforeClose is read only for HYSYS, UniSim and HYSYSDynamic; any other
                    // type gets 0.
                    if (ap_run_type == (short)AOLUtils.ModelTypeEnum.HYSYS || ap_run_type == (short)AOLUtils.ModelTypeEnum.UniSim ||
                                        ap_run_type == (short)AOLUtils.ModelTypeEnum.HYSYSDynamic )
                    {
                        model.WaitBeforeClose = (int)r["WaitBeforeClose"];
                    }
                    else
                    {
                        model.WaitBeforeClose = 0 ;
                    }

                    model.SaveModelAfterSuccRun = (bool)r["SaveModelAfterSuccRun"];          

                    model.TimeRequiredToConfirmCompletion = (int)r["TimeRequiredToConfirmCompletion"];

                    // These columns are stored as integer IDs on the model's ...TID properties.
                    model.PreRunConditionTID = (int) r["PreRunCondition"];
                    model.NumConsecutiveSuccRunsTID= (int) r["NumConsecutiveSuccRuns"];
                    model.DateOfLastSuccessfulRunTID= (int) r["DateOfLastSuccessfulRun"];
                    model.TimeOfLastSuccessfulRunTID= (int) r["TimeOfLastSuccessfulRun"];
                    model.TagToResetAfterSuccRunTID= (int) r["TagToResetAfterSuccRun"];
                    model.ModelRunStatusTID = (int)r["ModelRunStatus"];
                    model.PostRunWait= (double) r["PostRunWait"];
                    model.PostRunWaitUnits= (int) r["PostRunWaitUnits"];

                    model.RunOrder = (int)r["RunOrder"];

                    // ScrVarList is kept as stored, while the other script fields are trimmed.
                    if (r["ScrVarList"] == System.DBNull.Value)
                    {
                        model.ScrVarList = "";
                    }
                    else
                    {
                        model.ScrVarList = r["ScrVarList"].ToString();
                    }

                    if (r["ScrInit"] == System.DBNull.Value)
                    {
                        model.ScrInit = "";
                    }
                    else
                    {
                        model.ScrInit = r["ScrInit"].ToString().Trim();
                    }

                    if (r["ScrResetBaseSpec"] == System.DBNull.Value)
                    {
                        model.ScrResetBaseSpec = "";
                    }
                    else
                    {
                        model.ScrResetBaseSpec = r["ScrResetBaseSpec"].ToString().Trim();
                    }

                    if (r["ScrEndCycle"] == System.DBNull.Value)
                    {
                        model.ScrEndCycle = "";
                    }
                    else
                    {
                        model.ScrEndCycle = r["ScrEndCycle"].ToString().Trim();
                    }

                    // The case, full case and end cycle commands are only read when m_AOLRunType
                    // is 1; otherwise these properties are not set here.
                    if (m_AOLRunType == 1)
                    {
                        if (r["Case1Command"] == System.DBNull.Value)
                        {
                            model.Case1Command = "";
                        }
                        else
                        {
                            model.Case1Command = r["Case1Command"].ToString();
                        }

                        if (r["Case2Command"] == System.DBNull.Value)
                        {
                            model.Case2Command = "";
                        }
                        else
                        {
                            model.Case2Command = r["Case2Command"].ToString();
                        }

                        if (r["FullCaseCommand"] == System.DBNull.Value)
                        {
                            model.FullCaseCommand = "";
                        }
                        else
                        {
                            model.FullCaseCommand = r["FullCaseCommand"].ToString();
                        }

                        if (r["EndCycleCommand"] == System.DBNull.Value)
                        {
                            model.EndCycleCommand = "";
                        }
                        else
                        {
                            model.EndCycleCommand = r["EndCycleCommand"].ToString();
                        }
                    }

                    if (r["UpdateOnlineCmd"] == System.DBNull.Value)
                    {
                        model.UpdateOnlineCmd = "";
                    }
                    else
                    {
                        model.UpdateOnlineCmd = r["UpdateOnlineCmd"].ToString();
                    }

                    // The baseline file is deleted only until one load has fully succeeded,
                    // because the flag is set only at the end of a load with no error.
                    if (! m_HaveScannedConfigDBAfterEngineLoad)
                    {
                        model.DeleteDynamicModelBaselineTextFile();
                    }

                    if (r["UpdateOnlineFiles"] == System.DBNull.Value)
                    {
                        model.UpdateOnlineFiles = "";
                    }
                    else
                    {
                        model.UpdateOnlineFiles = (r["UpdateOnlineFiles"].ToString()).Trim();
                    }

                    model.JournalLevel = (short)r["JournalLevel"];

                    if (m_AOLRunType == 1)
                    {
                        if (r["JouInit"] == System.DBNull.Value)
                        {
                            model.JouInit= "";
                        }
                        else
                        {
                            model.JouInit = r["JouInit"].ToString();
                        }
                    }

                    // Abs makes a stored -1 become 1, so the field is never negative.
                    model.DisableReplayJou = System.Math.Abs((short)r["DisableReplayJou"]);

                    // Any nonzero stored value becomes -1 and zero stays 0, so only these two
                    // values reach the model.
                    if (int.Parse(r["XFileBaseRefWrf"].ToString()) != 0)
                    {
                        //If base case spec is activated then it is -1: use value in Spec
                        model.XFileBaseRefWrf = (short)(-1);
                    }
                    else
                    {
                        //If base case spec is not activated then it is 0: Use current value on HYSYS/UniSim...
                        model.XFileBaseRefWrf = 0;
                    }

                    model.ReadSuppInput = (short)r["ReadSuppInput"];

                    model.RampTimeOut = (float)r["RampTimeOut"];

                    // The stored value is divided by 1440, so 30 becomes about 0.0208.
                    model.SolutionLineout = (float)r["SolutionLineout"] / 1440.0f;
                    model.RampOffset = (float)r["RampOffset"];
                    model.RampDelay = (float)r["RampDelay"];
                    model.NonRampWait = (float)r["NonRampWait"];
                    model.RmpOutReset = (float)r["RmpOutReset"];

                    model.ImplBoundsHonored = (short)r["ImplBoundsHonored"];

                    model.ExtTargetType = (short)r["ExtTargetType"];

                    // The bit column becomes 1 or 0.
                    if ((bool)r["DefLoopStart"]) model.DefLoopStart = 1;
                    else model.DefLoopStart = 0;

                    // Abs again makes a stored -1 come out as 1.
                    model.ImplSPFromStart = System.Math.Abs((short)r["ImplSPFromStart"]);
                    model.ResRampPVCals = System.Math.Abs((short)r["ResRampPVCals"]);

                    model.ZeroStepBound = (double)r["ZeroStepBound"];

                    if (r["MsgFlagParamName"] == System.DBNull.Value)
                    {
                        model.MsgFlagParamName = "";
                    }
                    else
                    {
                        model.MsgFlagParamName = r["MsgFlagParamName"].ToString().Trim();
                    }

                    if (r["MsgTextParamName"] == System.DBNull.Value)
                    {
                        model.MsgTextParamName = "";
                    }
                    else
                    {
                        model.MsgTextParamName = r["MsgTextParamName"].ToString().Trim();
                    }

                    model.OnlOutReset = (float)r["OnlOutReset"];
                    model.FailWaitTime = (float)r["FailWaitTime"];
                    model.StartCycDataSource = (short)r["StartCycDataSource"];
                    // Any value other than 2, including 0, is stored as 1.
                    if (model.StartCycDataSource != 2)
                    {
                        model.StartCycDataSource = 1;
                    }

                    model.FailIfInactiveSpecGroups = (bool)r["FailIfInactiveSpecGroups"];

                    model.WaitOtherPlant = System.Math.Abs((short)r["WaitOtherPlant"]);
                    model.NonRampVarBoundsGVC = (bool)r["NonRampVarBoundsGVC"];

                    // The custom config key is "Models", the model name and the option joined by
                    // spaces, then upper-cased; if it is absent the model keeps its default, 0
                    // gives false and any other value gives true.
                    q1 = "Models " + model.ModelName + " IncludeSPECWhenLoadXFileForFullCase";

                    q1 = q1.ToUpper();
                    if (AOLUtils.FileFolderUtils.m_dicCustomConfig.ContainsKey(q1))
                    {
                        if ((int)(AOLUtils.FileFolderUtils.m_dicCustomConfig[q1]) == 0)
                            model.IncludeSPECWhenLoadXFileForFullCase = false;
                        else
                            model.IncludeSPECWhenLoadXFileForFullCase = true;
                    }

                    // With a project-wide schedule a model runs when RunOrder is above 0;
                    // otherwise it runs on a fixed interval, or on fixed times when at least one
                    // is defined.
                    if (m_UseProjectWideSchedule)
                    {
                        tmpInt = (int)r["RunOrder"];
                        model.ModelWillRun = tmpInt > 0;
                    }
                    else
                    {
                        bTemp2 = (bool)r["UseFixInterval"];
                        bTemp = (bool)r["UseFixTime"];
                        shtTemp = (short)r["NFixTime"];
                        // Since > binds tighter than &, this reads UseFixInterval OR (UseFixTime
                        // AND NFixTime > 0); for example false, true and 0 give false, while
                        // false, true and 2 give true.
                        model.ModelWillRun = bTemp2 | (bTemp & shtTemp > 0);
                    }

                    if ( model.ModelWillRun)
                    {
                        // The AU hierarchy paths are built only for models that will run.
                        strErr = model.SetAUHierarchyPathList() ;
                        if (strErr != "") goto L0;
                    }

                    //  Once Model information is all loaded, then add it to Collections / Dictionaries
                    m_ModelCol.Add(model, strMName);

                    // A repeated MID throws here after the model has already been added to
                    // m_ModelCol under its name, and a repeated name throws on the line above;
                    // either way the load fails through the catch below.
                    m_dicMIDAPModel.Add(model.ModelID, model);
                    model = null;

                    // Adds one summary line per model: MID, name and ApRunType joined by the
                    // separator.
                    lstLine.Add(string.Join(strTableLine, strSplit));

                }

                if (lstLine.Count > 0)
                {
                    // The lines are joined with CRLF into table content slot 2.
                    m_TableContent[2] = string.Join("\r\n", lstLine);
                }



                // One-RTO-only mode needs both exactly one model loaded and that model in RTO
                // mode.
                if (cntRTO == 1 && m_dicMIDAPModel.Count == 1)
                {
                    AOLUtils.AppContentBase.m_bOneRTOModelOnly = true;
                }
                else
                {
                    AOLUtils.AppContentBase.m_bOneRTOModelOnly = false;
                }

                // In that mode the current engine log is renamed to .bak and a new log is started.
                if (AOLUtils.AppContentBase.m_bOneRTOModelOnly && System.IO.File.Exists(AOLUtils.AppContentBase.m_fnEngine))
                {
                    strSplit[0] = m_fnEngine + ".bak";
                    
                    // An old backup is deleted first because File.Move throws when the target
                    // already exists.
                    if (System.IO.File.Exists(m_fnEngine + ".bak"))
                    {
                        System.IO.File.Delete(strSplit[0]);
                    }
                    
                    System.IO.File.Move(m_fnEngine, strSplit[0]);

                    // The result of creating the log, and the message written after it, are kept
                    // in strErr only for a moment; GetFirstModelID below always replaces it in
                    // this mode, so log problems do not fail the load.
                    strErr = AOLUtils.FileFolderUtils.CreateTextFile(m_fnEngine);
                    if (strErr != "")
                    {
                        AOLUtils.MessageUtils.LogMessageToEngineLog(m_fnEngine, strErr);
                    }
                    else
                    {
                        strErr = AOLLocalization.Properties.Resources.AspenOnLineEngineLogFileCreated + "\r\n";
                        AOLUtils.MessageUtils.LogMessageToEngineLog( m_fnEngine, strErr , true);
                    }
                }

                // The execution sequence is set only after every model has been loaded and
                // indexed.
                if (m_UseProjectWideSchedule)
                {
                    strErr = SetModelExecutionSequence();
                    if (strErr != "") goto L0;
                }

                if (AOLUtils.AppContentBase.m_bOneRTOModelOnly)
                {
                    // With a single model in the dictionary, its only entry is the RTO watch
                    // model.
                    strErr = GetFirstModelID(out m_MID_ForRTOWatch);

                    if (strErr != "") goto L0;
                }
                else
                {
                    // Otherwise the watch model comes from the setup value, which may be 0 or less
                    // to mean none.
                    m_MID_ForRTOWatch = m_MID_ForRTOWatch_FromSetup;
                }

                // When no watch model is chosen, the defaults set near the top are pushed
                // unchanged.
                if (m_MID_ForRTOWatch > 0)
                {
                    // The indexer throws if the setup MID is not among the loaded models; the
                    // catch turns that into the returned error.
                    model = m_dicMIDAPModel[m_MID_ForRTOWatch];
                    m_RTOWatchModelOnlineDir = model.OnDirModelFolder ;
                    AOLUtils.AppUtils.m_EOModelType = model.ModelType;
                    AOLUtils.AppUtils.m_HEOCase1_Solution_Mode = model.GetCaseHEOMode(1);
                    AOLUtils.AppUtils.m_HEOCase2_Solution_Mode = model.GetCaseHEOMode(2);
                    AOLUtils.AppUtils.m_Case1_Solution_Mode = model.GetCaseMode(1);
                    AOLUtils.AppUtils.m_Case2_Solution_Mode = model.GetCaseMode(2);
                }

                // strErr is replaced by the push result, so a failed push is what this method
                // returns even though every model loaded.
                strErr = AOLUtils.AppContentBase.m_DMaster.PushEOModelInfoToDataServer(AOLUtils.AppUtils.m_EOModelType, AOLUtils.AppUtils.m_Case1_Solution_Mode, AOLUtils.AppUtils.m_Case2_Solution_Mode, AOLUtils.AppUtils.m_HEOCase1_Solution_Mode, AOLUtils.AppUtils.m_HEOCase2_Solution_Mode);

            }
            catch(System.Exception exc)
            {
                // Any exception jumps past the rest of the try, including the push, and still goes
                // through the table cleanup below.
                strErr = exc.Message + "\r\n" + exc.StackTrace;
            }

            // Every path, including the early exits by goto and the catch, comes here to release
            // the six tables.
            L0:;

            // Each table that was filled is cleared and disposed; tables never read are still null
            // and are skipped.
            if (tbl1 != null)
            {
                tbl1.Clear();
                tbl1.Dispose();
                tbl1 = null;
            }
            if (tbl2 != null)
            {
                tbl2.Clear();
                tbl2.Dispose();
                tbl2 = null;
            }
            if (tbl3 != null)
            {
                tbl3.Clear();
                tbl3.Dispose();
                tbl3 = null;
            }
            if (tbl4 != null)
            {
                tbl4.Clear();
                tbl4.Dispose();
                tbl4 = null;
            }
            if (tbl5 != null)
            {
                tbl5.Clear();
                tbl5.Dispose();
                tbl5 = null;
            }
            if (tbl6 != null)
            {
                tbl6.Clear();
                tbl6.Dispose();
                tbl6 = null;
            }

            if (strErr.Length > 0)
            {
                // On failure the routine name is added and the scan flag stays false.
                strErr = strErr + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString() ;
            }
            else
            {
                // Only a full success marks the config database as scanned, which stops later
                // loads from deleting baseline files again.
                m_HaveScannedConfigDBAfterEngineLoad = true;
            }

            return strErr ;
        }

        /// <summary>
        /// Returns in iMID the MID of the first model yielded by m_dicMIDAPModel, or 0 when it is
        /// empty.
        /// </summary>
        static string GetFirstModelID(out int iMID)
        {
            string strRet = "";
            iMID = 0;

            try
            {
                // The loop stops after one entry; the caller only uses this when the dictionary
                // holds exactly one model, so that entry is the only one.
                foreach ( APModel m in m_dicMIDAPModel.Values)
                {
                    iMID = m.ModelID;
                    break;
                }
                
            }
            catch (System.Exception exc)
            {
                // Errors are returned with stack trace and routine name in the same format as the
                // other routines.
                strRet = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (strRet != "")
            {
                strRet = strRet + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString() ;
            }

            return strRet;
        }

    }
}

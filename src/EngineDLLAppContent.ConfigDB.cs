/*
 * Loads the engine's runtime configuration from a SQL Server database that is opened from the
 * project's data and log files, and copies it into static engine state. GetEngRTCfgDBCn opens the
 * connection once and caches it in m_cnEngRTCfgDBSQL, and CloseEngRTCfgDBCn releases it; the
 * loaders take a connection as a parameter. LoadVars turns the Variables table into AOLVar and
 * RampVar objects, and it marks the engine tags that the variables refer to. LoadSetup reads the
 * single Setup row into global settings and starts the I/O lists through StartList, and
 * LoadCleanupSpecs builds the file cleanup list. Failures travel as non-empty message strings with
 * the routine name appended; GetEngRTCfgDBCn is the only method here that throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Data.SqlClient;
using AOLUtils;


namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : ClientAppContent
    {
        /// <summary>
        /// Creates the shared connection on first use and returns the cached one after that. The
        /// database name is resolved, the database is created from the existing files, attached,
        /// and its data file name is checked before the connection is opened. Any step that reports
        /// a message stops the chain and turns into a thrown exception, so callers get a connection
        /// or an exception, never null on success.
        /// </summary>
        public static SqlConnection GetEngRTCfgDBCn()
        {
            string returnMessage = "";

            try
            {
                // Nothing is re-run once the field is set: later calls return the same object
                // without checking whether it is still open.
                if (m_cnEngRTCfgDBSQL == null)
                {
                    string dbName;
                    //Compare the name of corresponding DataFile with engine message and database - project_name.SysLV.mdf bacause this particular database
                    //need to utilized for maintaining the global information. Otherwise, the partial backup of the whole .mdf database result in inconsistency issue.
                    returnMessage = SQLDBUtils.GetDBNameByProjectNameDataFileFullName(AppContentBase.ProjectName,
                        AppContentBase.m_EngRTConfigDataFilePathName, out dbName);

                    // Each helper reports failure as a non-empty string rather than an exception;
                    // the goto skips all remaining setup steps.
                    if (returnMessage.Length > 0)
                    {
                        goto Cleanup;
                    }

                    // The name is resolved before this point because AttachDB below needs dbName.
                    returnMessage = SQLDBUtils.CreateSqlDBFromProjectNameExistingFiles(AppContentBase.ProjectName,
                        AppContentBase.m_EngRTConfigDataFilePathName, AppContentBase.m_EngRTConfigLogFilePathName);
                    if (returnMessage.Length > 0)
                    {
                        goto Cleanup;
                    }

                    // Attaching uses the name resolved earlier together with the same data and log
                    // paths passed to the create step.
                    returnMessage = SQLDBUtils.AttachDB(dbName, AppContentBase.m_EngRTConfigDataFilePathName,
                        AppContentBase.m_EngRTConfigLogFilePathName);
                    if (returnMessage.Length > 0)
                    {
                        goto Cleanup;
                    }

                    // This check runs only after the attach succeeded, so a bad file name is
                    // reported after the database is already attached.
                    returnMessage = ProjectUtils.CheckDataFileFullName(AppContentBase.m_EngRTConfigDataFilePathName);
                    if (returnMessage.Length > 0)
                    {
                        goto Cleanup;
                    }

                    SqlConnection cnNew = new SqlConnection(
                        SQLDBUtils.GetConnectionString(AppContentBase.m_EngRTConfigDataFilePathName));
                    // The field is assigned only after Open succeeds. If Open throws, the field
                    // stays null, and later calls try again.
                    cnNew.Open();
                    m_cnEngRTCfgDBSQL = cnNew;
                }
            }
            catch (Exception eX)
            {
                // Exceptions join the same message path as helper failures, so both end in the
                // single throw below.
                returnMessage = eX.Message + "\r\n" + eX.StackTrace;
            }
        Cleanup:

            if (returnMessage.Length > 0)
            {
                // Appends the declaring type and the method signature so the message identifies
                // the routine; every method in this class builds the same suffix.
                returnMessage = returnMessage + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
                throw new Exception(returnMessage);
            }

            // Reached only with an empty message, so the value is the connection opened by this
            // call or by an earlier one.
            return m_cnEngRTCfgDBSQL;
        }

        /// <summary>
        /// Closes the shared connection and returns a message instead of throwing. If the field is
        /// null it does nothing and returns an empty string.
        /// </summary>
        public static string CloseEngRTCfgDBCn()
        {
            string returnMessage = "";
            try
            {
                if (m_cnEngRTCfgDBSQL != null)
                {
                    // Passed by ref, which lets the helper reassign the shared field. If it ends
                    // up null, the next GetEngRTCfgDBCn call opens a new connection.
                    returnMessage = SQLDBUtils.CloseDBConnection(ref m_cnEngRTCfgDBSQL, true);
                }

            }
            catch (Exception eX)
            {
                returnMessage = eX.Message + "\r\n" + eX.StackTrace;
            }

            if (returnMessage.Length > 0)
            {
                returnMessage = returnMessage + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return returnMessage;
        }

        /// <summary>
        /// Maps a column value to a flag: only a non-null integer 0 gives 0, while DBNull and any
        /// other integer give -1. For example, 0 gives 0, and both 5 and DBNull give -1. The
        /// unboxing cast needs a boxed int, so a boxed short would throw InvalidCastException.
        /// </summary>
        private static short GetWriteFlag(Object fld)
        {
            short writeFlag;

            if (fld == System.DBNull.Value)
            {
                writeFlag = -1;
            }
            else if ((int)fld == 0)
            {
                writeFlag = 0;
            }
            else
            {
                writeFlag = -1;
            }

            return writeFlag;
        }

        /// <summary>
        /// Rebuilds the variable collections from the Variables table. Each row becomes an AOLVar,
        /// every positive tag ID it references marks the matching engine tag with a link type, and
        /// qualifying rows also add a RampVar to their model. Each row's MID must already be a key
        /// in m_dicMIDAPModel, and each positive tag ID must be a key in m_dicTIDTagInEng. A
        /// missing key throws, which is caught and returned as the message.
        /// </summary>
        public static string LoadVars(SqlConnection cn)
        {
            string returnMessage = "";
            DataTable dt = null;
            try
            {
                // The ORDER BY makes m_lstVID come out in ascending VarID order.
                string sql = "SELECT * FROM Variables ORDER BY ";
                sql += "VarID";
                returnMessage = SQLDBUtils.GetCliRS(cn, sql, out dt);
                if (returnMessage.Length > 0)
                {
                    goto CleanUp;
                }

                //Currently this method is called after loading Model table.
                m_dicVIDVar.Clear();
                m_lstVID.Clear();
                AOLVar varObj;
                RampVar rampVarObj;

                Int32 sourceTag;

                foreach (DataRow r in dt.Rows)
                {
                    varObj = new AOLVar();
                    varObj.ModelID = (int)r["MID"];
                    // The model record looked up here is reused below for the name format, the
                    // variable type and the ramp collection.
                    varObj.ModelType = (ModelTypeEnum)(int)m_dicMIDAPModel[varObj.ModelID].ModelType;

                    if (r["Name"] != System.DBNull.Value)
                    {
                        varObj.Name = r["Name"].ToString();
                        varObj.NameWORoot = StringUtils.RemoveFirstVariablePath2(varObj.Name);
                    }

                    // This value from the row is later replaced by the type the model returns from
                    // GetVariableType.
                    varObj.VariableType = (VariableTypeEnum)(short)r["VariableType"];

                    // Only models that will run get the name in their hierarchy format.
                    // GetVariableType below reads DisplayName, so this call must come before it.
                    if (m_dicMIDAPModel[varObj.ModelID].ModelWillRun)
                    {
                        returnMessage = varObj.SetVarNameInAMFormat(m_dicMIDAPModel[varObj.ModelID].AUHierarchyPathListWithDot);
                        if (returnMessage.Length > 0)
                        {
                            goto CleanUp;
                        }
                    }


                    VariableTypeEnum variableType;
                    string variableTopFlowsheetInComplex;
                    // Supplies both the variable type and the top-level subflowsheet name; these
                    // overwrite the type read from the row.
                    returnMessage = m_dicMIDAPModel[varObj.ModelID].GetVariableType(varObj.DisplayName, out variableType, out variableTopFlowsheetInComplex);
                    if (returnMessage.Length > 0)
                    {
                        goto CleanUp;
                    }

                    varObj.VariableType = variableType;
                    varObj.HEOTopLevelSubflowsheetName = variableTopFlowsheetInComplex;
                    //Get right unit and type when a variable is defined within "complex"
                    returnMessage = varObj.SetHEOVariableAttrDisplayName();
                    if (returnMessage.Length > 0)
                    {
                        goto CleanUp;
                    }


                    if (r["Description"] != System.DBNull.Value)
                    {
                        varObj.Description = r["Description"].ToString();
                    }

                    //For Active Tags matching, the info need to be collected.
                    sourceTag = (int)r["SourceTag"];
                    varObj.SourceTag = sourceTag;
                    varObj.SourceTagType = (int)r["SourceTagType"];
                    if (sourceTag > 0)
                    {
                        //(DeltaV)Active Tag of a given tag specified in SourceTag is generally subscribed, so engine will read values from these server tags
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.SourceTag;
                    }
                    // TargetTag is stored but, unlike the other tag columns, does not mark a
                    // VarLinkType.
                    sourceTag = (int)r["TargetTag"];
                    varObj.TargetTag = sourceTag;

                    sourceTag = (int)r["LookAheadResult"];
                    varObj.LookAheadResult = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.LookAheadResult;
                    }

                    // These direct unboxing casts need exact column types and no nulls; a DBNull
                    // or a different numeric type throws, and the whole load fails.
                    varObj.BadDataFlag = (short)r["BadDataFlag"];
                    varObj.Critical = (bool)r["Critical"];
                    varObj.DefaultValue = (double)r["DefaultValue"];
                    if (r["DefaultCharVal"] != System.DBNull.Value)
                    {
                        varObj.DefaultCharVal = r["DefaultCharVal"].ToString();
                    }

                    //VarWriteType = VarUnitsType
                    varObj.VarUnitsType = (int)r["VarUnitsType"];

                    //In the RTDS model, eng units always match.
                    varObj.VariableUnits = (int)r["VariableUnits"];
                    if (r["UnitsInModel"] != System.DBNull.Value)
                    {
                        varObj.UnitsInModel = r["UnitsInModel"].ToString();
                    }

                    // Pair, secondary and alternate links are plain integer references copied
                    // without any tag lookup.
                    varObj.ParameterPair = (int)r["ParameterPair"];
                    varObj.PairedTo = (int)r["PairedTo"];
                    varObj.SecMeas = (int)r["SecMeas"];
                    varObj.AlternateTo = (int)r["AlternateTo"];

                    varObj.OverrideValue = (double)r["OverrideValue"];
                    varObj.OverrideFlag = (short)r["OverrideFlag"];
                    varObj.ParamValue = (double)r["ParamValue"];
                    varObj.ParamFlag = (short)r["ParamFlag"];

                    //(DeltaV) "Wire" OPTDataHub in the strategy to pick the following bounds Tags

                    sourceTag = (int)r["BoundsUpper1Tag"];
                    varObj.UB1 = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.UpperBound1;
                    }

                    sourceTag = (int)r["BoundsUpper2Tag"];
                    varObj.UB2 = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.UpperBound2;
                    }

                    sourceTag = (int)r["BoundsLower1Tag"];
                    varObj.LB1 = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.LowerBound1;
                    }

                    sourceTag = (int)r["BoundsLower2Tag"];
                    varObj.LB2 = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.LowerBound2;
                    }

                    // A flag value of 1 on a bound excludes that bound from the ramp limits below.
                    varObj.UB1Flag = (short)r["BoundsUpper1Flag"];
                    varObj.UB2Flag = (short)r["BoundsUpper2Flag"];
                    varObj.LB1Flag = (short)r["BoundsLower1Flag"];
                    varObj.LB2Flag = (short)r["BoundsLower2Flag"];

                    varObj.OCaseVldULimit = (double)r["OptCaseValidityUpperLimit"];
                    varObj.OCaseVldLLimit = (double)r["OptCaseValidityLowerLimit"];

                    // Step is both a tag reference and the input to the ramp step bound below,
                    // which is used only when StepCase is not 1.
                    sourceTag = (int)r["Step"];
                    varObj.Step_Renamed = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.Step;
                    }
                    varObj.StepCase = (short)r["StepCase"];

                    sourceTag = (int)r["StartPosition"];
                    varObj.StartPos = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.StartPos;
                    }

                    sourceTag = (int)r["OptDV"];
                    varObj.OptDV = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.OptDV;
                    }

                    sourceTag = (int)r["CtrlDV1"];
                    varObj.CtrlDV1 = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.CtrlDV1;
                    }

                    sourceTag = (int)r["CtrlDV2"];
                    varObj.CtrlDV2 = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.CtrlDV2;
                    }

                    sourceTag = (int)r["CtrlDV3"];
                    varObj.CtrlDV3 = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.CtrlDV3;
                    }

                    varObj.OptDVFlag = (short)r["OptDVFlag"];
                    varObj.CtrlDV1Flag = (short)r["CtrlDV1Flag"];
                    varObj.CtrlDV2Flag = (short)r["CtrlDV2Flag"];
                    varObj.CtrlDV3Flag = (short)r["CtrlDV3Flag"];

                    varObj.ActionForOffOptOnCtrl = (short)r["ActionForOffOptOnCtrl"];
                    varObj.ActionForOffOptOffCtrl = (short)r["ActionForOffOptOffCtrl"];

                    varObj.ControlledPair = (int)r["ControlledPair"];
                    varObj.ManipulatedPair = (int)r["ManipulatedPair"];

                    sourceTag = (int)r["RTOResultsValue"];
                    varObj.RTOResultsValue = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.RTOResultsValue;
                    }
                    sourceTag = (int)r["RTOResultsMove"];
                    varObj.RTOResultsMove = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.RTOResultsMove;
                    }

                    // The float casts need real-typed columns. ImplPeriod also decides whether a
                    // ramp is created and, with ImplDelay, sets its end time.
                    varObj.ImplPeriod = (float)r["ImplementationPeriod"];
                    varObj.ImplDelay = (float)r["ImplementationDelay"];
                    // Math.Abs turns a stored -1 into 1, which the ramp-type checks below compare
                    // against. For example, -1 gives 1 and 0 stays 0.
                    varObj.DMCHighActive = Math.Abs((short)r["DMCHighActive"]);
                    varObj.DMCLowActive = Math.Abs((short)r["DMCLowActive"]);
                    varObj.SetPointChangeOption = (short)r["SetPointChangeOption"];

                    sourceTag = (int)r["ImplementTarget"];
                    varObj.ImplTarget = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.ImplTarget;
                    }
                    sourceTag = (int)r["ImplementMove"];
                    varObj.ImplMove = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.ImplMove;
                    }
                    sourceTag = (int)r["ImplementFlag"];
                    varObj.ImplFlag = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.ImplFlag;
                    }
                    // Math.Abs here, as with the DMC flags, turns a stored -1 into 1.
                    varObj.ObeyStepBoundOnImpl = Math.Abs((short)r["ObeyStepBoundOnImpl"]);

                    varObj.DMCCritical = (bool)r["DMCCritical"];
                    sourceTag = (int)r["DMCPUpdateFlag"];
                    varObj.DMCPUpdateFlag = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.DMCPUpdateFlag;
                    }

                    sourceTag = (int)r["ActiveConstraint"];
                    varObj.ActiveConstraint = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.ActiveConstraintTag;
                    }

                    sourceTag = (int)r["ShadowPrice"];
                    varObj.ShadowPrice = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.ShadowPriceTag;
                    }

                    // VarID is read only after the tag handling, but it is the key for all three
                    // collections filled below.
                    varObj.VarID = (int)r["VarID"];

                    // Math.Abs gives the same -1 to 1 mapping for this flag.
                    varObj.MeasProcFlag = Math.Abs((short)r["MeasProcFlag"]);

                    sourceTag = (int)r["FullCaseOutTag"];
                    varObj.FCaseOutTag = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.FullCaseOutputTag;
                    }

                    sourceTag = (int)r["AltSourceTag"];
                    varObj.AltSourceTag = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.AlternateSourceTag;
                    }

                    sourceTag = (int)r["CtrlLastRunTime1"];
                    varObj.CtrlLastRunTime1 = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.CtrlLastRunTime1;
                    }

                    sourceTag = (int)r["CtrlLastRunTime2"];
                    varObj.CtrlLastRunTime2 = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.CtrlLastRunTime2;
                    }

                    sourceTag = (int)r["CtrlLastUpdateTime1"];
                    varObj.CtrlLastUpdateTime1 = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.CtrlLastUpdateTime1;
                    }

                    sourceTag = (int)r["CtrlLastUpdateTime2"];
                    varObj.CtrlLastUpdateTime2 = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.CtrlLastUpdateTime2;
                    }

                    sourceTag = (int)r["DMCHigh"];
                    varObj.DMCHigh = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.DMCHigh;
                    }

                    sourceTag = (int)r["DMCLow"];
                    varObj.DMCLow = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.DMCLow;
                    }

                    sourceTag = (int)r["SetPoint"];
                    varObj.SetPoint = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.SetPoint;
                    }

                    sourceTag = (int)r["WeightTag"];
                    varObj.WeightTag = sourceTag;
                    if (sourceTag > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[sourceTag.ToString()].VarLinkType = (short)TagType.WeightTag;
                    }

                    // The VarID string is the shared key for the ramp collection, m_lstVID and
                    // m_dicVIDVar.
                    string key = varObj.VarID.ToString();
                    // A ramp is built only when ImplPeriod is zero or more and an RTO results
                    // value tag exists; for example, an ImplPeriod of -1 skips it.
                    if (varObj.ImplPeriod >= 0 && varObj.RTOResultsValue > 0)
                    {
                        rampVarObj = new RampVar();
                        rampVarObj.VarID = varObj.VarID;

                        // A SetPoint tag takes precedence over the DMC flags. With no set point
                        // and neither DMC flag equal to 1, the ramp type is 0.
                        if (varObj.SetPoint > 0)
                        {
                            rampVarObj.RampType = RampType.SetPoint;
                        }
                        else
                        {
                            if ((varObj.DMCHighActive == 1) && (varObj.DMCLowActive == 1))
                            {
                                rampVarObj.RampType = RampType.DMCHighDMCLow;
                            }
                            else if (varObj.DMCHighActive == 1)
                            {
                                rampVarObj.RampType = RampType.DMCHigh;
                            }
                            else if (varObj.DMCLowActive == 1)
                            {
                                rampVarObj.RampType = RampType.DMCLow;
                            }
                            else
                            {
                                rampVarObj.RampType = 0; //-- disable dynamic move
                            }
                        }

                        // Step bound is used only when the tag exists and StepCase is not 1.
                        if (varObj.Step_Renamed > 0 && varObj.StepCase != 1)
                        {
                            rampVarObj.StepBoundTID = varObj.Step_Renamed;
                        }

                        // Each bound is used only when its tag exists and its flag is not 1.
                        if (varObj.UB1 > 0 && varObj.UB1Flag != 1)
                        {
                            rampVarObj.UB1TID = varObj.UB1;
                        }

                        // A usable UB2 moves into the UB1 slot when UB1 was not taken. For
                        // example, UB1 = 0 and UB2 = 42 with flag 0 give UB1TID = 42 and leave
                        // UB2TID unset.
                        if (varObj.UB2 > 0 && varObj.UB2Flag != 1)
                        {
                            if (rampVarObj.UB1TID == 0)
                            {
                                rampVarObj.UB1TID = varObj.UB2;
                            }
                            else
                            {
                                rampVarObj.UB2TID = varObj.UB2;
                            }
                        }

                        // The lower bounds follow the same rule: a tag must exist and its flag
                        // must not be 1.
                        if (varObj.LB1 > 0 && varObj.LB1Flag != 1)
                        {
                            rampVarObj.LB1TID = varObj.LB1;
                        }

                        // As with the upper bounds, LB2 fills the LB1 slot when LB1 is unused.
                        if (varObj.LB2 > 0 && varObj.LB2Flag != 1)
                        {
                            if (rampVarObj.LB1TID == 0)
                            {
                                rampVarObj.LB1TID = varObj.LB2;
                            }
                            else
                            {
                                rampVarObj.LB2TID = varObj.LB2;
                            }
                        }

                        // End time is period plus delay; for example, 10 + 2 gives 12.
                        rampVarObj.EndTime = (varObj.ImplPeriod + varObj.ImplDelay);

                        // The ramp goes into the collection of the variable's own model under the
                        // VarID key.
                        m_dicMIDAPModel[varObj.ModelID].RmpCol.Add(rampVarObj, key, null, null);
                    }

                    // The list and the dictionary are filled for every row, whether or not a ramp
                    // was made.
                    m_lstVID.Add(key);
                    m_dicVIDVar.Add(key, varObj);
                }

                // The table is released on the success path and set to null, so the CleanUp block
                // frees it only after a goto or an exception.
                dt.Clear();
                dt.Dispose();
                dt = null;
            }
            catch (Exception eX)
            {
                returnMessage = eX.Message + "\r\n" + eX.StackTrace;
            }
        CleanUp:
            if (dt != null)
            {
                dt.Clear();
                dt.Dispose();
                dt = null;
            }

            if (returnMessage.Length > 0)
            {
                returnMessage += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return returnMessage;
        }


        //Feb 14 2013
        //replacing loadCLTB procedure
        public static string LoadSetup(SqlConnection cn, out int ostat)
        {
            // Reads the first Setup row into static engine settings, starts the I/O lists, and
            // sets the engine cycle interval. Unlike the other loaders, any failure is also
            // written to the engine log. ostat stays 0 unless StartList returns a message, in
            // which case it takes StartList's status.
            string returnMessage = "";
            DataTable dt = null;
            DataRow r;
            string sql;

            int stat;

            ostat = 0;
            try
            {
                // Reset first, so a failed load leaves 0 rather than a value from an earlier load.
                m_MID_ForRTOWatch_FromSetup = 0;

                // Table defaults are set before the query; they remain in force if the load fails
                // before the row values replace them below.
                m_RunSequenceInterval = AOLSystemHelper.dicAOLTableInfo["SETUP"].dicAOLFieldInfo["RUNSEQUENCEINTERVAL"].GetDefaultValueForDouble();
                m_RunSequenceIntervalUnits = AOLSystemHelper.dicAOLTableInfo["SETUP"].dicAOLFieldInfo["RUNSEQUENCEINTERVALUNITS"].GetDefaultValueForInt();


                sql = "SELECT * FROM Setup";
                returnMessage = SQLDBUtils.GetCliRS(cn, sql, out dt);
                if (returnMessage.Length > 0)
                {
                    goto CleanUp;
                }

                // An empty table is an error with a localized message; only the first row is used
                // when there are several.
                if (dt.Rows.Count <= 0)
                {
                    returnMessage = AOLLocalization.Properties.Resources.ThereIsNoRecordInSetupTable;
                    goto CleanUp;
                }

                r = dt.Rows[0];

                AppContentBase.m_MessageLevel = (Int16)r["MessageLevel"];
                m_Version = r["Version"].ToString();

                // The stored value is scaled by a fixed factor before it is kept.
                AppContentBase.m_AmbientPressure = (double)r["AmbientPressure"]*6894.75730;

                // Nullable text columns become empty strings so later users never see DBNull.
                if (r["Description"] == System.DBNull.Value)
                {
                    m_Description = "";
                }
                else
                {
                    m_Description = r["Description"].ToString();
                }

                if (r["FTPassword"] == System.DBNull.Value)
                {
                    m_FTPassword = "";
                }
                else
                {
                    m_FTPassword = r["FTPassword"].ToString();
                }



                AppContentBase.m_MaxLogFileSize = (int)r["MaxLogFileSize"];

                m_UpdateInterval = (Int16)r["UpdateInterval"];
                // Values below 1 are raised to 1; for example, 0 or -3 becomes 1.
                if (m_UpdateInterval < 1)
                {
                    m_UpdateInterval = 1;
                }


                AppContentBase.m_SSColFreq = (float)r["SSColFreq"];
                AppContentBase.m_SSCalcFreq = (float)r["SSCalcFreq"];
                m_SSOffset = (Int16)r["SSOffset"];
                m_SSResFreq = (float)r["SSResFreq"];
                AppContentBase.m_SSMaxBadValues = (Int16)r["SSMaxBADVALues"];
                AppContentBase.m_SSMaxBadTags = (Int16)r["SSMaxBadTags"];
                m_SSCycleTol = (float)r["SSCycleTol"];
                AppContentBase.m_SSDevStatFlag = (Int16)r["SSDevStatFlag"];
                AppContentBase.m_SSFlatLineCount = (Int16)r["SSFlatLineCount"];

                m_CVTBSaveFreq = (Int16)r["CVTBSaveFreq"];

                // "OneRTOModelOnly" should be deprecated.
                AppContentBase.m_bOneRTOModelOnly = false;

                // Overwrites the 0 set at the start of the method.
                m_MID_ForRTOWatch_FromSetup = (int)r["EOModel"];

                //Feb 18 2013
                m_APlusExternalVersion = VersionHelper.DefaultSimulatorExternalVersion;
                m_APlusInternalVersion = VersionHelper.DefaultSimulatorInternalVersion;

                m_ModelWDogCount = (Int16)r["ModelWDogCount"];
                
                //#feb 18 2013
                m_SysLogResetCount = (short)r["SysLogResetCount"];

                // Feb 18 2013
                m_NumHistDirPerModel = (short)r["NumHistDir"];
                m_MinHistFailedDirPerModel = (short)r["MinHistFailedDir"];
                m_MinHistSolveDirPerModel = (short)r["MinHistSolveDir"];

                //HEO saveFilesToHist, add emapModel.xml
                if (r["SaveFilesToHist"] == System.DBNull.Value)
                {
                    m_SaveFilesToHist = "";
                }
                else
                {
                    // The text is trimmed and upper-cased first, so the placeholder is upper-cased
                    // too in order to match before it becomes a semicolon.
                    m_SaveFilesToHist = r["SaveFilesToHist"].ToString().Trim().ToUpper();
                    m_SaveFilesToHist = m_SaveFilesToHist.Replace(AOLConstants.SemicolonReplacement.ToUpper(), AOLConstants.StringSemicolon);
                }


                if (r["AddFilesToHist"] == System.DBNull.Value)
                {
                    m_AddFilesToHist = "";
                }
                else
                {
                    // Trimmed and upper-cased like SaveFilesToHist, but the semicolon placeholder
                    // is not replaced here.
                    m_AddFilesToHist = r["AddFilesToHist"].ToString().Trim().ToUpper();
                }


                // Set before StartList because StartList skips list start-up when this is nonzero;
                // Math.Abs turns a stored -1 into 1.
                AppContentBase.m_DisableCimio = Math.Abs((Int16)r["DisableCimio"]);
                // Status and message come back separately; ostat is copied only when a message is
                // returned.
                returnMessage = StartList(out stat); //Start 
                if (returnMessage.Length > 0)
                {
                    ostat = stat;
                    goto CleanUp;
                }

                // This override runs after StartList, so it changes the flag only for later
                // readers, not for the list start-up just done.
                if (m_AOLRunType == (int)AOLDUtilM.AOLRunTypeEnum.AOLRunType.SimulatorOffline)
                {
                    AppContentBase.m_DisableCimio = 1;
                }

                m_RestInitSpecs = (Int16)r["RestInitSpecs"];

                //This is added in the backup structure.
                AppContentBase.m_ConnectListSize = (Int16)r["ConnectListSize"];

                if (r["CimioSmartDesc"] == System.DBNull.Value)
                {
                    AppContentBase.m_CimioSmartDesc = "";
                }
                else
                {
                    AppContentBase.m_CimioSmartDesc = r["CimioSmartDesc"].ToString();
                }

                if (r["CimioSmartUnits"] == System.DBNull.Value)
                {
                    AppContentBase.m_CimioSmartUnits = "";
                }
                else
                {
                    AppContentBase.m_CimioSmartUnits = r["CimioSmartUnits"].ToString();
                }

                if (r["CimioAGDesc"] == System.DBNull.Value)
                {
                    AppContentBase.m_CimioAGDesc = "";
                }
                else
                {
                    AppContentBase.m_CimioAGDesc = r["CimioAGDesc"].ToString();
                }

                if (r["CimioAGUnits"] == System.DBNull.Value)
                {
                    AppContentBase.m_CimioAGUnits = "";
                }
                else
                {
                    AppContentBase.m_CimioAGUnits = r["CimioAGUnits"].ToString();
                }

                // The boolean column becomes 1 or 0 for the integer field.
                if ((bool)r["TreatSuspectedAsGood"])
                {
                    AppContentBase.m_TreatSuspectedAsGood = 1;
                }
                else
                {
                    AppContentBase.m_TreatSuspectedAsGood = 0;
                }


                AppContentBase.m_DebugPrintLevel = (Int16)r["DebugPrintLevel"];


                // Math.Abs turns a stored -1 into 1.
                m_AllowNonCritWrFails = Math.Abs((Int16)r["AllowNonCritWrFails"]);


                m_DisSpecChanges = (Int16)r["DisSpecChanges"];
                m_UseProjectWideSchedule = (bool)r["UseProjectWideSchedule"];
                m_RunSequenceAOAP = (bool)r["RunSequenceAOAP"];
                // These replace the table defaults set at the start, now that the row has been
                // read.
                m_RunSequenceInterval = (double)r["RunSequenceInterval"];
                m_RunSequenceIntervalUnits = (int)r["RunSequenceIntervalUnits"];

                int iTemp;
                iTemp = (int)r["TaskCheckInterval"];
                // The interval has a floor of 10; for example, 5 becomes 10 and 30 stays 30.
                iTemp = Math.Max(10, iTemp);
                EngineManager.m_EngineCycleInterval_B =  iTemp;

                // Released on the success path and set to null, so CleanUp does not free it twice.
                dt.Clear();
                dt.Dispose();
                dt = null;
            }
            catch (Exception eX)
            {
                returnMessage = eX.Message + "\r\n" + eX.StackTrace;
            }
        CleanUp:
            if (dt != null)
            {
                dt.Clear();
                dt.Dispose();
                dt = null;
            }

            if (returnMessage.Length > 0)
            {
                returnMessage += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
                // The message is logged here and also returned to the caller.
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, returnMessage, true);
            }
            return returnMessage;
        }

        /// <summary>
        /// Rebuilds the file cleanup list from CLEANUPSPECS. A null connection or an empty table
        /// returns an empty message and leaves the existing list untouched, because the list is
        /// cleared only after rows are known to exist.
        /// </summary>
        public static string LoadCleanupSpecs(SqlConnection cn)
        { 
            string returnMessage = "";

            DataTable dt = null;
            string sql = "";
            string folder = "";
            string files = "";
            List<string> listFiles = null;

            bool deleteEmptyFolder;
            int ageUnits;
            double age;

            try
            {
                sql = "SELECT * FROM CLEANUPSPECS";
                if (cn != null)
                {
                    // The query runs under the shared connection lock, and only the query itself
                    // is held under it.
                    lock (m_cnEngRTCfgDBSQLLockObject)
                    {
                        returnMessage = SQLDBUtils.GetCliRS(cn, sql, out dt);
                    }
                    if (returnMessage.Length > 0)
                    {
                        goto CleanUp;
                    }

                    if (dt == null
                        || dt.Rows.Count == 0)
                    {
                        goto CleanUp;
                    }

                    if (AppContentBase.m_lstFileCleanUpInfo.Count > 0)
                    {
                        // Cleared only once rows exist; an error in a later row leaves the list
                        // holding the rows added so far.
                        AppContentBase.m_lstFileCleanUpInfo.Clear();
                    }

                    foreach (DataRow r in dt.Rows)
                    {
                        // The string casts throw on DBNull, which aborts the whole load through
                        // the catch.
                        folder = (string)r["Folder"];
                        files = (string)r["Files"];
                        listFiles = null;

                        // An empty or null Files value leaves listFiles null for that entry.
                        if (!string.IsNullOrEmpty(files))
                        {
                            // The placeholder is turned back into semicolons before the text is
                            // split into a list on ';'.
                            files = files.Replace(AOLConstants.SemicolonReplacement, ";");
                            returnMessage = StringUtils.StringToList(files, ';', true, out listFiles);
                            if (returnMessage.Length > 0)
                            {
                                goto CleanUp;
                            }
                        }

                        ageUnits = (int)r["AgeUnits"];
                        age = Convert.ToDouble(r["Age"]);
                        //unit: Days in DB, but calculation always requires day, so convert hour to day
                        if (ageUnits == 1)
                        {
                            // AgeUnits 1 means the age is in hours, and it is converted to days;
                            // for example, 36 becomes 1.5. Other unit codes are used as they are.
                            age = age / 24;
                        }

                        deleteEmptyFolder = (bool)r["DeleteEmptyFolder"];

                        // Each row adds one entry holding the folder, the age in days, the file
                        // list and the empty-folder option.
                        AppContentBase.m_lstFileCleanUpInfo.Add(new FileCleanUpInfo(folder, age, listFiles, deleteEmptyFolder));

                    }

                }
            }
            catch (Exception eX)
            {
                returnMessage = eX.Message + "\r\n" + eX.StackTrace;
            }
            CleanUp:
            if (returnMessage.Length > 0)
            {
                returnMessage = returnMessage + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return returnMessage;
        }

        /// <summary>
        /// Starts the I/O lists once per process state. It does nothing if they were already
        /// started, or while DisableCimio is nonzero; in the second case m_ListStarted stays false,
        /// so a later call can still start them. An I/O error is recorded and reported but does not
        /// make the method fail.
        /// </summary>
        static private string StartList(out int iOutStatus)
        {
            string returnMessage = "";
            iOutStatus = 0;
            try
            {
                if (m_ListStarted == true)
                {
                    goto CleanUp;
                }

                if (AppContentBase.m_DisableCimio != 0)
                {
                    goto CleanUp;//This knob will be connected to "Offline Tests "field in the Input Data form (the main screen).
                }

                // GetAValue is passed as the callback for the list routine; a nonzero status on
                // return means start-up failed.
                AspenTech.AO.DUtils.Lstio.apo_lstio(1, 0, 0,
                    new AspenTech.AO.DUtils.GetAValueDelegate(EngineDLLAppContent.GetAValue), ref iOutStatus);

                if (iOutStatus != 0)
                {
                    // The raw code is kept in m_ST_Status before the status is cleared, so the
                    // caller sees 0 while the code stays available.
                    m_ST_Status = iOutStatus; //So that GUI component knows I/O status

                    iOutStatus = 0;
                    // If setting the failure flag fails, the goto skips the m_ListStarted
                    // assignment, so a later call tries again.
                    returnMessage = SetCIMIOFailureFlag(true);//So as to allow historical data replay 
                    if (returnMessage.Length > 0)
                    {
                        goto CleanUp;
                    }

                    string sErrDetail;
                    sErrDetail = string.Format(
                        AOLLocalization.Properties.Resources.ErrorInitializingIOListsReturnedErrorCodeWillCheckWhetherProcessDataCanBeUsedAsBackupLater, 
                        m_ST_Status.ToString());

                    // The same text goes to the engine log and to the client panels.
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sErrDetail, true);
                    MessageToClientPanels(sErrDetail);
                }
                // Set even after an I/O error, so a failed start-up is not retried on later calls.
                m_ListStarted = true;
            }
            catch (Exception eX)
            {
                returnMessage = eX.Message + "\r\n" + eX.StackTrace;
            }
            CleanUp:
            if (returnMessage.Length > 0)
            {
                returnMessage = returnMessage + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return returnMessage;

        }



    }
}

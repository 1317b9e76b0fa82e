/*
 * Tracks when a Cxs solver run ends and lets a caller block until it does. CxsCase_Message handles
 * batches of solver messages: it sets the shared static flags m_CxsSolverCompleted and
 * m_CxsSolverFailed, and it stamps m_TimeOfTheLatestCxsMessage. WaitForSolverToComplete polls
 * those flags and that timestamp until the run is complete or has gone quiet. If the completed
 * flag is already true on entry, the wait returns at once.
 */
using System;

using Microsoft.VisualBasic;

using AOLUtils;
using ASCClassLib380;
using APSERVERDLLLib;
using System.Reflection;
using System.Diagnostics;
using Microsoft.Win32;

using System.Threading;

using AspenTech.AspenCxs;

using SimulatorUtils;



namespace AOLEngineDLL
{
	public partial class EngineDLLAppContent : AOLUtils.ClientAppContent
	{
		static void CxsCase_Message( object sender, AspenTech.AspenCxs.CxsMessageEventArgs e )
		{
			string AnyError = "";

			try				// Error handler
			{
				foreach( CxsMessage xMessage in e.Messages )
				{
					switch( xMessage.MessageType )
					{
						case CxsMessageType.CxsMessageTypeRunCompleted:
							// Completed, failed and paused runs end the wait only when
							// m_RunningHYSYSObject is false; optimizer completion ends it only
							// when m_RunningHYSYSObject is true.
							if (m_RunningHYSYSObject==false)
							{
								m_CxsSolverFailed = false;
								m_CxsSolverCompleted = true;

								if( m_MessageLevel >= 3 )
								{
									MessageUtils.LogMessageToEngineLog( m_fnEngine, "CxsMessageType.RunCompleted.", true );
								}
							}

							break;

						case CxsMessageType.CxsMessageTypeRunFailed:
							if (m_RunningHYSYSObject==false)
							{
								m_CxsSolverFailed = true;
								m_CxsSolverCompleted = true;

								if( m_MessageLevel >= 3 )
								{
									MessageUtils.LogMessageToEngineLog( m_fnEngine, "CxsMessageType.RunFailed.", true );
								}
							}
							break;

						case CxsMessageType.CxsMessageTypeOptimizerCompleted:
							if (m_RunningHYSYSObject==true)
							{
								m_CxsSolverFailed = false;
								m_CxsSolverCompleted = true;

								if( m_MessageLevel >= 3 )
								{
									MessageUtils.LogMessageToEngineLog( m_fnEngine, "CxsMessageType.OptimizerCompleted.", true );
								}
							}
							break;


						// A paused run counts as completed and not failed.
						case CxsMessageType.CxsMessageTypeRunPaused:
							if (m_RunningHYSYSObject==false)
							{
								m_CxsSolverFailed = false;
								m_CxsSolverCompleted = true;

								if( m_MessageLevel >= 3 )
								{
									MessageUtils.LogMessageToEngineLog( m_fnEngine, "CxsMessageType.RunPaused.", true );
								}
							}

							break;

						// The remaining message types change no flags, but they still refresh the
						// message timestamp below.
						case CxsMessageType.CxsMessageTypeAccountingStarted:
							break;

						case CxsMessageType.CxsMessageTypeAccountingFinished:
							break;

						case CxsMessageType.CxsMessageTypeFlowsheetingStarted:
							break;

						case CxsMessageType.CxsMessageTypeFlowsheetingFinished:
							break;

						case CxsMessageType.CxsMessageTypeIterationStarted:
							break;

						case CxsMessageType.CxsMessageTypeIterationFinished:
							break;

						case CxsMessageType.CxsMessageTypeModifyOptimizerVariables:
							break;

						case CxsMessageType.CxsMessageTypeModifyOptimizerVariablesCompleted:
							break;

						case CxsMessageType.CxsMessageTypeModifyOptimizerVariablesFinished:
							break;

						case CxsMessageType.CxsMessageTypeUnitProcedureCompleted:
							break;

						case CxsMessageType.CxsMessageTypeUnitProcedureError:
							break;
					}
				}

				m_TimeOfTheLatestCxsMessage = DateTime.Now.ToOADate();
			}

			catch( System.Exception exception )
			{
				AnyError = exception.Message + "\r\n" + exception.StackTrace;
			}
			
			// Exceptions are logged with the class and method name and are not rethrown, so the
			// event source never sees them.
			if( AnyError.Length > 0 )
			{
				AnyError = AnyError + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
				MessageUtils.LogMessageToEngineLog( m_fnEngine, AnyError, true );
			}

			// This stamp runs even after an exception, so any arriving message restarts the idle
			// timer.
			m_TimeOfTheLatestCxsMessage = DateTime.Now.ToOADate();
		}



		public static string WaitForSolverToComplete( IEngModel xModel, CxsSolver xSolver )
		{
			string AnyError = "";

			try   // Error handler
			{
				// Resetting the stamp on entry gives the solver a full 15 seconds before the idle
				// test can end the wait.
				m_TimeOfTheLatestCxsMessage = DateTime.Now.ToOADate();

				while( !m_CxsSolverCompleted )
				{
					double TimeSinceLastMessage = DateTime.Now.ToOADate() - m_TimeOfTheLatestCxsMessage;

					// OADate values are in days, so 15/24/3600 is 15 seconds. For example, if the
					// last message came at 10:00:00 and the check runs at 10:00:16, the idle time
					// is 16 seconds and the loop breaks. It does not break if the solver is paused
					// with an error and the case status is not Holding; the status comparison
					// ignores case.
					if( TimeSinceLastMessage > (15.0 / 24 / 3600)										// Enough time to contact COURSE (it may be on another machine) and still Gather some data
						&& ( xSolver.RunState != CxsSolverRunState.CxsSolverRunStatePausedWithError		// A case paused with an error (i.e. can't connect to COURSE) keeps waiting
							|| string.Compare( xModel.CxsCase.Status, "Holding", true ) == 0 ) )		// MUST use Status, not RunStatus. RunStatus was not updating when HYSYS Solver Objects changed to Holding.
					{
						break;
					}

					Thread.Sleep( 200 );						// Pause 0.2 seconds
				}
			}

			catch( System.Exception exception )
			{
				AnyError = exception.Message + "\r\n" + exception.StackTrace;
			}

			// An empty string means success. Otherwise the caller gets the message, the stack
			// trace and the routine name, which this method does not log.
			if( AnyError.Length > 0 )
			{
				AnyError = AnyError + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
			}

			return AnyError;
		}
	}
}

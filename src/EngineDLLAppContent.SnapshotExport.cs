/*
 * Two static helpers look up a snapshot in an Aspen modeler simulation's results by comparing each
 * snapshot's description, ignoring case, with a given name. One exports the match to a .asnp file
 * in the model's folder on disk and then deletes it from the results. The other only deletes it if
 * found. Both refresh the results, scan them by index, and return errors as a string instead of
 * throwing.
 */
using System;
using AOLUtils;
using AOLServiceDLL;
using ASCClassLib380;
using System.IO;
using System.Windows.Forms;
using APConnect;
using APSERVERDLLLib;
using WelviNor;
using System.Reflection;



using System.Net.Sockets;
using System.Security.Principal;
using System.Diagnostics;
using AspenTech.AspenCxs;


namespace AOLEngineDLL
{
     public partial class EngineDLLAppContent : ClientAppContent
     {

         /// <summary>
         /// Returns "" on success. If no snapshot matches, it returns the localized not-found
         /// message formatted with the name.
         /// </summary>
         public static String ExportSnapshotToASNPAndThenDeleteIt(IEngModel xModel, String sNameWOExt) // Dynamic datatype changed
         {
             String xRet = "";
             
             try
             {
                 dynamic xnResults = ((IAspenModelerDocument)xModel.AMObj.Simulation).Results;
                 // The results are refreshed before SnapshotCount is read, so the index scan runs
                 // over the refreshed list.
                 xnResults.Refresh();
                 Boolean FoundIt = false;
                 dynamic xss = null;
                 for (int i = 0; i < xnResults.SnapshotCount; i++)
                 {
                     
                     xss = xnResults.GetSnapshot("", i);
                     
                     // The first match by index wins, so "base" matches "BASE", and with duplicate
                     // descriptions only the lowest-index snapshot is handled.
                     if (String.Compare((string)xss.Description, sNameWOExt, true) == 0)
                     {

                         FoundIt = true;
                         // Export runs before Delete, so if Export throws, the catch runs and the
                         // snapshot stays in the results.
                         xss.Export((Path.Combine(xModel.OnDirModelFolder, sNameWOExt+ ".asnp")));

                         break;
                     }
                 }

                 if (!FoundIt)
                 {
                     xRet = System.String.Format(AOLLocalization.Properties.Resources.SnapshotNotFound, sNameWOExt);
                 }
                 else
                 {
                    // xss still holds the match because the loop broke on it.
                    xnResults.Delete(xss);

                 }

                
             }
             catch (System.Exception ex)
             {
                 xRet = ex.Message + "\r\n" + ex.StackTrace;
             }
             if (xRet != "")
             {
                 // Any error text gets the class and method name appended for tracing.
                 xRet = xRet + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
             }
             return (xRet);
         }

         public static String DeleteSnapshotByNameIfExists(IEngModel xModel, String sNameWOExt) // Dynamic datatype changed
         {
             String xRet = "";
            
             try
             {
                 dynamic xnResults = ((IAspenModelerDocument)xModel.AMObj.Simulation).Results;
                 
                 xnResults.Refresh();
                 Boolean FoundIt = false;
                 dynamic xss = null;
                 for (int i = 0; i < xnResults.SnapshotCount; i++)
                 {
                     
                     xss = xnResults.GetSnapshot("", i);
                     
                     if (String.Compare((string)xss.Description, sNameWOExt, true) == 0)
                     {

                         FoundIt = true;
                         break;
                     }
                 }

                 // A missing name is not an error here, and the method returns "".
                 if (FoundIt)
                 {
                   
                         xnResults.Delete(xss);

                 }
                 
             }
             catch (System.Exception ex)
             {
                 xRet = ex.Message + "\r\n" + ex.StackTrace;
             }
             if (xRet != "")
             {
                 xRet = xRet + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
             }
             return (xRet);
         }

     }
}

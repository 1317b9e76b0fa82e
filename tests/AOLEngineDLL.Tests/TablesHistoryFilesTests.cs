/*
 * Exercises TheEngine's read-side services against the sample project: exporting a configuration
 * table as quoted text, returning query results for the GUI, and looking up model names. It also
 * covers listing and reading the RTO-watch model's run history, reading its result files, and
 * reading and writing files under the project folder. The database and folders are shared with the
 * other tests in the Engine collection, so tests that add rows or files remove or restore them in
 * a finally block. The history test also swaps the static RTO solution and the model's history
 * collection, then puts both back.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using AOLUtils;
using Xunit;

namespace AOLEngineDLL.Tests
{
    /// <summary>Tables for GUIs, run history and project files, through TheEngine.</summary>
    [Collection("Engine")]
    public class TablesHistoryFilesTests
    {
        private readonly EngineFixture m_F;

        public TablesHistoryFilesTests(EngineFixture f)
        {
            m_F = f;
        }

        private static void Exec(string sSQL, string sName)
        {
            using (SqlCommand cmd = new SqlCommand(sSQL, EngineDLLAppContent.GetEngRTCfgDBCn()))
            {
                cmd.Parameters.AddWithValue("@n", sName);
                cmd.ExecuteNonQuery();
            }
        }

        [Fact]
        public void GetTableContentExportsTheTableToTheWorkFolder()
        {
            string sContent;
            // A name with embedded double quotes, to show how the export escapes them.
            Exec("INSERT INTO Forms (FormName) VALUES (@n)", "Feed \"A\"");
            try
            {
                Assert.Equal("", m_F.Engine.GetTableContent(29, "Forms", "FormName", out sContent));
            }
            finally
            {
                // The row is deleted before the assertions, so a failed check cannot leave it in
                // the shared table.
                Exec("DELETE FROM Forms WHERE FormName = @n", "Feed \"A\"");
            }
            // Header and value are each wrapped in quotes, inner quotes are doubled (Feed "A"
            // becomes "Feed ""A"""), and every line ends in CRLF.
            Assert.Equal("\"FormName\"\r\n\"Feed \"\"A\"\"\"\r\n", sContent);
            // The same text is also written to Forms.txt in the work folder.
            Assert.Equal(sContent, File.ReadAllText(Path.Combine(EngineDLLAppContent.AOLSysWorkDirTop, "Forms.txt")));
            // With 0 and an empty column name, the call returns an error string instead.
            Assert.NotEqual("", m_F.Engine.GetTableContent(0, "Forms", "", out sContent));

            // The Tags export holds every column of the table and one line per tag.
            Assert.Equal("", m_F.Engine.GetTableContent(9, "Tags", "TID", out sContent));
            // RemoveEmptyEntries drops the empty piece after the final CRLF, leaving the header
            // plus one line per row.
            string[] arrLines = sContent.Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);
            using (SqlCommand cmd = new SqlCommand("SELECT * FROM Tags", EngineDLLAppContent.GetEngRTCfgDBCn()))
            using (SqlDataReader rdr = cmd.ExecuteReader())
            {
                List<string> lstHeader = new List<string>();
                for (int i = 0; i < rdr.FieldCount; i++)
                    lstHeader.Add("\"" + rdr.GetName(i) + "\"");
                // Column names are quoted and joined with semicolons, in the table's column order.
                Assert.Equal(string.Join(";", lstHeader), arrLines[0]);
                int iRows = 0;
                while (rdr.Read())
                    iRows++;
                // One header line plus one line for each row the database holds.
                Assert.Equal(iRows + 1, arrLines.Length);
            }
        }

        [Fact]
        public void GetRTGUIRSReturnsCopiesOfTheQueriedTablesAndTheTagsAndModelsText()
        {
            DataTable[] arrRs = new DataTable[2];
            string sText;
            // One DataTable is filled per query, and the text output carries both tables separated
            // by a Table- line.
            Assert.Equal("", m_F.Engine.GetRTGUIRS(new[] { "SELECT * FROM Tags", "SELECT * FROM Models" }, new short[] { 9, 2 }, ref arrRs, out sText));
            // The sample database holds 41 tags and 3 models.
            Assert.Equal(41, arrRs[0].Rows.Count);
            Assert.Equal(3, arrRs[1].Rows.Count);
            string[] arrPart = sText.Split(new[] { "\r\nTable-\r\n" }, System.StringSplitOptions.None);
            Assert.Contains("FI101", arrPart[0]);
            Assert.Contains("3;Optimizer.acmf", arrPart[1]);
        }

        [Fact]
        public void GetModelNameByMIDNamesTheModel()
        {
            Assert.Equal("Optimizer.acmf", m_F.Engine.GetModelNameByMID(3));
            // An unknown MID gives an empty name, not an error.
            Assert.Equal("", m_F.Engine.GetModelNameByMID(99));
        }

        /// <summary>
        /// The history of the RTO-watch model as an RTO cycle keeps it: the cycle's solution is
        /// started, the history initialised, and at the cycle's end updated with the case states.
        /// </summary>
        [Fact]
        public void RunHistoryListsTheRTOWatchModelsRuns()
        {
            IEngModel xModel = m_F.Engine.GetModel("Optimizer.acmf");
            RTOSolution xSolutionWas = EngineDLLAppContent.m_RTOSolution;
            // the history collection's type (a VB collection) isn't referenced here
            System.Reflection.PropertyInfo xHistCol = typeof(IEngModel).GetProperty("EOHistCol");
            // Saved so the finally block can restore it, since the loop replaces the model's
            // history collection.
            object oHistColWas = xHistCol.GetValue(xModel);
            try
            {
                // two cycles; before the second the history is read back from its file, as after a reload
                for (int i = 0; i < 2; i++)
                {
                    // Clearing the collection on each pass makes apo_HistInit build it afresh.
                    xHistCol.SetValue(xModel, null);
                    // A short pause between the two cycles; the listing is later expected to show
                    // two distinct last runs.
                    System.Threading.Thread.Sleep(5);
                    // Each cycle gets a fresh solution carrying the model's folder and history
                    // root for the history calls.
                    EngineDLLAppContent.m_RTOSolution = new RTOSolution(xModel.ModelName);
                    EngineDLLAppContent.m_RTOSolution.ModelPath = xModel.OnDirModelFolder;
                    EngineDLLAppContent.m_RTOSolution.HistRoot = xModel.HistoryRoot;
                    int iStat;
                    EngineDLLAppContent.apo_HistInit(xModel, out iStat);
                    // Records the end of the cycle with the three case states checked below.
                    EngineDLLAppContent.apo_HistUpd(xModel, "end", "SUCCESSFUL", "SUCCESSFUL", "NOT RUN", 2, out iStat);
                }

                string sHList, sHContent, sHistRoot, sAddHist;
                // The list is separated by | characters.
                Assert.Equal("", m_F.Engine.GetHList(out sHList));
                // the newest run last (an earlier run of the model may be listed before these two)
                List<string> lstRun = new List<string>(sHList.Split('|'));
                Assert.True(lstRun.Count >= 2);
                string sRun = lstRun[lstRun.Count - 1];
                Assert.EndsWith(" Optimizer.acmf", sRun);
                Assert.NotEqual(sRun, lstRun[lstRun.Count - 2]);
                Assert.Equal("", m_F.Engine.GetHContent(sRun, out sHContent));
                // The content is |-separated: the run's folder first, then the run name and the
                // four values written by apo_HistUpd.
                string[] arrPart = sHContent.Split('|');
                Assert.True(Directory.Exists(arrPart[0]));
                Assert.Equal(new[] { sRun, "end", "SUCCESSFUL", "SUCCESSFUL", "NOT RUN" }, new List<string>(arrPart).GetRange(1, 5));
                // An unknown run name returns an error string.
                Assert.NotEqual("", m_F.Engine.GetHContent("no such run", out sHContent));
                Assert.Equal("", m_F.Engine.GetHistRootAndAddFilesToHist(out sHistRoot, out sAddHist));
                // The reported history root is the model's own HistoryRoot.
                Assert.Equal(xModel.HistoryRoot, sHistRoot);
            }
            finally
            {
                // Restores the static solution and the history collection, so later tests see the
                // fixture's state.
                EngineDLLAppContent.m_RTOSolution = xSolutionWas;
                xHistCol.SetValue(xModel, oHistColWas);
            }
        }

        [Fact]
        public void GetEOFileContentReadsTheRTOWatchModelsResultFile()
        {
            IEngModel xModel = m_F.Engine.GetModel("Optimizer.acmf");
            string sFile = Path.Combine(xModel.OnDirModelFolder, "optgvc.log");
            // Any existing file is kept to be written back afterwards; null means there was none,
            // so the file is deleted instead.
            string sWas = File.Exists(sFile) ? File.ReadAllText(sFile) : null;
            File.WriteAllText(sFile, "case 2 log");
            string sContent;
            List<string> lstSubflowsheet, lstFile;
            try
            {
                // TxtFileForCase2 reads this optgvc.log from the model's online folder.
                Assert.Equal("", m_F.Engine.GetEOFileContent(EOFileEnum.TxtFileForCase2, out sContent, out lstSubflowsheet, out lstFile));
            }
            finally
            {
                if (sWas == null)
                    File.Delete(sFile);
                else
                    File.WriteAllText(sFile, sWas);
            }
            // Checked after the file is restored, against the content captured during the call.
            Assert.Equal("case 2 log", sContent);
            // the simulator-only result files are refused for this (custom-modeler) model
            Assert.Contains("(Optimizer.acmf)", m_F.Engine.GetEOFileContent(EOFileEnum.ImportFileForAspenPlus, out sContent, out lstSubflowsheet, out lstFile));
        }

        [Fact]
        public void ProjectFilesArePutAndReadInTheProjectFolder()
        {
            string sContent;
            // The write creates the file under Online\Notes in the project top folder.
            Assert.Equal("", m_F.Engine.PutContentToProjFolder("Online\\Notes\\a.txt", "notes"));
            // The folder and file name are given separately here.
            Assert.True(m_F.Engine.GetFileContentWithEncoding("Online\\Notes", "a.txt", Encoding.UTF8, out sContent));
            Assert.Equal("notes", sContent);
            // An empty folder with a forward-slash path in the file argument reaches the same
            // file.
            Assert.True(m_F.Engine.GetFileContentWithASCIIEncodingDefault("", "Online/Notes/a.txt", out sContent));
            Assert.Equal("notes", sContent);
            // Removes the folder the write created, so the project tree is left as it was.
            Directory.Delete(Path.Combine(AppContentBase.ProjectTopDir, "Online", "Notes"), true);

            // Reads a file by name from the RTO model's online folder; here, the model file
            // itself.
            Assert.Equal("", m_F.Engine.GetFileContentFromRTOOnlineDirWithASCIIEncodingDefault("Optimizer.acmf", out sContent));
            Assert.Equal(File.ReadAllText(Path.Combine(m_F.Engine.GetModel("Optimizer.acmf").OnDirModelFolder, "Optimizer.acmf")), sContent);
        }

        [Fact]
        public void APathOutsideTheProjectFolderIsRefused()
        {
            string sContent;
            // A path that climbs out of the project folder returns an error, and nothing is
            // written beside the folder.
            Assert.NotEqual("", m_F.Engine.PutContentToProjFolder("..\\outside.txt", "x"));
            Assert.False(File.Exists(Path.Combine(AppContentBase.ProjectTopDir, "..", "outside.txt")));
            // Reading from a .. folder is refused as well.
            Assert.False(m_F.Engine.GetFileContentWithEncoding("..", "EngRTConfig.mdf", Encoding.UTF8, out sContent));
        }
    }
}

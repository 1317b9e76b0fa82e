/*
 * Exercises client registration, tag lookups and per-client what-if values on the shared engine
 * loaded with the sample project. Each test adds its own stub clients through Add, which records
 * the interactive flag in the host's data server before the engine registers the client. It
 * removes them in finally, so the tag dictionaries hold no leftover entries for later tests. The
 * stub Client counts DataReady calls and keeps console messages for the asserts, and RunTimeValues
 * reads a batch of tag values for one client. Tag settings that a test changes, such as data type
 * or units, are put back before its clients leave.
 */
using System;
using System.Collections.Generic;
using AOLUtils;
using Xunit;

namespace AOLEngineDLL.Tests
{
    /// <summary>Clients, tag data and what-if inputs, through TheEngine on the loaded sample.</summary>
    [Collection("Engine")]
    public class ClientTagTests
    {
        /// <summary>
        /// Stub client: DataReady always reports the data as not sent yet and counts the call,
        /// console messages are kept in a list, and the other callbacks do nothing.
        /// </summary>
        private class Client : IAOLClientForEngine
        {
            public string ClientID { get; set; } = "";
            public string ClientName { get; set; }
            public bool Interactive { get; set; }
            public short SaveAfterRun { get { return 0; } }
            public int m_DataReady;
            public List<string> m_Messages = new List<string>();
            public void DataReady(out bool bDataSentAlready) { bDataSentAlready = false; m_DataReady++; }
            public void EngineError(string sMessage, int iCode) { }
            public void MessageToConsole(string sMessage) { m_Messages.Add(sMessage); }
            public void StillAlife() { }
            public void LoadRTGUI() { }
            public void UnloadRTGUI() { }
        }

        private readonly EngineFixture m_F;
        private readonly TheEngine m_E;

        public ClientTagTests(EngineFixture f)
        {
            m_F = f;
            m_E = f.Engine;
        }

        /// <summary>
        /// The engine takes the client by ref and fills in its ClientID; the object handed back is
        /// cast to Client so that the test can read its counters and messages.
        /// </summary>
        private Client Add(string sName, bool bInteractive)
        {
            m_F.Host.DataServer.UpdateUGUIInteractiveFlag(sName, bInteractive);
            IAOLClientForEngine x = new Client { ClientName = sName };
            m_E.AddClient(ref x);
            return (Client)x;
        }

        /// <summary>
        /// Returns the values for the given tag IDs in the same order, failing if the engine
        /// returns an error text or if the misc text does not mention Mixer.apwn.
        /// </summary>
        private double[] RunTimeValues(string sClientID, params string[] arrTID)
        {
            double[] arrValue;
            string[] arrCharVal;
            short[] arrQual;
            bool[] arrIsSet;
            string sMisc;
            Assert.Equal("", m_E.GetRunTimeInfo(sClientID, arrTID.Length, arrTID, out arrValue, out arrCharVal, out arrQual, out arrIsSet, out sMisc));
            Assert.Contains("Mixer.apwn", sMisc);
            return arrValue;
        }

        [Fact]
        public void ClientsRegisterGetDataAndMessagesAndLeave()
        {
            int n = m_E.NumberOfClient;
            Client c = Add("Watcher", false);
            Assert.Equal(n + 1, m_E.NumberOfClient);
            Assert.False(c.Interactive);
            Assert.NotEqual(m_F.ClientID, c.ClientID);
            // Adding a client gives the tag a value object keyed by the new ClientID; RemoveClient
            // at the end of the test takes that entry out again.
            Assert.True(AppContentBase.m_dicTIDTagInEng["101"].ValueObjects.ContainsKey(c.ClientID));

            bool bWatch = m_E.WatchMode;
            m_E.WatchMode = true;
            m_E.WatchMode = bWatch;
            // Turning watch mode on and then back to its old value sends DataReady to the client
            // twice, once for each change.
            Assert.Equal(2, c.m_DataReady);
            EngineDLLAppContent.MessageToClientPanels("hello panel");
            Assert.Contains(c.m_Messages, s => s.EndsWith("hello panel"));

            c.Interactive = true;
            // Changing the session option on the client and reporting it makes the engine store
            // the new interactive flag under the client's name in the data server.
            Assert.Equal("", m_E.CliSessionOptChanged(c.ClientID));
            bool bInteractive;
            m_F.Host.DataServer.GetUGUIInteractiveFlag("Watcher", out bInteractive);
            Assert.True(bInteractive);

            m_E.RemoveClient(c.ClientID);
            Assert.Equal(n, m_E.NumberOfClient);
            Assert.False(AppContentBase.m_dicTIDTagInEng["101"].ValueObjects.ContainsKey(c.ClientID));
        }

        [Fact]
        public void TagDataComesFromTheDataServer()
        {
            Client c = Add("Panel", true);
            try
            {
                // Name lookup ignores case, so fi101 maps to TID 101, and InTagNameCol finds the
                // same tag by its upper-case name.
                Assert.Equal("101", m_E.GetTID("fi101"));
                Assert.True(m_E.InTagNameCol("FI101"));
                Assert.True(m_E.InTagCol("101"));
                Assert.False(m_E.InTagCol("999"));
                TagTypeConst iType = 0;
                Assert.Equal("", m_E.GetTagTypeByID("103", ref iType));
                Assert.Equal(TagTypeConst.Output, iType);
                Assert.Equal("K", m_E.GetUnitString(1, 1));

                // With no what-if input set, the client reads the data server's value of 10 for
                // tag 101, and the tag counts as set for that client.
                Assert.Equal(10, RunTimeValues(c.ClientID, "101")[0]);
                Assert.Equal(10, m_E.GetTagDisplayValByTID("101", c.ClientID));
                Assert.True(m_E.IsTagValueSet("FI101", c.ClientID));
            }
            finally
            {
                m_E.RemoveClient(c.ClientID);
            }
        }

        [Fact]
        public void WhatIfInputsReachTheClientsRunAndAreSavedAndLoaded()
        {
            Client c = Add("WhatIf", true);
            Client c2 = Add("WhatIf2", true);
            TagInEng xTag = AppContentBase.m_dicTIDTagInEng["101"];
            try
            {
                // A what-if value belongs to the client that set it. Saved from c under the name
                // WhatIfPC and loaded into c2, it reads 7 for c2 as well and counts as set there.
                m_E.SetTagDisplayValByTID("102", c.ClientID, 7);
                Assert.Equal(7, m_E.GetTagDisplayValByTID("102", c.ClientID));
                string sErr = "";
                Assert.True(m_E.InitiateUserInput(ref sErr, c.ClientID));

                Assert.Equal("", m_E.SaveLocalValue(c.ClientID, "WhatIfPC"));
                Assert.Equal("", m_E.LoadLocalValue(c2.ClientID, "WhatIfPC"));
                Assert.Equal(7, m_E.GetTagDisplayValByTID("102", c2.ClientID));
                Assert.True(m_E.IsTagValueSetByTID("102", c2.ClientID));
                m_E.SetTagDisplayCharValByTID("101", c2.ClientID, "text");
                Assert.Equal("text", m_E.GetTagDisplayCharValByTID("101", c2.ClientID));

                // Product.Flow = [Feed1.Flow]*2+[Feed2.Flow], FI101 = 10
                IModelRunCallBackAgent xAgent = new global::Host.RunCallBack();
                ((APModel)m_E.GetModel("Mixer.apwn")).RunModel(c.ClientID, ref xAgent, ref sErr);
                Assert.Equal("", sErr);
                Assert.True(EngineDLLAppContent.m_OnDemandRunThread.Join(TimeSpan.FromMinutes(5)));
                Assert.Equal(0, ((global::Host.RunCallBack)xAgent).m_FinishFlag);
                // FI101 is 10 and c's what-if FI102 is 7, so Product.Flow = 10 * 2 + 7 = 27 for c.
                Assert.Equal(27, m_E.GetTagDisplayValByTID("103", c.ClientID));

                // a text value with a comma is read back whole from the tab-separated file
                xTag.ValueDataType = 4;
                // ValueDataType 4 makes the tag hold text; the text value with its comma must come
                // back whole after the save and load, and the type goes back to 2 in finally.
                m_E.SetTagDisplayCharValByTID("101", c.ClientID, "a,b");
                Assert.Equal("", m_E.SaveLocalValue(c.ClientID, "WhatIfPC"));
                Assert.Equal("", m_E.LoadLocalValue(c2.ClientID, "WhatIfPC"));
                Assert.Equal("a,b", m_E.GetTagDisplayCharValByTID("101", c2.ClientID));
            }
            finally
            {
                xTag.ValueDataType = 2;
                m_E.RemoveClient(c.ClientID);
                m_E.RemoveClient(c2.ClientID);
            }
        }

        [Fact]
        public void WhatIfValuesAreKeptInSourceUnits()
        {
            Client c = Add("Units", true);
            TagInEng xTag = AppContentBase.m_dicTIDTagInEng["102"];
            try
            {
                // With these unit settings, a display value of 30 is stored as 303.15 in source
                // units and converted back to 30 on read. All three fields go back to 0 in
                // finally.
                xTag.UnitType = 1;
                xTag.SourceUnits = 1;
                xTag.DisplayUnits = 2;
                m_E.SetTagDisplayValByTID("102", c.ClientID, 30);
                Assert.Equal(303.15, xTag.ValueObjects[c.ClientID].Value, 6);
                Assert.Equal(30, m_E.GetTagDisplayValByTID("102", c.ClientID), 6);
            }
            finally
            {
                xTag.UnitType = 0;
                xTag.SourceUnits = 0;
                xTag.DisplayUnits = 0;
                m_E.RemoveClient(c.ClientID);
            }
        }

        [Fact]
        public void WatchClientReadsSlotZeroAndCannotSetInputs_InteractiveClientFollowsSlotZeroUntilItSets()
        {
            Client w = Add("Watch", false);
            Client i = Add("Panel2", true);
            try
            {
                // The watch client's 99 for tag 101 is not used. With the data server at 12 and 6,
                // the interactive client reads 12 for 101 but keeps its own 8 for 102, while the
                // watch client reads both server values.
                m_E.SetTagDisplayValByTID("101", w.ClientID, 99);
                m_E.SetTagDisplayValByTID("102", i.ClientID, 8);
                m_F.Host.DataServer.SetTagValue("101", 12);
                m_F.Host.DataServer.SetTagValue("102", 6);

                Assert.Equal(new double[] { 12, 8 }, RunTimeValues(i.ClientID, "101", "102"));
                Assert.Equal(new double[] { 12, 6 }, RunTimeValues(w.ClientID, "101", "102"));
                Assert.Equal(6, m_E.GetTagDisplayValByTID("102", w.ClientID));

                string sErr = "";
                // A watch client cannot start user input; the engine returns false and fills in an
                // error text.
                Assert.False(m_E.InitiateUserInput(ref sErr, w.ClientID));
                Assert.NotEqual("", sErr);
            }
            finally
            {
                // The server values go back to 10 and 5 and are read once through the interactive
                // client before both clients are removed.
                m_F.Host.DataServer.SetTagValue("101", 10);
                m_F.Host.DataServer.SetTagValue("102", 5);
                RunTimeValues(i.ClientID, "101", "102");
                m_E.RemoveClient(w.ClientID);
                m_E.RemoveClient(i.ClientID);
            }
        }
    }
}

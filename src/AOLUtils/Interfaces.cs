namespace AOLUtils
{
	/// <summary>The engine as the host service holds it (TheEngine implements it). The host reaches TheEngine's members directly.</summary>
	public interface IAOLEngine
	{
	}

	/// <summary>A client panel registered with the engine (TheEngine.AddClient).</summary>
	public interface IAOLClientForEngine
	{
		/// <summary>Given by the engine when the client registers.</summary>
		string ClientID { get; set; }

		string ClientName { get; }

		/// <summary>False = watch mode: the client sees the engine's values and cannot set inputs.</summary>
		bool Interactive { get; set; }

		/// <summary>Whether the client wants the model files saved after its runs (above 0 = yes).</summary>
		short SaveAfterRun { get; }

		/// <summary>Called after each data update; the client tells whether it already had the data.</summary>
		void DataReady(out bool bDataSentAlready);

		void EngineError(string sMessage, int iCode);

		void MessageToConsole(string sMessage);

		void StillAlife();

		void LoadRTGUI();

		void UnloadRTGUI();
	}

	/// <summary>Receives progress messages of a model run (APModel.RunModel's caller).</summary>
	public interface IModelRunCallBackAgent
	{
		/// <summary>iFinishFlag: -1 running, 0 finished, other values are the run's status code.</summary>
		void SendMessage(string sModelName, string sMessage, int iFinishFlag);
	}

	/// <summary>Receives the messages of custom configuration processing (FileFolderUtils.ProcessCustomConfig).</summary>
	public interface ICallBackAgent
	{
	}

	/// <summary>One tag's value as the data server reports it (IAOLDataServer.GetTagInfo).</summary>
	public interface ITagInfo
	{
		string TID { get; }

		float FValue { get; set; }

		short Qual { get; set; }

		/// <summary>Starts over for the tag with this TID.</summary>
		void ReInit(string sTID);
	}

	public class TagInfo : ITagInfo
	{
		private string m_TID = "";
		private float m_FValue;
		private short m_Qual;

		public string TID
		{
			get { return m_TID; }
		}

		public float FValue
		{
			get { return m_FValue; }
			set { m_FValue = value; }
		}

		public short Qual
		{
			get { return m_Qual; }
			set { m_Qual = value; }
		}

		public void ReInit(string sTID)
		{
			m_TID = sTID;
			m_FValue = 0f;
			m_Qual = AOLConstants.msc_lng_DATA_QUAL_BAD;
		}
	}
}

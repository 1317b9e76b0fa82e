/*
 * Pairs two SolutionStatistics, one for written and one for implemented solutions, built together
 * and, when a DateTime is given, from that same value.
 */
using System;

namespace AOLEngineDLL
{
	[Serializable]
	public class AllSolutionStatistics
	{
		public SolutionStatistics SolutionWritten;
		public SolutionStatistics SolutionImplemented;

		public AllSolutionStatistics()
		{
			SolutionWritten = new SolutionStatistics();
			SolutionImplemented = new SolutionStatistics();
		}

		public AllSolutionStatistics(DateTime dtIn)
		{
			SolutionWritten = new SolutionStatistics(dtIn);
			SolutionImplemented = new SolutionStatistics(dtIn);
		}
	}
}

/*
 * Checks that the fixture's engine load returned no error, that the model names include all three
 * sample models, and that FI101 resolves to a tag ID.
 */
using AOLUtils;
using Xunit;

namespace AOLEngineDLL.Tests
{
    [Collection("Engine")]
    public class LoadEngineTests
    {
        private readonly EngineFixture m_F;

        public LoadEngineTests(EngineFixture f)
        {
            m_F = f;
        }

        [Fact]
        public void LoadEngineLoadsTheSampleProject()
        {
            Assert.Equal("", m_F.LoadResult);
            string sNames;
            Assert.Equal("", m_F.Engine.GetModelNames(out sNames));
            Assert.Contains("Mixer.apwn", sNames);
            Assert.Contains("Reactor.aum", sNames);
            Assert.Contains("Optimizer.acmf", sNames);
            Assert.NotEqual("", m_F.Engine.GetTID("FI101"));
        }
    }
}

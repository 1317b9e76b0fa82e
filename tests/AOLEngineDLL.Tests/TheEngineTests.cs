/*
 * Checks that a newly constructed TheEngine reports itself as neither loaded nor running.
 */
using AOLEngineDLL;
using Xunit;

namespace AOLEngineDLL.Tests
{
    public class TheEngineTests
    {
        [Fact]
        public void NewEngineIsNeitherLoadedNorRunning()
        {
            TheEngine engine = new TheEngine();
            Assert.False(engine.EngineLoaded);
            Assert.False(engine.EngineRunning);
        }
    }
}

/*
 * Checks that ModelRunLock is exclusive: a second ObtainLock fails while it is held, IsBusy
 * follows the state, and UnLock admits the next caller.
 */
using AOLEngineDLL;
using Xunit;

namespace AOLEngineDLL.Tests
{
    public class ModelRunLockTests
    {
        [Fact]
        public void LockIsHeldByOneCallerAtATime()
        {
            // The lock is static, so the test first releases it to start from a known state.
            ModelRunLock.UnLock();
            Assert.True(ModelRunLock.ObtainLock());
            Assert.True(ModelRunLock.IsBusy);
            Assert.False(ModelRunLock.ObtainLock());
            ModelRunLock.UnLock();
            Assert.False(ModelRunLock.IsBusy);
            Assert.True(ModelRunLock.ObtainLock());
            ModelRunLock.UnLock();
        }
    }
}

using Bratetia;
using Bratetia.Image;
using Bratetia.ObjectPool;
using Xunit;

namespace Tests.BratetiaObjectPool
{
    public class ObjectPoolTests
    {
        [Fact]
        public void DispatcherGivenBackIsTakenAgainWithoutCreatingAnother()
        {
            ProjectCfg.NewInstance();
            Bratetia.Pools.ObjectPool images = ImageDispatcherObjectPool.GetInstance();
            // ObjectsAlive is static and may already count objects from other tests, so only the
            // difference is checked.
            int alive = ImageDispatcherObjectPool.ObjectsAlive;

            ImageDispatcher first = (ImageDispatcher)images.BorrowObject();
            ImageDispatcher second = (ImageDispatcher)images.BorrowObject();
            images.ReleaseObject(first);

            Assert.NotSame(first, second);
            // The released dispatcher is handed out again, so two borrows plus a reuse create only
            // two objects.
            Assert.Same(first, images.BorrowObject());
            Assert.Equal(alive + 2, ImageDispatcherObjectPool.ObjectsAlive);
        }
    }
}

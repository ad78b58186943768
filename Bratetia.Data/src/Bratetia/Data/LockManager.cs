namespace Bratetia.Data
{
    /// <summary>The locks of the data dispatcher that owns it.</summary>
    public class LockManager
    {
        private readonly DataDispatcher dispatcher;

        public LockManager(DataDispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }
    }
}

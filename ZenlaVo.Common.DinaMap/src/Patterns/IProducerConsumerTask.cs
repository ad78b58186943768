/*
 * Two parameterless calls, Execute and Cancel, both returning nothing.
 */
namespace ZenlaVo.Common.DinaMap.Patterns
{
    public interface IProducerConsumerTask
    {
        void Execute();
        void Cancel();
    }
}

/*
 * Reads and writes properties by name, with values typed as object.
 */
namespace ZenlaVo.Common.Types.PropertyObject
{
    public interface IDynamicPropertyProvider
    {
        object GetProperty(string name);
        void SetProperty(string name, object value);        
    }
}

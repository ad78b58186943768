/*
 * Lets any object render itself onto a supplied ICanvas.
 */
namespace ZenlaVo.Common.Types.Drawing.Interfaces
{
    public interface IDrawable
    {
        void Draw(ICanvas canvas);
    }
}

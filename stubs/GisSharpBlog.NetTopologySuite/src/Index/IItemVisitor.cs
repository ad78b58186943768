// Stand-in for GisSharpBlog.NetTopologySuite's IItemVisitor: called once per item a query finds.
namespace GisSharpBlog.NetTopologySuite.Index
{
    public interface IItemVisitor
    {
        void VisitItem(object item);
    }
}

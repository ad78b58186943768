using System.Data.OleDb;
using Bratetia.Globalization;

namespace Bratetia.Data
{
    public abstract partial class GenericDataProvider
    {
    }
}

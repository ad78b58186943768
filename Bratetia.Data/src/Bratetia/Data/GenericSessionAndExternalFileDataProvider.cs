using Bratetia.Cryptography;
using Bratetia.Data.DataUtils;
using Bratetia.Network;
using Bratetia.Globalization;
using System.Transactions;

namespace Bratetia.Data
{
    public abstract partial class GenericSessionAndExternalFileDataProvider
    {

    }
}

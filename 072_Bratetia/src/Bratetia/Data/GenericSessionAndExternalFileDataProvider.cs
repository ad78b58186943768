using ZipCompression;
using Bratetia.Cryptography;
using Bratetia.Data.DataUtils;
using Bratetia.Network;
using Bratetia.Globalization;
using System.Transactions;
using Bratetia.Data.Exceptions;

namespace Bratetia.Data
{
    public abstract partial class GenericSessionAndExternalFileDataProvider
    {

    }
}

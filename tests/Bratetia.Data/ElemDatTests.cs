using System;
using System.Data;
using Bratetia.Data;
using Xunit;

namespace Tests.BratetiaData
{
    public class ElemDatTests
    {
        [Fact]
        public void RemovalRecordKeepsItsKeyAfterARecordWithANullMask()
        {
            ElemDat e = new ElemDat(0, null);
            // What a normal compose of a record with null fields leaves behind.
            e.sizeMaskNull = 3;
            e.maskNull[0] = 0xFF;
            e.maskNull[1] = 0xFF;
            e.maskNull[2] = 0xFF;

            DataTable removed = new DataTable();
            removed.Columns.Add("ID", typeof(int));
            removed.Rows.Add(1234);
            using (IDataReader reader = removed.CreateDataReader())
            {
                reader.Read();
                e.composebaja(reader);
            }

            Assert.Equal(5, e.bufele[5]);
            Assert.Equal(0, e.bufele[6]);
            Assert.Equal(1234, BitConverter.ToInt32(e.bufele, ElemDat.SizeCab()));
        }
    }
}

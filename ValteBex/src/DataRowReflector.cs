/*
 * Copies values between a DataRow and the properties of an object that carry a
 * DatabaseFieldAttribute, matching each property to the column named by the attribute through
 * TypeDescriptor. An instance holds one row: setting Row fills the object's properties from it,
 * and reading Row first writes the properties back into it. The static helpers work on any object,
 * and CreateObjectArray builds a typed array from a table's live rows by creating and filling one
 * object per row.
 */
using System;
using System.ComponentModel;
using System.Data;

namespace ValteBex
{
    public class DataRowReflector
    {
        protected DataRow dr;

        public DataRow Row
        {
            get
            {
                // Reading Row pushes the current property values into the row each time, so a
                // caller always receives a row that matches the object.
                UpdateRow(dr, this);
                return dr;
            }
            set
            {
                dr = value;
                // The field is stored before filling so that later UpdateRow and UpdateColumn
                // calls target the new row.
                FillObject(dr, this);
            }
        }

        public DataRowReflector(DataRow dr)
        {
            // Goes through the Row setter, so the properties are already filled from the row when
            // construction ends.
            Row = dr;
        }

        public void UpdateRow()
        {
            UpdateRow(dr, this);
        }

        public void UpdateColumn(PropertyDescriptor pd, Object obj)
        {
            UpdateColumn(pd, obj, dr);
        }

        public static Array CreateObjectArray(DataTable dt, Type itemType)
        {
            // The array must be sized before it is filled, so a first pass counts the rows that
            // are not Deleted; reading a deleted row's current values would throw.
            int count = 0;
            foreach (DataRow row in dt.Rows)
            {
                if (row.RowState != DataRowState.Deleted)
                    count++;
            }

            Array result = Array.CreateInstance(itemType, count);
            int index = 0;
            foreach (DataRow row in dt.Rows)
            {
                if (row.RowState != DataRowState.Deleted)
                    result.SetValue(CreateObject(row, itemType), index++);
            }
            return result;
        }

        public static Object CreateObject(DataRow dr, Type itemType)
        {
            // Activator.CreateInstance needs a public parameterless constructor on itemType.
            Object result = Activator.CreateInstance(itemType);
            FillObject(dr, result);
            return result;
        }

        public static void FillObject(DataRow dr, Object obj)
        {
            if (dr == null) return;
            if (obj == null) return;

            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(obj);
            DatabaseFieldAttribute field;
            Object value;
            foreach (PropertyDescriptor pd in pdc)
            {
                field = (DatabaseFieldAttribute)pd.Attributes[typeof(DatabaseFieldAttribute)];
                if (field != null && field.FieldName.Length > 0)
                {
                    value = dr[field.FieldName];
                    // DBNull becomes null on the property.
                    if (value is DBNull)
                        pd.SetValue(obj, null);
                    else
                        pd.SetValue(obj, value);
                }
            }
        }

        public static void UpdateRow(DataRow dr, Object obj)
        {
            if (dr == null) return;
            if (obj == null) return;

            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(obj);
            foreach (PropertyDescriptor pd in pdc)
            {
                UpdateColumn(pd, obj, dr);
            }
        }

        public static void UpdateColumn(PropertyDescriptor pd, Object obj, DataRow dr)
        {
            // Read-only properties and properties without a non-empty field name are never written
            // to the row.
            if (pd.IsReadOnly) return;

            DatabaseFieldAttribute field = (DatabaseFieldAttribute)pd.Attributes[typeof(DatabaseFieldAttribute)];
            if (field == null || field.FieldName.Length == 0) return;

            Object value = pd.GetValue(obj);
            DataColumn column = dr.Table.Columns[field.FieldName];
            if (column.ReadOnly) return;

            // A null becomes DBNull when the column allows it, otherwise the column's
            // DefaultValue.
            if (value == null)
            {
                if (column.AllowDBNull)
                    dr[field.FieldName] = DBNull.Value;
                else
                    dr[field.FieldName] = column.DefaultValue;
                return;
            }
            // DateTime.MinValue counts as "no date" and is stored as DBNull.
            if (value is DateTime && value.Equals(DateTime.MinValue))
            {
                dr[field.FieldName] = DBNull.Value;
                return;
            }
            dr[field.FieldName] = value;
        }
    }
}

/*
 * Maps a CyneZo.DataType and a size to the SQL Server column type that DBTable uses when it adds a
 * column. A type without a case gives an empty string.
 */
using System;

namespace CyneZo
{
    internal class DataTypeConverter
    {
         public static string ConvertToSQLName(DataType dataType, int size)
        {
            string name = "";
            switch (dataType)  {
                case DataType.SingleChoice:
                    name = "INT";
                    break;
                case DataType.Number:
                    // A Double size (7) selects DECIMAL(14,4); any other size gives INT.
                    if (size == (int)Field.DataSizeEnum.Double) 
                        name = "DECIMAL(14,4)";
                    else
                        name = "INT";
                    break;
                // The size is the scale: 0 gives DECIMAL(18,4), and a size above 14 is capped, so
                // 20 gives DECIMAL(18,14).
                case DataType.Decimal:
                    if (size == 0) 
                        name = "DECIMAL(18,4)";
                    else
                    {
                        if (size > 14) size = 14;
                        name = "DECIMAL(18," + size + ")";
                    }
                    break;
                case DataType.Date:
                case DataType.Time:
                case DataType.DateTime:
                    name = "DATETIME";
                    break;
                case DataType.Memo:
                case DataType.MultiChoice:
                case DataType.HTML:
                    name = "NVARCHAR(MAX)";
                    break;
                case DataType.Text:
                case DataType.Password:                    
                    // No length is given here; GetSQLFieldDefinition appends the size, giving for
                    // example NVARCHAR (50).
                    name = "NVARCHAR";
                    break;
                case DataType.Currency:
                    name = "MONEY";
                    break;
                case DataType.Boolean:
                    name = "BIT";
                    break;                
            }
            return name;
        }
    }
}

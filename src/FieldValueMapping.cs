/*
 * Pairs a field name and data type with a raw value. ValueBase exposes that value as a string,
 * integer, boolean, date or decimal, each converted by the matching MqCenUtils helper.
 */
namespace CyneZo
{
  public class ValueBase
  {
    public object Value { get; set; }

    /// <summary>
    /// Nothing is cached; each getter converts Value on every read, so changing Value changes what
    /// every typed getter returns next.
    /// </summary>
    public string ValueS
    {
      get
      {
        return MqUtilsNET.MqCenUtils.IfNull(Value);
      }
    }

    public int ValueL
    {
      get
      {
        return MqUtilsNET.MqCenUtils.IfNullL(Value);
      }
    }

    public bool ValueB
    {
      get
      {
        return MqUtilsNET.MqCenUtils.IfNullBoolean(Value);
      }
    }

    public System.DateTime ValueD
    {
      get
      {
        return MqUtilsNET.MqCenUtils.IfNullDate(Value);
      }
    }

    public decimal ValueC
    {
      get
      {
        return MqUtilsNET.MqCenUtils.IfNullCurrency(Value);
      }
    }

  }

  public class FieldValueMapping : ValueBase
  {
    public string FieldName { get; set; }
    public DataType DataType { get; set; }

    public FieldValueMapping(string fieldName, object value, DataType dataType)
    {
      FieldName = fieldName;
      Value = value;
      DataType = dataType;
    }
  }
}

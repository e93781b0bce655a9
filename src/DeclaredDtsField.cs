/*
 * Carries one field as declared in code: an ID, name, GID and captions, plus display, tab and
 * history settings. Every setter is private, so the values are fixed once the object is built.
 * DtsFieldDef.CopyFrom turns one of these into a full definition.
 */
namespace CyneZo
{
  public class DeclaredDtsField
  {
    public const int ResolveToFirstTab = -1;

    /// <summary>
    /// Each shorter overload leaves the later members at their defaults: strings stay empty,
    /// DataType keeps its default value, Tab is 0, and Enabled, Visible and KeepHistory are false.
    /// Only the last overload defaults enabled and keepHistory to true.
    /// </summary>
    public DeclaredDtsField(int id, string name)
    {
      Name = name;
      ID = id;
    }

    public DeclaredDtsField(int id, string name, string gID)
    {
      Name = name;
      ID = id;
      GID = gID;
    }

    public DeclaredDtsField(int id, string name, string gID, string caption)
    {
      Name = name;
      ID = id;
      GID = gID;
      Caption = caption;
    }

    public DeclaredDtsField(int id, string name, string gID, string caption, string labelCaption)
    {
      Name = name;
      ID = id;
      GID = gID;
      Caption = caption;
      LabelCaption = labelCaption;
    }

    public DeclaredDtsField(int id, string name, string gID, string caption, string labelCaption , DataType dataType, bool visible, int tabID, bool enabled = true, bool keepHistory = true)
    {
      Name = name;
      ID = id;
      GID = gID;
      Caption = caption;
      LabelCaption = labelCaption;
      DataType = dataType;
      Enabled = enabled;
      Visible = visible;
      Tab = tabID;
      KeepHistory = keepHistory;
    }

    public int ID { get; private set; }

    public string Name { get; private set; } = "";

    public string GID { get; private set; } = "";

    public string Caption { get; private set; } = "";

    public string LabelCaption { get; private set; } = "";

    public DataType DataType { get; private set; }

    public bool Enabled { get; private set; }

    public bool Visible { get; private set; }
    
    public int Tab { get; private set; }

    public bool KeepHistory { get; private set; }
  }
}

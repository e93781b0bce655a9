/*
 * Declares two numbered container types, 1 and 2, for multi-choice fields.
 */
namespace CyneZo
{
  public class DtsFieldDef_MultiChoice
  {
    public enum ContainerType
    {
      Default_NoResolveMacros = 1,
      Default_ResolveMacros = 2
    }
  }
}

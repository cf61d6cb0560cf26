/*
 * Declares five values with implicit numbering, from Project as 0 to Revit2019 as 4.
 */
namespace Revit2019
{
    public enum RevitTypeEnum
    {
        Project,
        Family,
        Template,
        None,
        Revit2019
    }
}

using Autodesk.Revit.DB;

namespace Revit2019.Util
{
    public static class ElementExtensionMethods
    {
        /// <summary>
        /// Test whether an element represents some physical material in the model.
        /// Check category type, implicitly excluding view-specific instance
        /// annotation elements, and also explicitly excluding HVAC zones.
        /// </summary>
        public static bool IsPhysicalElement(this Element e)
        {
            // CanAddSubcategory is also required, which drops model categories that cannot take
            // subcategories.
            return e.Category != null
              && !e.ViewSpecific
              && (e.Category.Id.IntegerValue != (int)BuiltInCategory.OST_HVAC_Zones)
              && (e.Category.CategoryType == CategoryType.Model)
              && e.Category.CanAddSubcategory;
        }
    }
}

/*
 * Public-field holder for a parameter's value text, its id and its value-type text.
 */
namespace Revit2019.Model
{
    /// <summary>
    /// 参数值
    /// </summary>
    public class ParameterValue
    {
        public string value;
        public int id;
        public string valueType;
    }
}

using System.Reflection;

namespace CommonTool.Tool.Recipe
{
    /// <summary>
    /// One parsed recipe line: the method to call and its arguments (null when it takes none).
    /// </summary>
    public class RecipeData
    {
        public readonly MethodInfo methodInfo;
        public readonly object[] data;

        public RecipeData(MethodInfo methodInfo, object[] data)
        {
            this.methodInfo = methodInfo;
            this.data = data;
        }
    }
}

using System;

namespace CommonTool.Tool.Recipe
{
    /// <summary>
    /// Marks a public method as callable from a recipe under functionName.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class RecipeAttributeAttribute : Attribute
    {
        public readonly string functionName;

        public RecipeAttributeAttribute(string functionName)
        {
            this.functionName = functionName;
        }
    }
}

/*
 * Runs queued recipes in order against one target object through reflection and raises an event
 * with the method name before and after each call. A volatile flag refuses a second Run while one
 * is active, lets Stop end the loop, and blocks Clear during a run. The list is kept after a run,
 * so running again repeats it.
 */
using System;
using System.Collections.Generic;

namespace CommonTool.Tool.Recipe
{
    public class RecipeRunner
    {
        private readonly object instance;
        private readonly List<RecipeData> list = new List<RecipeData>();
        private volatile bool isRunning;

        public event Action<string> BeforeEachRecipeEvent;
        public event Action<string> AfterEachRecipeEvent;

        public RecipeRunner(object instance)
        {
            this.instance = instance;
        }

        public void AddRecipe(RecipeData data)
        {
            list.Add(data);
        }

        public void AddRecipes(IEnumerable<RecipeData> lst)
        {
            list.AddRange(lst);
        }

        public bool Run()
        {
            if (isRunning)
                return false;

            try
            {
                isRunning = true;
                foreach (var rcp in list)
                {
                    BeforeEachRecipeEvent?.Invoke(rcp.methodInfo.Name);
                    object ret = rcp.methodInfo.Invoke(instance, rcp.data);
                    AfterEachRecipeEvent?.Invoke(rcp.methodInfo.Name);
                    // Only a method returning boolean false ends the run; void methods return
                    // null, so the loop continues.
                    if (ret is false)
                        return false;

                    // Stop only clears the flag, so the current method finishes and the loop exits
                    // before the next one, making Run return false.
                    if (!isRunning)
                        return false;
                }
                return isRunning;
            }
            finally
            {
                // The flag is reset even when an invoked method throws, so the runner can be run
                // again.
                isRunning = false;
            }
        }

        public bool Stop()
        {
            if (!isRunning)
                return false;

            isRunning = false;
            return true;
        }

        public bool Clear()
        {
            if (isRunning)
                return false;
            list.Clear();
            return true;
        }
    }
}

/*
 * Turns recipe text into a list of RecipeData, each pairing a reflected method with its converted
 * arguments. The constructor indexes the given type's public instance methods that carry
 * RecipeAttributeAttribute by the attribute's function name. Each line is split on sep, its second
 * column is looked up in that index, and the remaining columns are converted one per parameter by
 * the subclass's ParseParameterInternal. The subclass's IsSkip decides which lines are ignored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace CommonTool.Tool.Recipe
{
    public abstract class RecipeParser
    {
        protected readonly Dictionary<string, RecipeInfo> dic;

        public RecipeParser(Type type)
        {
            dic = Parse(type);
        }

        protected struct RecipeInfo
        {
            public MethodInfo methodInfo;
            public Type[] paramTypes;

            public RecipeInfo(MethodInfo methodInfo, Type[] paramTypes)
            {
                this.methodInfo = methodInfo;
                this.paramTypes = paramTypes;
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a second method with the same function name, so duplicates fail
        /// in the constructor; overloads are accepted only when their attributes give different
        /// names.
        /// </summary>
        protected static Dictionary<string, RecipeInfo> Parse(Type type)
        {
            Dictionary<string, RecipeInfo> d = new Dictionary<string, RecipeInfo>();

            var methodInfos = type.GetMethods(BindingFlags.Public | BindingFlags.Instance);
            foreach (var item in methodInfos)
            {
                RecipeAttributeAttribute atr = (RecipeAttributeAttribute)item.GetCustomAttribute(typeof(RecipeAttributeAttribute));
                if (atr != null)
                {
                    var pInfo = item.GetParameters();
                    Type[] pTypes = new Type[pInfo.Length];

                    for (int i = 0; i < pInfo.Length; i++)
                    {
                        pTypes[i] = pInfo[i].ParameterType;
                    }
                    d.Add(atr.functionName, new RecipeInfo(item, pTypes));
                }
            }
            return d;
        }

        /// <summary>
        /// The separator is read when lines are parsed, not when the dictionary is built, so a
        /// subclass can replace it in its constructor.
        /// </summary>
        protected char sep = ',';

        /// <summary>
        /// Any failure is rethrown as a plain Exception whose message ends with the zero-based
        /// index of the failing line; the original exception is not attached as an inner exception.
        /// Lines for which ParseFuncData returns null are left out of the list.
        /// </summary>
        public List<RecipeData> ParseRecipe(string[] content)
        {
            int lineNumber = 0;
            try
            {
                List<RecipeData> list = new List<RecipeData>();
                for (; lineNumber < content.Length; lineNumber++)
                {
                    var recipeData = ParseFuncData(content[lineNumber]);
                    if (recipeData != null)
                        list.Add(recipeData);
                }
                return list;
            }
            catch (IOException e)
            {
                throw new Exception($"IO exception : {e.Message}");
            }
            catch (Exception e)
            {
                throw new Exception($"{e.Message} at line {lineNumber}");
            }
        }

        public List<RecipeData> ParseRecipe(string content)
        {
            // Splitting on '\n' alone leaves a trailing '\r' on CRLF text; the Trim calls on the
            // function name and parameters remove it, but IsSkip still receives it.
            return ParseRecipe(content.Split('\n'));
        }

        public List<RecipeData> ParseRecipeFromFile(string fileName)
        {
            return ParseRecipe(File.ReadAllText(fileName));
        }

        private object[] ParseParameter(string[] parameters, RecipeInfo info)
        {
            // Parameterless methods get null rather than an empty array, which MethodInfo.Invoke
            // accepts for them.
            if (info.paramTypes.Length == 0)
                return null;

            object[] paramList = new object[info.paramTypes.Length];

            int i = 0;
            foreach (var t in info.paramTypes)
            {
                // Parameter i sits in column i + 2; ParseFuncData has already checked that exactly
                // that many parameter columns exist.
                var text = parameters[i + 2].Trim();
                paramList[i] = ParseParameterInternal(t, text);

                i++;
            }

            return paramList;
        }

        private RecipeData ParseFuncData(string line)
        {
            if (IsSkip(line))
            {
                return null;
            }

            var array = line.Split(sep);
            if (array.Length < 2)
                throw new Exception($"Format error : {line}");

            string funcName = array[1].Trim();
            if (!dic.ContainsKey(funcName))
                throw new Exception($"Invalid function name : {funcName}");

            int paramCount = dic[funcName].paramTypes.Length;
            var info = dic[funcName];

            // Example: a method with two parameters needs exactly four columns, as in "x, Move,
            // 10, 20"; three or five columns throw here. Column 0 is never read by the parser.
            if (array.Length != paramCount + 2)
                throw new Exception($"Number of param is not correct(Expected = {paramCount}, Actual = {array.Length - 2})({line})");

            object[] paramList = ParseParameter(array, info);  //param開始位置是2,prc是0,funcName是1

            var recipeData = new RecipeData(dic[funcName].methodInfo, paramList);

            return recipeData;
        }

        protected abstract bool IsSkip(string line);
        protected abstract object ParseParameterInternal(Type type, string param);
    }
}

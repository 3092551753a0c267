// Stand-in for CS-Script (CSScriptLib, not served), which the test-script window uses to run the
// user's C#. Only CSScript.Evaluator.LoadCode is here: it compiles the code with Roslyn
// (Microsoft.CodeAnalysis.CSharp from NuGet) against the assemblies the program has loaded,
// loads the result and returns a new instance of the code's first class. Compiled into
// Verification.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;

namespace CSScriptLib
{
    public static class CSScript
    {
        public static ScriptEvaluator Evaluator { get; } = new ScriptEvaluator();
    }

    public class ScriptEvaluator
    {
        /// <summary>
        /// Throws with the compiler's error messages when the code does not compile.
        /// </summary>
        public object LoadCode(string code)
        {
            MetadataReference[] references = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a.Location != "")
                .Select(a => (MetadataReference)MetadataReference.CreateFromFile(a.Location))
                .ToArray();
            CSharpCompilation compilation = CSharpCompilation.Create(
                "Script" + Guid.NewGuid().ToString("N"),
                new[] { CSharpSyntaxTree.ParseText(code) },
                references,
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            using (MemoryStream image = new MemoryStream())
            {
                EmitResult result = compilation.Emit(image);
                if (!result.Success)
                    throw new InvalidOperationException(string.Join(Environment.NewLine,
                        result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error)));
                Type type = Assembly.Load(image.ToArray()).GetTypes()
                    .First(t => t.IsClass && !t.IsNested && !t.IsDefined(typeof(CompilerGeneratedAttribute), false));
                return Activator.CreateInstance(type);
            }
        }
    }
}

/*
 * Stand-in for the C# script library (CSScriptLibrary), which no package registry serves here.
 * Only what the importer calls: LoadFile compiles one C# file with the framework's
 * CSharpCodeProvider (under Mono, Mono's compiler), referencing the assemblies that the process
 * has loaded, and returns the compiled assembly.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Reflection;
using Microsoft.CSharp;

namespace CSScriptLibrary
{
    public static class CSScript
    {
        /// <summary>
        /// Compiles the file; compile errors throw, with the compiler's messages
        /// </summary>
        public static Assembly LoadFile(string scriptFile)
        {
            CompilerParameters parameters = new CompilerParameters();
            parameters.GenerateInMemory = true;
            parameters.ReferencedAssemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location))
                .Select(a => a.Location).Distinct().ToArray());

            using (CSharpCodeProvider provider = new CSharpCodeProvider())
            {
                CompilerResults results = provider.CompileAssemblyFromFile(parameters, scriptFile);

                if (results.Errors.HasErrors)
                    throw new Exception("Cannot compile " + scriptFile + ":" + Environment.NewLine + string.Join(Environment.NewLine,
                        results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => e.ToString())));

                return results.CompiledAssembly;
            }
        }
    }
}

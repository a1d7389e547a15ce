using System;
using System.Reflection;

namespace ScriptEngine
{		
	/// <summary>
	/// This class creates an assembly from source, and executes a script
	/// contained within it.
	/// </summary>
	public sealed class AssemblyGenerator
    {
        static System.Diagnostics.TraceSwitch mySwitch = new System.Diagnostics.TraceSwitch("AppSwitch", "LibCommon");

        private string script;

        private System.Collections.ArrayList references;

		/// <summary>
		/// Looks up the public static method entryPoint on the type whose simple name equals
		/// typeEntry, searching only the first module. Returns the method's int result, 0 when it
		/// returns anything else, or -1 when the assembly is null, no match is found or any step
		/// throws.
		/// </summary>
		public static int RunScript(Assembly assembly, string entryPoint, object[] args, string typeEntry)
		{
            System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceInfo,
    "Entering " + MethodInfo.GetCurrentMethod().ReflectedType.ToString()
    + "." + MethodInfo.GetCurrentMethod().ToString());

		    try
		    {
                if (assembly != null)
                {
                    // Get all the modules in the current assembly:
                    Module[] modules = assembly.GetModules(false);

                    // The first module is assumed to be the one that
                    // contains the script.
                    Type[] types = modules[0].GetTypes();

                    // The first type whose name matches and which has the entry point wins; later
                    // types with the same simple name in other namespaces are never tried.
                    foreach (Type type in types)
                    {
                        if (type.Name == typeEntry)
                        {
                            MethodInfo method = type.GetMethod(
                                entryPoint, BindingFlags.Public | BindingFlags.Static);
                            if (method != null)
                            {
                                // Compared by simple type name, so any type called Int32 passes; a
                                // void or other return type falls through to the call that reports
                                // 0.
                                if (method.ReturnType.Name != "Int32")
                                {
                                    // entry point returns no int: call it and report 0
                                    method.Invoke(null, args);
                                    return 0;
                                }

                                // The cast throws if Invoke returns null; the catch below turns
                                // that into -1.
                                return (int)method.Invoke(null, args);
                            }
                        }
                    }
                    System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceError, "Dot Net Script Engine could not find the public static "
                        + entryPoint + " entry function to execute");
                }
		    }
		    catch (Exception ex)
		    {
                // Exceptions thrown inside the script arrive here wrapped in
                // TargetInvocationException, so this message is the wrapper's, not the script's
                // own.
                System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceError, ex.Message);
		    }
			return -1;
		}

	    /// <summary>
	    /// The source is kept as given and compiled later by CreateMemoryDLLFromSource; references
	    /// start empty and grow through AddReference.
	    /// </summary>
	    public AssemblyGenerator (
		    string sourceCode
		
		    )
		    {
			    script = sourceCode;
                references = new System.Collections.ArrayList();
		    }

        public void AddReference(string lib)
        {
            references.Add(lib);

        }
        /// <summary>
        /// Compiles the stored script into an in-memory library. Returns null for empty source or
        /// any compile error; results is always replaced on a compile, so callers read errors from
        /// it even when null comes back.
        /// </summary>
        public Assembly CreateMemoryDLLFromSource (
            string language, ref System.CodeDom.Compiler.CompilerResults results)
        {
            System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceInfo,
"Entering " + MethodInfo.GetCurrentMethod().ReflectedType.ToString()
+ "." + MethodInfo.GetCurrentMethod().ToString());

			// A null script throws here rather than returning null.
			if (script.Length == 0)
			{
				System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceInfo, "There was no script code to compile");
				return null;
			}

			// 1) Create a code generator for VB or C# scripts.

			System.CodeDom.Compiler.CodeDomProvider codeGenerator = null;
			// Only the exact string "VB" selects Visual Basic; every other value, including null
			// or "vb", compiles as C#.
			if (language == "VB")
			{
				codeGenerator = new Microsoft.VisualBasic.VBCodeProvider();
			}
			else
			{
				codeGenerator = new Microsoft.CSharp.CSharpCodeProvider();
			}

			// 2) Now, Using the code generator to create the dynamic code 
			// compiler. 
			System.CodeDom.Compiler.ICodeCompiler compiler = codeGenerator.CreateCompiler();


			// 3) Now communicate to the generator the compiler parameters...
			System.CodeDom.Compiler.CompilerParameters myParameters =
				new System.CodeDom.Compiler.CompilerParameters();

			// Direct the compiler NOT to make an EXE, but instead make a DLL
			// that will reside in memory; Also make method bodies optimized. 
			myParameters.CompilerOptions = "/target:library /optimize";
			myParameters.GenerateExecutable = false;
			// The assembly is loaded into the current AppDomain and cannot be unloaded, so each
			// call adds to memory for the process lifetime.
			myParameters.GenerateInMemory = true;
			// Don't include debugging symbols:
			myParameters.IncludeDebugInformation = false;

			// This minimum set of referenced assemblies is needed for a 
			// basic hosting application
			myParameters.ReferencedAssemblies.Add("mscorlib.dll");
			myParameters.ReferencedAssemblies.Add("System.dll");

            // Added after the two defaults; a duplicate of mscorlib.dll or System.dll is passed to
            // the compiler as given.
            foreach(string r in references)
            {
                myParameters.ReferencedAssemblies.Add(r);
            }

			// 4) With everything configured, invoke the compilation step...
			results = compiler.CompileAssemblyFromSource(myParameters, script);

			if (results.Errors.HasErrors)
			{
                foreach ( System.CodeDom.Compiler.CompilerError error in results.Errors)
                {
					System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceError, "Compile Error:  " + error.ErrorText);
                }

				return null;
			}
						
			return results.CompiledAssembly;
        }
        /// <summary>
        /// Same as CreateMemoryDLLFromSource, but compiles several source strings together as one
        /// assembly and takes references directly; a null references array is allowed, a null
        /// source array throws.
        /// </summary>
        public static Assembly CreateMemoryDLLFromSourceBatch(
            string language, ref System.CodeDom.Compiler.CompilerResults results, string[] source, string[] references)
        {

            System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceInfo,
"Entering " + MethodInfo.GetCurrentMethod().ReflectedType.ToString()
+ "." + MethodInfo.GetCurrentMethod().ToString());

            if (source.Length == 0)
            {
                System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceInfo, "There was no CS script code to compile");
                return null;
            }

            // 1) Create a code generator for VB or C# scripts.

            System.CodeDom.Compiler.CodeDomProvider codeGenerator = null;
            if (language == "VB")
            {
                codeGenerator = new Microsoft.VisualBasic.VBCodeProvider();
            }
            else
            {
                codeGenerator = new Microsoft.CSharp.CSharpCodeProvider();
            }

            // 2) Now, Using the code generator to create the dynamic code 
            // compiler. 
            System.CodeDom.Compiler.ICodeCompiler compiler =
                codeGenerator.CreateCompiler();


            // 3) Now communicate to the generator the compiler parameters...
            System.CodeDom.Compiler.CompilerParameters myParameters =
                new System.CodeDom.Compiler.CompilerParameters();

            // Direct the compiler NOT to make an EXE, but instead make a DLL
            // that will reside in memory; Also make method bodies optimized. 
            myParameters.CompilerOptions = "/target:library /optimize";
            myParameters.GenerateExecutable = false;
            myParameters.GenerateInMemory = true;
            // Don't include debugging symbols:
            myParameters.IncludeDebugInformation = false;

            // This minimum set of referenced assemblies is needed for a 
            // basic hosting application
            myParameters.ReferencedAssemblies.Add("mscorlib.dll");
            myParameters.ReferencedAssemblies.Add("System.dll");


            if (references != null)
            {
                foreach (string r in references)
                {
                    myParameters.ReferencedAssemblies.Add(r);
                }
            }

            // 4) With everything configured, invoke the compilation step...
            results = compiler.CompileAssemblyFromSourceBatch(myParameters, source);

            if (results.Errors.HasErrors)
            {
                foreach (System.CodeDom.Compiler.CompilerError error in results.Errors)
                {
                    System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceError, "Compile Error:  " + error.ErrorText);
                }

                return null;
            }

            return results.CompiledAssembly;
        }
        /// <summary>
        /// Compiles one source file into the library named by output. Reads results.TempFiles
        /// before the call, so results must be non-null on entry.
        /// </summary>
        public static Assembly CreateOutputDLLFromFile(
            string language, string output, ref System.CodeDom.Compiler.CompilerResults results, string source, string[] references)
        {
            System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceInfo,
"Entering " + MethodInfo.GetCurrentMethod().ReflectedType.ToString()
+ "." + MethodInfo.GetCurrentMethod().ToString());

            // Here source is a file path, so this catches only an empty path, not an empty file.
            if (source.Length == 0)
            {
                System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceInfo, "There was no CS script code to compile");
                return null;
            }

            // 1) Create a code generator for VB or C# scripts.

            System.CodeDom.Compiler.CodeDomProvider codeGenerator = null;
            if (language == "VB")
            {
                codeGenerator = new Microsoft.VisualBasic.VBCodeProvider();
            }
            else
            {
                codeGenerator = new Microsoft.CSharp.CSharpCodeProvider();
            }

            // 2) Now, Using the code generator to create the dynamic code 
            // compiler. 
            System.CodeDom.Compiler.ICodeCompiler compiler =
                codeGenerator.CreateCompiler();


            // 3) Now communicate to the generator the compiler parameters...
            System.CodeDom.Compiler.CompilerParameters myParameters =
                new System.CodeDom.Compiler.CompilerParameters();

            // Direct the compiler to make a DLL written to the output file;
            // Also make method bodies optimized. 
            myParameters.CompilerOptions = "/target:library /optimize";
            myParameters.OutputAssembly = output;
            myParameters.IncludeDebugInformation = false;
            // Reuses the caller's temp file collection so intermediate files are tracked and
            // cleaned up with it.
            myParameters.TempFiles = results.TempFiles;

            // This minimum set of referenced assemblies is needed for a 
            // basic hosting application
            myParameters.ReferencedAssemblies.Add("mscorlib.dll");
            myParameters.ReferencedAssemblies.Add("System.dll");

            if (references != null)
            {
                foreach (string r in references)
                {
                    myParameters.ReferencedAssemblies.Add(r);
                }
            }
            // 4) With everything configured, invoke the compilation step...
            results = compiler.CompileAssemblyFromFile(myParameters, source);

            if (results.Errors.HasErrors)
            {
                foreach (System.CodeDom.Compiler.CompilerError error in results.Errors)
                {
                    System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceError, "Compile Error:  " + error.ErrorText);
                }

                return null;
            }

            return results.CompiledAssembly;
        }

        /// <summary>
        /// Builds an executable from several source files into output and reports only success;
        /// details stay in results. results must be non-null on entry for its TempFiles.
        /// </summary>
        public static bool CreateOutputDLLFromFileBatch(
            string language, string output, ref System.CodeDom.Compiler.CompilerResults results, string[] source, string[] references)
        {
            System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceInfo,
"Entering " + MethodInfo.GetCurrentMethod().ReflectedType.ToString()
+ "." + MethodInfo.GetCurrentMethod().ToString());

            if (source.Length == 0)
            {
                System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceInfo, "There was no CS script code to compile");
                return false;
            }

            // 1) Create a code generator for VB or C# scripts.

            System.CodeDom.Compiler.CodeDomProvider codeGenerator = null;
            if (language == "VB")
            {
                codeGenerator = new Microsoft.VisualBasic.VBCodeProvider();
            }
            else
            {
                codeGenerator = new Microsoft.CSharp.CSharpCodeProvider();
            }

            // 2) Now, Using the code generator to create the dynamic code 
            // compiler. 
            System.CodeDom.Compiler.ICodeCompiler compiler =
                codeGenerator.CreateCompiler();


            // 3) Now communicate to the generator the compiler parameters...
            System.CodeDom.Compiler.CompilerParameters myParameters =
                new System.CodeDom.Compiler.CompilerParameters();

            // Direct the compiler to make an executable written to the output file.
            myParameters.GenerateExecutable = true;
            myParameters.OutputAssembly = output;
            myParameters.IncludeDebugInformation = false;
            // The caller's results must already exist because its TempFiles are read before
            // compilation replaces results.
            myParameters.TempFiles = results.TempFiles;

            // This minimum set of referenced assemblies is needed for a 
            // basic hosting application
            myParameters.ReferencedAssemblies.Add("mscorlib.dll");
            myParameters.ReferencedAssemblies.Add("System.dll");

            if (references != null)
            {
                foreach (string r in references)
                {
                    myParameters.ReferencedAssemblies.Add(r);
                }
            }
            // 4) With everything configured, invoke the compilation step...
            results = compiler.CompileAssemblyFromFileBatch(myParameters, source);

            if (results.Errors.HasErrors)
            {
                foreach (System.CodeDom.Compiler.CompilerError error in results.Errors)
                {
                    System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceError, "Compile Error:  " + error.ErrorText);
                }

                return false;
            }

            return true;
        }
    }
}

/*
 * Compiles C# snippets into in-memory assemblies and runs them by reflection. Each snippet becomes
 * the body of a method in a class named ClassName. Evaluate compiles and invokes a parameterless
 * method on every call. Prepare compiles a method taking object[] x once and caches an instance
 * and its MethodInfo, which repeated EvalPrepared calls reuse. Compile errors surface as an
 * Exception carrying the generated source and every error text.
 */
namespace CyvaRia;

using System;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Text;
using Microsoft.CSharp;

public class Evaluator : IDisposable
{
    /// <summary>
    /// Used both to name the generated class and to look it up in the compiled assembly, so it must
    /// be a valid class name.
    /// </summary>
    private string className = "Evaluated";
    public string ClassName
    {
        get => className;
        set => className = value;
    }

    private readonly CSharpCodeProvider cscp;
    private readonly CompilerParameters options;

    private object instance;
    private MethodInfo methodInfo;

    const string methodName = "MemMethod";

    public Evaluator()
    {
        cscp = new CSharpCodeProvider();
        options = new CompilerParameters
        {
            GenerateInMemory = true,
            GenerateExecutable = false,
            IncludeDebugInformation = false
        };
    }

    public void Prepare(string returnType, string source)
    {
        StringBuilder stb = new();
        // Doubled braces stay literal in the format. The source becomes the whole method body, so
        // it must contain its own return statement, e.g. "return (int)x[0] * 2;".
        _ = stb.AppendFormat(@"using System;
                                          public class {0}
                                          {{
                                             public {1} {2}(object[] x)
                                             {{
                                                {3}
                                             }}
                                          }}", ClassName, returnType, methodName, source);

        CompilerResults compRes = cscp.CompileAssemblyFromSource(options, [stb.ToString()]);

        if (compRes.Errors.HasErrors)
        {
            StringBuilder stbErrors = new();
            // The message starts with the full generated source between newlines, followed by one
            // error text per line.
            _ = stbErrors.AppendFormat("{0}{1}{0}", Environment.NewLine, stb);
            foreach (CompilerError err in compRes.Errors)
            {
                _ = stbErrors.AppendFormat("{0}{1}", err.ErrorText, Environment.NewLine);
            }
            throw new Exception(stbErrors.ToString());
        }

        Type type = compRes.CompiledAssembly.GetType(ClassName);
        methodInfo = type.GetMethod(methodName);
        instance = Activator.CreateInstance(type);
    }

    public T EvalPrepared<T>(object[] param)
    {
        if (instance == null || methodInfo == null)
        {
            throw new NullReferenceException("Must call Prepare before EvalPrepared");
        }

        // The array is wrapped as one argument so that it binds to the single object[] parameter
        // instead of being spread over parameters.
        return (T)methodInfo.Invoke(instance, [param]);
    }

    public T Evaluate<T>(string returnType, string source)
    {
        StringBuilder stb = new();
        _ = stb.AppendFormat(@"using System;
                                          public class {0}
                                          {{
                                             public {1} {2}()
                                             {{
                                                {3}
                                             }}
                                          }}", ClassName, returnType, methodName, source);

        CompilerResults compRes = cscp.CompileAssemblyFromSource(options, [stb.ToString()]);

        if (compRes.Errors.HasErrors)
        {
            StringBuilder stbErrors = new();
            _ = stbErrors.AppendFormat("{0}{1}{0}", Environment.NewLine, stb);
            foreach (CompilerError err in compRes.Errors)
            {
                _ = stbErrors.AppendFormat("{0}{1}", err.ErrorText, Environment.NewLine);
            }
            throw new Exception(stbErrors.ToString());
        }

        Type type = compRes.CompiledAssembly.GetType(ClassName);
        // A fresh assembly and instance are made for every call and nothing is cached, unlike with
        // Prepare.
        return (T)type.GetMethod(methodName).Invoke(Activator.CreateInstance(type), null);
    }

    public string Evaluate(string source)
    {
        return Evaluate<string>("string", source);
    }

    public string EvaluateNumber(string source)
    {
        // An empty source returns "0" without compiling. Otherwise "1+2" becomes "return
        // System.Convert.ToString(1+2);" and yields "3".
        return source == "" ? "0" : Evaluate(string.Format("return System.Convert.ToString({0});", source));
    }

    public void Dispose()
    {
        cscp.Dispose();
    }
}

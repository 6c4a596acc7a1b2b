/*
 * Exercises the runtime code evaluator. Expressions and method bodies compile and run, a body can
 * be prepared once and then run with an argument array, and compile errors come back as
 * exceptions.
 */
using System;
using CyvaRia;
using Xunit;

namespace Tests.CyvaRia
{
    public class EvaluatorTests
    {
        [Fact]
        public void CompilesAndRunsCode()
        {
            using (var ev = new Evaluator())
            {
                Assert.Equal("5", ev.EvaluateNumber("2 + 3"));
                // An empty expression evaluates to "0".
                Assert.Equal("0", ev.EvaluateNumber(""));
                Assert.Equal(42, ev.Evaluate<int>("int", "return 6 * 7;"));
                // Before any Prepare there is nothing to run, and the test pins the
                // NullReferenceException this gives.
                Assert.Throws<NullReferenceException>(() => ev.EvalPrepared<int>(new object[0]));
                // The prepared body reads its arguments from x, the object array later passed to
                // EvalPrepared, so 3 and 4 give 12.
                ev.Prepare("int", "return (int)x[0] * (int)x[1];");
                Assert.Equal(12, ev.EvalPrepared<int>(new object[] { 3, 4 }));
            }
        }

        [Fact]
        public void RaisesCompileErrors()
        {
            using (var ev = new Evaluator())
            {
                var ex = Assert.Throws<Exception>(() => ev.Evaluate("return undefinedName;"));
                // The compile error message names the unknown identifier.
                Assert.Contains("undefinedName", ex.Message);
                Assert.Throws<Exception>(() => ev.Prepare("int", "return \"text\";"));
            }
        }
    }
}

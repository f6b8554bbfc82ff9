/*
 * Runs every test on the main STA thread, prints each failed test with its message and a pass and
 * fail count, and returns the number of failures as the exit code.
 */
using NUnit.Framework.Api;
using NUnit.Framework.Interfaces;
using NUnit.Framework.Internal;
using System;
using System.Collections.Generic;
using System.IO;

namespace initCamera
{
    /// <summary>
    /// Runs this assembly's tests in process, so that Application.StartupPath is the test's folder.
    /// </summary>
    static class TestRunner
    {
        [STAThread]
        static int Main()
        {
            // Console.Out is taken before the run, since NUnit can redirect console output while
            // tests execute.
            TextWriter output = Console.Out;
            NUnitTestAssemblyRunner runner = new NUnitTestAssemblyRunner(new DefaultTestAssemblyBuilder());
            // With zero workers the tests run on this calling thread, so they share the STA thread
            // that Windows Forms needs.
            runner.Load(typeof(TestRunner).Assembly, new Dictionary<String, object> { { "NumberOfTestWorkers", 0 } });
            ITestResult result = runner.Run(TestListener.NULL, TestFilter.Empty);
            printFailures(result, output);
            output.WriteLine(result.PassCount + " passed, " + result.FailCount + " failed");
            return result.FailCount;
        }

        static void printFailures(ITestResult result, TextWriter output)
        {
            foreach (ITestResult child in result.Children)
            {
                printFailures(child, output);
            }
            // Only leaf tests are printed, because a suite whose children fail is reported as
            // failed too.
            if (!result.HasChildren && result.ResultState.Status == TestStatus.Failed)
            {
                output.WriteLine("FAILED " + result.FullName + ": " + result.Message);
            }
        }
    }
}

/*
 * Console program that runs each public check of the license checker singleton with a serial and
 * an email from the command line, and prints every result. The synchronous Check comes first, and
 * its callback reports a failed online re-check. Main then waits up to ten seconds for that
 * callback before it runs activation, trial, permissions and the purchase link.
 */
using Common.Licensing.Enums;
using Common.Licensing.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AuroraExpressExample
{
    // Plays the host app: its assembly name makes it Aurora 2018 Express.
    static class Program
    {
        static async Task<int> Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: AuroraExpressExample.exe SERIAL EMAIL");
                return 1;
            }
            var checker = LicenseChecker.Instance;
            var reCheckFailed = new ManualResetEventSlim();
            var isActivated = checker.Check(() =>
            {
                Console.WriteLine("Check: online re-check failed");
                reCheckFailed.Set();
            });
            Console.WriteLine($"Check: {isActivated}");
            // The result of Wait is ignored, so if the re-check never fails, the run simply goes
            // on after ten seconds.
            reCheckFailed.Wait(TimeSpan.FromSeconds(10));

            Console.WriteLine($"CheckAsync: {await checker.CheckAsync(args[0], args[1])}, IsTrial: {checker.IsTrial}");
            Console.WriteLine($"CheckTrial: {await checker.CheckTrial()}, TrialDays: {checker.TrialDays}");
            foreach (PermissionEnum permission in Enum.GetValues(typeof(PermissionEnum)))
            {
                Console.WriteLine($"IsEnabled({permission}): {checker.IsEnabled(permission)}");
            }
            Console.WriteLine($"GetPurchaseUrl: {checker.GetPurchaseUrl()}");
            return 0;
        }
    }
}
